using System.Windows;
using System.Windows.Controls;

namespace Zenbera.Views;

/// <summary>
/// Interaction logic for ReportCumAccelDetailControl.xaml
/// </summary>
public partial class ReportCumAccelDetailControl : UserControl {
    
    /// <summary>
    /// Only loads the XAML; there is no behaviour here.
    /// </summary>
    public ReportCumAccelDetailControl() {
        InitializeComponent();
    }
}
