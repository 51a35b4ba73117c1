/*
 * Shows details of the selected activity in a WPF user control. A controller dependency property
 * supplies the data, and each time it is replaced the control moves its event subscriptions from
 * the old controller to the new one. Each CurrentInfoChanged event copies the strings of the new
 * info onto named text blocks, adding tooltips for the name and calendar and choosing a color for
 * the actual dates. Three more dependency properties pass their controllers straight to the
 * predecessor table, the successor table and the slim Gantt child control. Scrolling either table
 * moves the Gantt viewport to the same top position.
 */
using Zenbera.Shared;
using System.Windows;
using System.Windows.Media;

namespace Zenbera.Views
{

    public partial class ActivityDetailsControl
    {

        #region Dependencies

        public static readonly DependencyProperty controllerProperty = DependencyProperty.Register(
            nameof(Controller), typeof(SelectedActivityDetailsController),
            typeof(ActivityDetailsControl),
            new FrameworkPropertyMetadata(propertyChangedCallback: onControllerChanged)
        );

        /// <summary>
        /// Passes on the previous value so the instance handler can unsubscribe from it; on the
        /// first assignment OldValue is null, and the cast also gives null for a value of another
        /// type.
        /// </summary>
        private static void onControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) => ((ActivityDetailsControl)sender).onControllerChanged(args.OldValue as SelectedActivityDetailsController);

        public SelectedActivityDetailsController Controller
        {
            get => (SelectedActivityDetailsController)GetValue(controllerProperty);
            set => SetValue(controllerProperty, value);
        }

        public static readonly DependencyProperty ganttPredecessorsControllerProperty = DependencyProperty.Register(
            nameof(GanttPredecessorsController), typeof(Controls.SuperGridBoxController),
            typeof(ActivityDetailsControl),
            new FrameworkPropertyMetadata(propertyChangedCallback: onGanttPredecessorsControllerChanged)
        );

        public static readonly DependencyProperty ganttSuccessorsControllerProperty = DependencyProperty.Register(
            nameof(GanttSuccessorsController), typeof(Controls.SuperGridBoxController),
            typeof(ActivityDetailsControl),
            new FrameworkPropertyMetadata(propertyChangedCallback: onGanttSuccessorsControllerChanged)
        );

        public static readonly DependencyProperty ganttSlimControllerProperty = DependencyProperty.Register(
            nameof(GanttSlimController), typeof(GanttController2),
            typeof(ActivityDetailsControl),
            new FrameworkPropertyMetadata(propertyChangedCallback: onGanttSlimControllerChanged)
        );

        /// <summary>
        /// Forwards the new value to the predecessors table; a null value, or one of another type
        /// through the as cast, clears the table's controller.
        /// </summary>
        private static void onGanttPredecessorsControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) => ((ActivityDetailsControl)sender).PredecessorsTable.Controller = args.NewValue as Controls.SuperGridBoxController;

        /// <summary>
        /// Same forwarding rule as the predecessors table, applied to the successors table.
        /// </summary>
        private static void onGanttSuccessorsControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) => ((ActivityDetailsControl)sender).SuccessorsTable.Controller = args.NewValue as Controls.SuperGridBoxController;

        /// <summary>
        /// Hands the slim Gantt its controller directly, so the Gantt and this property always
        /// refer to the same instance.
        /// </summary>
        private static void onGanttSlimControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) => ((ActivityDetailsControl)sender).GanttSlimControl.Controller = args.NewValue as GanttController2;

        public Controls.SuperGridBoxController GanttPredecessorsController
        {
            get => (Controls.SuperGridBoxController)GetValue(ganttPredecessorsControllerProperty);
            set => SetValue(ganttPredecessorsControllerProperty, value);
        }

        public Controls.SuperGridBoxController GanttSuccessorsController
        {
            get => (Controls.SuperGridBoxController)GetValue(ganttSuccessorsControllerProperty);
            set => SetValue(ganttSuccessorsControllerProperty, value);
        }

        public GanttController2 GanttSlimController
        {
            get => (GanttController2)GetValue(ganttSlimControllerProperty);
            set => SetValue(ganttSlimControllerProperty, value);
        }


        #endregion

        #region Init

        public ActivityDetailsControl()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Keeps the slim Gantt vertically aligned with the predecessors table by giving it the
        /// same top Y whenever the table scrolls.
        /// </summary>
        private void PredecessorsTable_ViewportTopYChanged(double viewportTopY)
        {
            GanttSlimControl.SetViewportTopY(viewportTopY, false);
        }

        /// <summary>
        /// Same alignment as for predecessors, so whichever table scrolls last sets the Gantt
        /// position.
        /// </summary>
        private void SuccessorsTable_ViewportTopYChanged(double viewportTopY)
        {
            GanttSlimControl.SetViewportTopY(viewportTopY, false);
        }

        #region Events

        /// <summary>
        /// Detaching from the old controller first stops a replaced controller from still writing
        /// into this control.
        /// </summary>
        private void onControllerChanged(SelectedActivityDetailsController? old)
        {
            if (old is not null)
            {
                old.TrendsChanged -= onTrendsChanged;
                old.CurrentInfoChanged -= onCurrentInfoChanged;
            }

            // Reads the property rather than the event args, since it already holds the new value
            // when the callback runs; null leaves the control with no data source.
            if (Controller is not null)
            {
                Controller.TrendsChanged += onTrendsChanged;
                Controller.CurrentInfoChanged += onCurrentInfoChanged;
            }
        }

        private void onTrendsChanged(SelectedActivityInfoTrends newTrends)
        {


        }

        /// <summary>
        /// Copies every string as given, so any date or duration formatting belongs to the
        /// controller, not to this view.
        /// </summary>
        private void onCurrentInfoChanged(SelectedActivityInfoValues newInfo)
        {
            ActivityIdTextBlock.Text = newInfo.ActivityId;
            ActivityNameTextBlock.Text = newInfo.ActivityName;
            ActivityNameTextBlock.ToolTip = newInfo.ActivityName;
            ActivityTypeTextBlock.Text = newInfo.ActivityType;
            ActivityCalendarTextBlock.Text = newInfo.CalendarName;
            ActivityCalendarTextBlock.ToolTip = newInfo.CalendarName;

            OriginalDurationTextBlock.Text = newInfo.OriginalDuration;
            ActualDurationTextBlock.Text = newInfo.ActualDuration;
            RemainingDurationTextBlock.Text = newInfo.RemainingDuration;
            AtCompleteDurationTextBlock.Text = newInfo.AtCompleteDuration;
            AtCompleteDurationP6TextBlock.Text = newInfo.AtCompleteDurationP6;

            DurationPercentTextBlock.Text = newInfo.DurationPercent;

            RemainingStartTextBlock.Text = newInfo.RemainingStart;
            RemainingFinishTextBlock.Text = newInfo.RemainingFinish;

            ActualStartTextBlock.Text = newInfo.ActualStart;
            ActualStartTextBlock.ToolTip = newInfo.EffectiveActualStart;
            // Example: with EffectiveActualStart set, ActualStart is shown in gray with the
            // effective date as tooltip; if it is null or empty, the text is black and the tooltip
            // is empty.
            ActualStartTextBlock.Foreground = string.IsNullOrEmpty(newInfo.EffectiveActualStart) ? Brushes.Black : Brushes.Gray;

            ActualFinishTextBlock.Text = newInfo.ActualFinish;
            ActualFinishTextBlock.ToolTip = newInfo.EffectiveActualFinish;
            // Same color rule as the actual start, driven by the effective finish value.
            ActualFinishTextBlock.Foreground = string.IsNullOrEmpty(newInfo.EffectiveActualFinish) ? Brushes.Black : Brushes.Gray;

            SuspendTextBlock.Text = newInfo.Suspend;
            ResumeTextBlock.Text = newInfo.Resume;

            PrimaryTypeTextBlock.Text = newInfo.PrimaryConstraintType;
            PrimaryDateTextBlock.Text = newInfo.PrimaryConstraintDate;

            SecondaryTypeTextBlock.Text = newInfo.SecondaryConstraintType;
            SecondaryDateTextBlock.Text = newInfo.SecondaryConstraintDate;

            ExternalEarlyStartTextBlock.Text = newInfo.ExternalEarlyStart;
        }

        #endregion
    }
}
