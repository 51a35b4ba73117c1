/*
 * A user control whose code only loads the content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Zenbera.Cs;
using Controls;

namespace Zenbera.Views
{
	public partial class ReportProjectOverviewControl: UserControl
	{
		public ReportProjectOverviewControl()
		{
			// Named elements from the XAML are usable only after this call builds them.
			InitializeComponent();
		}
	}
}
