/*
 * A user control for analysis settings whose code only loads its markup through
 * InitializeComponent.
 */
using Zenbera.Shared;
using Drarotro.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Zenbera.Views
{
    /// <summary>
    /// Interaction logic for AnalysisSettings.xaml
    /// </summary>
    public partial class AnalysisSettings : UserControl
    {
        public AnalysisSettings()
        {
            InitializeComponent();
        }
    }
}
