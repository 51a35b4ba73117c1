using System.Windows;
using System.Windows.Controls;

namespace Zenbera.Views;

/// <summary>
/// Interaction logic for ReportControl.xaml
/// </summary>
public partial class ReportControl : UserControl {
    public ReportControl() {
        InitializeComponent();
    }

    /// <summary>
    /// Only reacts when the control becomes visible; hiding it does nothing.
    /// </summary>
    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        // resize all rows in case window size changed
        if ((bool)e.NewValue) {
            TableOfContentsListBox.InvalidateMeasure();
        }
    }
}
