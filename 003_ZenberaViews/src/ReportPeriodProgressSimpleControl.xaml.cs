using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Zenbera.Cs;
using Controls;
using Zenbera.Shared;

namespace Zenbera.Views
{
	public partial class ReportPeriodProgressSimpleControl: UserControl
	{
		// The purpose of this DependencyProperty is to allow the user Move/Resize BottomPane and then have the app remember the "user preferred" BottomPane size
		// when the user logs off then logs back on (to continue editing/viewing the report).
		public static readonly DependencyProperty bottomPaneStateProperty =
			DependencyProperty.Register
				(
					"BottomPaneState",
					typeof(ScreenPaneState),
					typeof(ReportPeriodProgressSimpleControl), 
					new FrameworkPropertyMetadata(new ScreenPaneState(null, false), new PropertyChangedCallback(onBottomPaneStateChanged))
				);
		/// <summary>
		/// The default is expanded with no stored height, which shows the 180 default.
		/// </summary>
		public ScreenPaneState BottomPaneState
		{
			get { return (ScreenPaneState)GetValue(bottomPaneStateProperty); }
			set { SetValue(bottomPaneStateProperty, value); }
		}
		/// <summary>
		/// The property metadata needs a static callback, so this forwards to the instance method.
		/// </summary>
		private static void onBottomPaneStateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			((ReportPeriodProgressSimpleControl)(sender)).onBottomPaneStateChanged();
		}

		public static readonly DependencyProperty detailsControllerProperty =
			DependencyProperty.Register
				(
					"DetailsController",
					typeof(SuperGridBoxController),
					typeof(ReportPeriodProgressSimpleControl),
					new FrameworkPropertyMetadata (null, new PropertyChangedCallback(onDetailsControllerChanged))
				);
		public SuperGridBoxController DetailsController
		{
			get { return (SuperGridBoxController)GetValue(detailsControllerProperty); }
			set { SetValue(detailsControllerProperty, value); }
		}
		private static void onDetailsControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			((ReportPeriodProgressSimpleControl)(sender)).DetailsGridBox.Controller = args.NewValue as SuperGridBoxController;
		}


		/// <summary>
		/// Each guard is cleared only around a programmatic write and is set back immediately
		/// afterward.
		/// </summary>
		private bool processBottomPaneStateChange = true;
		private bool processBottomPaneCheckUncheck = true;

		/// <summary>
		/// This matches the 180 height given to row 3 in the XAML.
		/// </summary>
		private const double DefaultBottomPaneHeight = 180;
		private const double MinBottomPaneHeight = 84;
		private const double CollapsedBottomPaneHeight = 32;

		private double? uncollapsedBottomPaneHeight = null;

		public ReportPeriodProgressSimpleControl()
		{
			InitializeComponent();
			this.DetailsGridBox.Rows.TrackMouseOverRowId = true;
		}


		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Key == Key.Enter)
			{
				// Enter pressed anywhere in the control closes the scenarios dropdown after the
				// base handling runs.
				this.ScenariosDropdownButton.CloseDropdown();
			}
		}


		private void Metadata_LostFocus(object sender, RoutedEventArgs e)
		{
			// This allows the Metadata to be persisted when the control loses focus.
			try
			{
				((sender as SelectAllTextBox)?.DataContext as dynamic).PersistMetadataCommand.Execute(null);
			}
			catch
			{
			}
		}

		private void onBottomPaneStateChanged()
		{
			if (this.processBottomPaneStateChange)
			{
				ScreenPaneState state = this.BottomPaneState;

				Console.WriteLine($"onBottomPaneStateChanged: state.isCollapsed = {state.isCollapsed}");

				// The height is kept even when the state is collapsed, so unchecking the button
				// can restore it.
				this.uncollapsedBottomPaneHeight = state.uncollapsedLength;

				// A collapsed pane always shows 32; otherwise it uses the stored length, or 180
				// when none is stored. For example, (null, false) gives 180.
				this.ResponsiveRef.RowDefinitions[3].Height = new GridLength(state.isCollapsed ? CollapsedBottomPaneHeight : state.uncollapsedLength ?? DefaultBottomPaneHeight);

				// The following statement should NOT be processed by the BottomPaneCollapseButton's Checked/Unchecked handlers; this is taken into account in methods
				// BottomPaneCollapseButton_Checked and BottomPaneCollapseButton_Unchecked.
				this.processBottomPaneCheckUncheck = false;
				// Setting IsChecked raises Checked or Unchecked. With the flag off, those handlers
				// leave the row height and BottomPaneState exactly as applied here.
				this.BottomPaneCollapseButton.IsChecked = state.isCollapsed;
				this.processBottomPaneCheckUncheck = true;
			}
		}

		private void BottomPaneGridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
		{
			// Without this condition, the BottomPane/GridSplitter "jumps" when it is dragged beyond the specified min size; although the DragDelta event
			// doesn't raise again, the RowDefinition's .ActualHeight continues to update, causing it to "jump" to the specified min height.
			this.processBottomPaneCheckUncheck = false;

			RowDefinition rd = this.ResponsiveRef.RowDefinitions[3];

			// Dragging down gives a positive VerticalChange, which shrinks this row. A 100-high
			// pane dragged down 20 leaves 80, which is under 84, so the pane snaps to collapsed at
			// 32.
			if (rd.ActualHeight - e.VerticalChange < MinBottomPaneHeight)
			{
				if (this.BottomPaneCollapseButton.IsChecked == false)
				{
					this.BottomPaneCollapseButton.IsChecked = true;
				}
				rd.Height = new GridLength(CollapsedBottomPaneHeight);
			}
			else
			{
				if (this.BottomPaneCollapseButton.IsChecked == true)
				{
					this.BottomPaneCollapseButton.IsChecked = false;
				}
			}
			this.processBottomPaneCheckUncheck = true;
		}

		private void BottomPaneGridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			// This RowDefinition's size could be 180 exactly and still not indicate "collapsed";
			// therefore, the only way to be certain is to keep track of a "state" that can be bound to the collapse button.
			if (this.BottomPaneCollapseButton.IsChecked == false)
			{
				// The height is recorded only while expanded, so collapsing keeps the last
				// expanded height for restoring later.
				this.uncollapsedBottomPaneHeight = this.ResponsiveRef.RowDefinitions[3].ActualHeight;
			}

			// The guard stops onBottomPaneStateChanged from reapplying the state this control has
			// just produced.
			this.processBottomPaneStateChange = false;
			this.BottomPaneState = new ScreenPaneState(this.uncollapsedBottomPaneHeight, this.BottomPaneCollapseButton.IsChecked ?? false);
			this.processBottomPaneStateChange = true;
		}

		private void BottomPaneCollapseButton_Checked(object sender, RoutedEventArgs e)
		{
			// This if statement determines that a user action explicitly raised the Checked event; the processBottomPaneCheckUncheck value is
			// set to false by either onBottomPaneStateChanged method (it sets IsChecked to the value it receives), or BottomPaneGridSplitter_DragDelta
			// method (it sets IsChecked so that "collapsed" state is preserved).
			if (this.processBottomPaneCheckUncheck)
			{
				RowDefinition bottomPaneRow = this.ResponsiveRef.RowDefinitions[3];
				bottomPaneRow.Height = new GridLength(CollapsedBottomPaneHeight);
				this.processBottomPaneStateChange = false;
				// The expanded height stays in the state so that a later expand, even after a
				// reload, can restore it.
				this.BottomPaneState = new ScreenPaneState(this.uncollapsedBottomPaneHeight, true);
				this.processBottomPaneStateChange = true;
			}
		}

		private void BottomPaneCollapseButton_Unchecked(object sender, RoutedEventArgs e)
		{
			// This if statement determines that a user action explicitly raised the Unchecked event; the processBottomPaneCheckUncheck value is
			// set to false by either onBottomPaneStateChanged method (it sets IsChecked to the value it receives), or BottomPaneGridSplitter_DragDelta
			// method (it sets IsChecked so that "collapsed" state is preserved).
			if (this.processBottomPaneCheckUncheck)
			{
				RowDefinition bottomPaneRow = this.ResponsiveRef.RowDefinitions[3];

				// This statement uses 'this.uncollapsedBottomPaneHeight', which is set by either onBottomPaneStateChanged method (it stores the value it receives
				// into a field), or BottomPaneGridSplitter_DragCompleted method.
				bottomPaneRow.Height = new GridLength(this.uncollapsedBottomPaneHeight ?? DefaultBottomPaneHeight);
				this.processBottomPaneStateChange = false;
				this.BottomPaneState = new ScreenPaneState(this.uncollapsedBottomPaneHeight, false);
				this.processBottomPaneStateChange = true;
			}
		}

		private void UnsupportedFeatures_Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			this.UnsupportedFeaturesPopup.IsOpen = true;
		}

		private void UnsupportedFeaturesPopup_Close_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.UnsupportedFeaturesPopup.IsOpen = false;
		}

	}
}
