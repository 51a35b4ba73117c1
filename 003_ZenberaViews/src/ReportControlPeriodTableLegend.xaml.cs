namespace Zenbera.Views;

/// <summary>
/// Interaction logic for ReportControlPeriodTableLegend.xaml
/// </summary>
public partial class ReportControlPeriodTableLegend : System.Windows.Controls.UserControl {
    /// <summary>
    /// Only loads the XAML; there is no behaviour here.
    /// </summary>
    public ReportControlPeriodTableLegend() {
        InitializeComponent();
    }
}
