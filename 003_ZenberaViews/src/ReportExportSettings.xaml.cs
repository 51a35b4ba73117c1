using System.Windows.Controls;

namespace Zenbera.Views;

/// <summary>
/// Interaction logic for ReportExportSettings.xaml
/// </summary>
public partial class ReportExportSettings : UserControl {
    /// <summary>
    /// Only loads the XAML; there is no behaviour here.
    /// </summary>
    public ReportExportSettings() {
        InitializeComponent();
    }
}
