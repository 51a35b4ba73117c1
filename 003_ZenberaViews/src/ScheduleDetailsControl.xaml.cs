/*
 * Shows schedule settings that a controller supplies to this WPF control through the Controller
 * dependency property. When that property changes, the static callback hands off to an instance
 * method, which moves the trend and current-info event subscriptions from the old controller to
 * the new one. Each current-info event then copies its string values straight into the matching
 * text blocks, so the display changes only when the controller raises that event.
 */
using Zenbera.Shared;
using System.Windows;
using System.Windows.Controls;

namespace Zenbera.Views
{
    /// <summary>
    /// Interaction logic for ScheduleDetailsControl.xaml
    /// </summary>
    public partial class ScheduleDetailsControl : UserControl
    {
        public ScheduleDetailsController Controller
        {
            get { return (ScheduleDetailsController)GetValue(controllerProperty); }
            set { SetValue(controllerProperty, value); }
        }

        /// <summary>
        /// The metadata default is null and registers onControllerChanged, so every assignment,
        /// including one made by a binding, rewires the event subscriptions.
        /// </summary>
        public static readonly DependencyProperty controllerProperty =
            DependencyProperty.Register("Controller", typeof(ScheduleDetailsController), typeof(ScheduleDetailsControl), new FrameworkPropertyMetadata(null, onControllerChanged));

        private static void onControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((ScheduleDetailsControl)sender).onControllerChanged(args.OldValue as ScheduleDetailsController);
        }

        public ScheduleDetailsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Detaching from the old controller first stops a replaced controller from still updating
        /// this control, and stops its event delegates from keeping the control alive.
        /// </summary>
        void onControllerChanged(ScheduleDetailsController old)
        {
            if (old != null)
            {
                old.TrendsChanged -= onTrendsChanged;
                old.CurrentInfoChanged -= onCurrentInfoChanged;
            }

            if (Controller != null)
            {
                Controller.TrendsChanged += onTrendsChanged;
                Controller.CurrentInfoChanged += onCurrentInfoChanged;
            }
        }

        void onTrendsChanged(ScheduleInfoTrends newTrends)
        {

        }

        void onCurrentInfoChanged(ScheduleInfoValues newInfo)
        {
            ProjectPlannedStartTextBlock.Text = newInfo.ProjectPlannedStart;
            DataDateTextBlock.Text = newInfo.DataDate;
            ProjectFinishTextBlock.Text = newInfo.ProjectFinish;
            IgnoreExternalRelationshipsTextBlock.Text = newInfo.IgnoreExternalRelationships;
            ProgressedSchedulingModeTextBlock.Text = newInfo.ProgressedSchedulingMode;
            StartToStartLagModeTextBlock.Text = newInfo.StartToStartLagMode;
            LagCalendarModeTextBlock.Text = newInfo.LagCalendarMode;
        }
    }
}
