/*
 * A WPF control that draws a horizontal project timeline and places four Canvas shapes on it. The
 * shapes are the current interval and current instant, and the target-finish interval and
 * target-finish line. Setting the GanttController property subscribes updateShapes to the
 * controller's OnCurrentAndTargetChanged event, so each change there moves the shapes. Resizing
 * the control also calls updateShapes, while Loaded sets the shapes' vertical geometry once.
 * OnRender draws the white outlined bar behind them, and the sign of TargetFinishDelta picks the
 * target colours.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Zenbera.Shared;

namespace Zenbera.Views
{
    /// <summary>
    /// Interaction logic for ProjectTimelineControl.xaml
    /// </summary>
    public partial class ProjectTimelineControl
    {
        #region Fields

        const double TimelineBarHeight          = 20.0;
        /// <summary>
        /// The horizontal margin on each side; the "- 30" in OnRender and updateShapes equals twice
        /// this value.
        /// </summary>
        const double TimelineBarLeftRightMargin = 15.0;
        const double TimelineBarTopBottomMargin = 5.0;

        /// <summary>
        /// Brushes and pen are built once in the constructor and never reassigned.
        /// </summary>
        readonly Brush timelineBackgroundBrush;
        readonly Pen   timelineBorderPen;
        readonly Brush targetFinishIntervalDelayBrush;
        readonly Brush targetFinishIntervalAccelerationBrush;
        readonly Brush targetFinishDelayBrush;
        readonly Brush targetFinishAccelerationBrush;
        readonly Brush targetFinishNeutralBrush;
        #endregion Fields

        #region Construction

        public ProjectTimelineControl()
        {
            InitializeComponent();

            // The same grey serves as the pen colour for the bar outline.
            timelineBackgroundBrush        = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 187, 187, 187));
            timelineBorderPen              = new Pen(timelineBackgroundBrush, 1.0);
            // Freezing makes the pen unmodifiable, which WPF can render more cheaply.
            timelineBorderPen.Freeze();

            // Alpha 34 makes the interval fills translucent, while the line brushes below are
            // opaque versions of the same red and blue.
            targetFinishIntervalDelayBrush        = BrushCache.GetSolidColorBrush(Color.FromArgb( 34, 255,  80,  80));
            targetFinishIntervalAccelerationBrush = BrushCache.GetSolidColorBrush(Color.FromArgb( 34,  92, 202, 255));
            targetFinishDelayBrush                = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 255,  80,  80));
            targetFinishAccelerationBrush         = BrushCache.GetSolidColorBrush(Color.FromArgb(255,  92, 202, 255));
            targetFinishNeutralBrush              = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 187, 187, 187));

            // Loaded fixes the vertical layout, and SizeChanged recomputes the horizontal
            // positions.
            Loaded     += ProjectTimelineControl_Loaded   ;
            SizeChanged+= ProjectTimelineControl_SizeChanged;
        }

        public void UpdateScrollBar(ScrollBarParameters parameters)
        {
            ; // NOP
        }

        private void ProjectTimelineControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Heights

            var top    = TimelineBarTopBottomMargin + 1.0;
            // Vertical geometry is computed once on load: with ActualHeight 30, top is 6 and
            // height is 30 - 10 - 1 = 19.
            var height = ActualHeight - 2.0 * TimelineBarTopBottomMargin - 1.0;
            CurrentIntervalRect.Height = height;
            Canvas.SetTop(CurrentIntervalRect, top);
            CurrentInstantLine .Y1     = 0.0;
            CurrentInstantLine .Y2     = height;
            Canvas.SetTop(CurrentInstantLine, top);
            TargetFinishIntervalRect.Height = height;
            Canvas.SetTop(TargetFinishIntervalRect, top);
            TargetFinishLine.Y1     = 0.0;
            TargetFinishLine.Y2     = height;
            Canvas.SetTop(TargetFinishLine, top); 

            InvalidateVisual();
        }

        private void ProjectTimelineControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateShapes();

            InvalidateVisual();
        }

        static void onRenderInputsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // onGanttControllerChanged runs only for a non-null new value; the old value becomes
            // null if it is not a GanttController.
            if (args.NewValue != null)
            {
                ((ProjectTimelineControl)sender).onGanttControllerChanged(args.OldValue as GanttController);
            }
        }

        private void onGanttControllerChanged(GanttController? prevController)
        {
            if (prevController != null)
            {
                // Unhooking the previous controller stops it from repositioning this control's
                // shapes after replacement.
                prevController.OnCurrentAndTargetChanged -= updateShapes;
            }

            if (GanttController != null)
            {
                GanttController.OnCurrentAndTargetChanged += updateShapes;

                InvalidateVisual();

                updateShapes();
            }
        }

        /// <summary>
        /// Registered with a null default, and onRenderInputsChanged as the change callback.
        /// </summary>
        public static readonly DependencyProperty ganttControllerProperty =
                               DependencyProperty.Register(nameof(GanttController), typeof(GanttController), typeof(ProjectTimelineControl), new FrameworkPropertyMetadata(null, onRenderInputsChanged));
        
        public GanttController? GanttController
        {
            get => (GanttController?)GetValue(ganttControllerProperty);
            set => SetValue(ganttControllerProperty, value);
        }

        #endregion Construction

        #region Overrides ProjectTimelineControl class

        protected override Size MeasureOverride(Size constraint)
        {
            double width  = constraint.Width;
            // Height is always 30, whatever the constraint allows.
            double height = 30;
            return new Size(width, height);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // The 0.5 offsets put the 1-pixel outline on whole pixels. With a width of 230, the
            // bar spans x = 14.5 for 201 pixels at height 20; Math.Max keeps the width from going
            // negative.
            dc.DrawRectangle(Brushes.White, timelineBorderPen, new Rect(14.5, 5.5, Math.Max(0, RenderSize.Width - 30 + 1), TimelineBarHeight));
        }

        #endregion Overrides ProjectTimelineControl class

        #region Implementation

        void updateShapes()
        {
            var controller = GanttController;

            if (controller == null)
            {
                return;
            }

            var currentInterval = controller.CurrentInterval;
            var targetInterval  = controller.TargetFinishInterval;

            var minPixelStart = 0.0;
            // Days map to the full bar width. With no SessionParams, a span of 1.0 day is used.
            var maxDays       = controller.SessionParams?.maxProjectFinish ?? 1.0;
            var leftMargin    = TimelineBarLeftRightMargin;
            var pixelWidth    = ActualWidth - 30;

            // Nothing is moved when the control is 30 pixels wide or narrower.
            if (pixelWidth <= 0)
            {
                return;
            }

            // Day values scale linearly into pixels: with pixelWidth 200 and maxDays 100, a start
            // at day 25 lands at 15 + 200 × 0.25 = 65.
            var currentPixelIntervalStart = leftMargin + pixelWidth * ((currentInterval.Start   - minPixelStart) / maxDays);
            var currentPixelIntervalFinish= leftMargin + pixelWidth * ((currentInterval.Finish  - minPixelStart) / maxDays);
            // The current-instant line sits at least 0.5 pixel right of the margin, so it stays
            // visible at day 0.
            var currentPixelInstant       = leftMargin + Math.Max(0.5, pixelWidth * ((controller.CurrentInstant - minPixelStart) / maxDays));

            var targetPixelIntervalStart  = leftMargin + pixelWidth * ((targetInterval .Start   - minPixelStart) / maxDays);
            var targetPixelIntervalFinish = leftMargin + pixelWidth * ((targetInterval .Finish  - minPixelStart) / maxDays);
            // The target line is capped at pixelWidth - 1, keeping it inside the bar's right end
            // when TargetFinish reaches or exceeds maxDays.
            var targetPixelInstant        = leftMargin + Math.Min(pixelWidth - 1, pixelWidth * ((controller.TargetFinish - minPixelStart) / maxDays));

            CurrentIntervalRect  .Width    = currentPixelIntervalFinish - currentPixelIntervalStart;
            Canvas.SetLeft(CurrentIntervalRect , currentPixelIntervalStart);
            Canvas.SetLeft(CurrentInstantLine  , currentPixelInstant);

            TargetFinishIntervalRect.Width = targetPixelIntervalFinish - targetPixelIntervalStart;
            Canvas.SetLeft(TargetFinishIntervalRect, targetPixelIntervalStart);
            Canvas.SetLeft(TargetFinishLine        , targetPixelInstant);

            // A zero delta gives grey colours, a positive delta gives the red delay brushes, and a
            // negative delta gives the blue acceleration brushes.
            if (controller.TargetFinishDelta == 0)
            {
                TargetFinishIntervalRect.Fill   = Brushes.Gray;
                TargetFinishLine        .Stroke = targetFinishNeutralBrush;
            }
            else
            if (controller.TargetFinishDelta > 0)
            {
                TargetFinishIntervalRect.Fill   = targetFinishIntervalDelayBrush;
                TargetFinishLine        .Stroke = targetFinishDelayBrush;
            }
            else
            {
                TargetFinishIntervalRect.Fill   = targetFinishIntervalAccelerationBrush;
                TargetFinishLine        .Stroke = targetFinishAccelerationBrush;
            }
        }

        #endregion Implementation
    }
}
