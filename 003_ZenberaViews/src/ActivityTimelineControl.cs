/*
 * Draws one horizontal timeline row in WPF and lets the user zoom, pan and hover over it. OnRender
 * maps minute values from Data into pixels between the two margins and applies CurrentTransform's
 * zoom and translation. It draws the activity background, event bands clipped to working
 * intervals, grey stretches for working time with no event, and glyphs for single instants, then
 * fades the margins when content is scrolled past them. Ctrl+wheel and left-button drag both
 * replace CurrentTransform, which triggers a re-render; a drag lasts from a successful mouse
 * capture until capture is lost. Hovering reports the calendar day under the cursor through
 * RequestToolTipCommand once per day change, and sends null when the cursor leaves the band.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenbera.Views;

using System.Windows.Input;
using Zenbera.Shared;

public class ActivityTimelineControl : FrameworkElement
{
    private const double DefaultHeight = 20;

    /// <summary>
    /// Equals the 7-pixel height (±3.5) of the head and tail geometries, so band lines and their
    /// end shapes meet flush.
    /// </summary>
    private const double DelayAccelThickness = 7;
    /// <summary>
    /// Drawn centred 2 pixels above the centre line, a 3-pixel line covers the upper half of the
    /// 7-pixel delay band.
    /// </summary>
    private const double DelayAccelTopHalfThickness = 3;
    /// <summary>
    /// Matches the 4-pixel depth of the head and tail geometries; band lines stop or start this far
    /// short of the tip so the thick stroke does not cover the pointed head.
    /// </summary>
    private const double DelayAccelSkew = 4;
    /// <summary>
    /// Instant chevrons use half of this, 6 pixels per arm horizontally and vertically.
    /// </summary>
    private const double DelayAccelArrowThickness = 12;
    /// <summary>
    /// Out-of-sequence chevrons use half of this, 4 pixels per arm.
    /// </summary>
    private const double OosArrowThickness = 8;
    private const double DelayAccelArrowSkew = 6;
    private const double OosArrowSkew = 4;

    /// <summary>
    /// Height of the activity background, which is drawn one pixel taller with rounded corners of
    /// ActiveRectangleRadius.
    /// </summary>
    private const double ActiveRectangleHeight = 14;
    private const double ActiveRectangleRadius = 2;

    /// <summary>
    /// The plot spans x0 = 76 to x1 = ActualWidth - 65, and a minute value t maps to ((x0 + (t -
    /// viewportStart) / (viewportFinish - viewportStart) * width) * zoom + translation). With
    /// ActualWidth 541 the width is 400, and the middle of the viewport lands at 276 when zoom is 1
    /// and translation 0.
    /// </summary>
    private const double TimelineLeftMargin = 76;
    private const double TimelineRightMargin = 65;

    /// <summary>
    /// Each wheel notch adds or removes this step on the square root of zoom, not on zoom itself.
    /// </summary>
    private const double ZoomQuantum = 0.1;

    /// <summary>
    /// AffectsRender makes every assignment schedule a new OnRender pass.
    /// </summary>
    public static readonly DependencyProperty DataProperty = DependencyProperty.Register(nameof(Data),
        typeof(ActivityTimelineData), typeof(ActivityTimelineControl),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Holds translation, zoom and the visible fraction range (minDrag, maxDrag). The wheel and
    /// drag handlers replace it as a whole, OnRender and hover tracking read it, and each
    /// assignment triggers a redraw.
    /// </summary>
    public static readonly DependencyProperty CurrentTransformProperty =
        DependencyProperty.Register(nameof(CurrentTransform), typeof(ActivityTimelineTransform),
            typeof(ActivityTimelineControl),
            new FrameworkPropertyMetadata(ActivityTimelineTransform.Identity, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Executed with an ActivityTimelineToolTipRequest when the hovered day changes and with null
    /// when the cursor leaves the band; if no command is set, nothing is sent.
    /// </summary>
    public static readonly DependencyProperty RequestToolTipCommandProperty = DependencyProperty.Register(
        nameof(RequestToolTipCommand), typeof(ICommand), typeof(ActivityTimelineControl),
        new FrameworkPropertyMetadata((PropertyChangedCallback?)null));

    /// <summary>
    /// Event intervals clipped to working time, rebuilt on each render by the merge loop and then
    /// drawn as bands.
    /// </summary>
    private readonly List<(double start, double finish, ActivityEventType eventType,
        ActivityEventCriticality criticality)> processedIntervals;

    private readonly List<(double start, double finish, ActivityEventCriticality criticality)> delayIntervals;
    private readonly List<(double start, double finish, ActivityEventCriticality criticality)> accelerationIntervals;
    private readonly List<(double start, double finish)> executionIntervals;
    private readonly List<(double start, double finish)> outOfSequenceExecutionIntervals;
    /// <summary>
    /// Working time not covered by an event, rebuilt on each render and drawn as grey 1-pixel
    /// lines.
    /// </summary>
    private readonly List<(double start, double finish)> inactiveIntervals;

    private readonly Pen activePen;
    private readonly Brush activeRectangleBrush;
    private readonly Pen executionPen;
    private readonly Pen outOfSequenceExecutionPen;
    private readonly Pen inactivePen;
    private readonly Pen delayPen;
    private readonly Pen delayTopHalfPen;
    private readonly Pen delayNonCriticalPen;
    private readonly Pen accelerationPen;
    private readonly Pen accelerationNonCriticalPen;
    private readonly Brush delayBrush;
    private readonly Brush delayTopHalfBrush;
    private readonly Brush delayNonCriticalBrush;
    private readonly Brush accelerationBrush;
    private readonly Brush accelerationNonCriticalBrush;
    private readonly Pen delayArrowPen;
    private readonly Pen delayArrowNonCriticalPen;
    private readonly Pen accelerationArrowPen;
    private readonly Pen accelerationArrowNonCriticalPen;
    private readonly Pen oosArrowPen;
    private readonly Pen oosArrowNonCriticalPen;
    private readonly Pen irregularActualNonCriticalPen;
    private readonly Pen irregularActualDelayPen;
    private readonly Pen irregularActualRecoveryPen;

    /// <summary>
    /// Shared by all instances and painted over the margins when content extends beyond the band.
    /// </summary>
    private static readonly Brush fadeInBrush;
    private static readonly Brush fadeOutBrush;

    /// <summary>
    /// Shapes built once in the static constructor with their tip or notch at the origin, then
    /// translated to each band's end when drawn.
    /// </summary>
    private static readonly Geometry delayHeadGeometry;
    private static readonly Geometry delayHeadTopHalfGeometry;
    private static readonly Geometry delayTailGeometry;
    private static readonly Geometry delayTailTopHalfGeometry;
    private static readonly Geometry accelerationHeadGeometry;
    private static readonly Geometry accelerationTailGeometry;
    private static readonly Geometry delayArrowGeometry;
    private static readonly Geometry accelerationArrowGeometry;

    /// <summary>
    /// Press position and translation at press time. Both are set only after a successful mouse
    /// capture and cleared when capture is lost, so non-null means a drag is in progress.
    /// </summary>
    private Point? dragAnchor;
    private double? dragInitialTranslation;

    /// <summary>
    /// Last day reported through RequestToolTipCommand, or null while the cursor is outside the
    /// band; used to suppress repeat requests.
    /// </summary>
    private DateTime? currentHoverDate;

    public ActivityTimelineData? Data
    {
        get => (ActivityTimelineData?)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    public ActivityTimelineTransform CurrentTransform
    {
        get => (ActivityTimelineTransform)GetValue(CurrentTransformProperty);
        set => SetValue(CurrentTransformProperty, value);
    }

    public ICommand? RequestToolTipCommand
    {
        get => (ICommand?)GetValue(RequestToolTipCommandProperty);
        set => SetValue(RequestToolTipCommandProperty, value);
    }

    /// <summary>
    /// Builds the fade brushes and frozen geometries once for every instance to share.
    /// </summary>
    static ActivityTimelineControl()
    {
        // Horizontal gradient in relative brush coordinates, opaque (251, 251, 251) at the left
        // edge to transparent at the right, so over the left margin it fades toward the band;
        // fadeOutBrush is its mirror for the right margin.
        var fadeInBrush = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 0)
        };
        fadeInBrush.GradientStops.Add(new(Color.FromRgb(251, 251, 251), 0));
        fadeInBrush.GradientStops.Add(new(Colors.Transparent, 1));
        ActivityTimelineControl.fadeInBrush = fadeInBrush;

        var fadeOutBrush = new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 0)
        };
        fadeOutBrush.GradientStops.Add(new(Colors.Transparent, 0));
        fadeOutBrush.GradientStops.Add(new(Color.FromRgb(251, 251, 251), 1));
        ActivityTimelineControl.fadeOutBrush = fadeOutBrush;

        delayHeadGeometry = new StreamGeometry();
        using (var context = ((StreamGeometry)delayHeadGeometry).Open())
        {
            // Filled triangle 4 pixels deep and 7 tall whose tip at the origin points right; it is
            // placed at a delay band's finish.
            context.BeginFigure(new(-4, -3.5), true, true);
            context.LineTo(new(0, 0), false, false);
            context.LineTo(new(-4, 3.5), false, false);
        }

        // Freezing makes the geometry read-only, which lets all instances share it.
        delayHeadGeometry.Freeze();

        delayHeadTopHalfGeometry = new StreamGeometry();
        using (var context = ((StreamGeometry)delayHeadTopHalfGeometry).Open())
        {
            // Upper half of the head, from y -3.5 to -0.5, used as the coloured overlay in the
            // Recovery form.
            context.BeginFigure(new(-4, -3.5), true, true);
            context.LineTo(new(0, -0.5), false, false);
            context.LineTo(new(-4, -0.5), false, false);
        }

        delayHeadTopHalfGeometry.Freeze();

        delayTailGeometry = new StreamGeometry();
        using (var context = ((StreamGeometry)delayTailGeometry).Open())
        {
            // A 4-by-7 block left of the origin with a V notch cut in from the left to the origin,
            // so a delay band starts with a swallowtail.
            context.BeginFigure(new(0, -3.5), true, true);
            context.LineTo(new(-4, -3.5), false, false);
            context.LineTo(new(0, 0), false, false);
            context.LineTo(new(-4, 3.5), false, false);
            context.LineTo(new(0, 3.5), false, false);
        }

        delayTailGeometry.Freeze();

        delayTailTopHalfGeometry = new StreamGeometry();
        using (var context = ((StreamGeometry)delayTailTopHalfGeometry).Open())
        {
            // Upper triangle of the tail, used for the Recovery overlay.
            context.BeginFigure(new(0, -3.5), true, true);
            context.LineTo(new(-4, -3.5), false, false);
            context.LineTo(new(0, 0), false, false);
        }

        delayTailTopHalfGeometry.Freeze();

        accelerationHeadGeometry = new StreamGeometry();
        using (var context = ((StreamGeometry)accelerationHeadGeometry).Open())
        {
            // The delay head mirrored, with its tip pointing left at the origin.
            context.BeginFigure(new(4, -3.5), true, true);
            context.LineTo(new(0, 0), false, false);
            context.LineTo(new(4, 3.5), false, false);
        }

        accelerationHeadGeometry.Freeze();

        accelerationTailGeometry = new StreamGeometry();
        using (var context = ((StreamGeometry)accelerationTailGeometry).Open())
        {
            // The delay tail mirrored, notched from the right.
            context.BeginFigure(new(0, -3.5), true, true);
            context.LineTo(new(4, -3.5), false, false);
            context.LineTo(new(0, 0), false, false);
            context.LineTo(new(4, 3.5), false, false);
            context.LineTo(new(0, 3.5), false, false);
        }

        accelerationTailGeometry.Freeze();

        delayArrowGeometry = new StreamGeometry();
        using (var context = ((StreamGeometry)delayArrowGeometry).Open())
        {
            // Open, unfilled chevron with 6-pixel arms meeting at the origin; only its segments
            // are stroked.
            context.BeginFigure(new(-6, -6), false, false);
            context.LineTo(new(0, 0), true, false);
            context.LineTo(new(-6, 6), true, false);
        }

        delayArrowGeometry.Freeze();

        accelerationArrowGeometry = new StreamGeometry();
        using (var context = ((StreamGeometry)accelerationArrowGeometry).Open())
        {
            context.BeginFigure(new(6, -6), false, false);
            context.LineTo(new(0, 0), true, false);
            context.LineTo(new(6, 6), true, false);
        }

        accelerationArrowGeometry.Freeze();
    }

    public ActivityTimelineControl()
    {
        // ClipToBounds keeps zoomed content from painting outside the control, and Height is fixed
        // to DefaultHeight unless a caller sets it again.
        ClipToBounds = true;
        Height = DefaultHeight;

        processedIntervals = new();
        delayIntervals = new();
        accelerationIntervals = new();
        executionIntervals = new();
        outOfSequenceExecutionIntervals = new();
        inactiveIntervals = new();

        // Colours and thicknesses are fixed for each instance; the pens and brushes are requested
        // from PenCache and BrushCache by colour and thickness.
        activePen = PenCache.GetPen(Color.FromRgb(208, 208, 208), 1, null);
        activeRectangleBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(226, 234, 226));
        executionPen = PenCache.GetPen(Color.FromRgb(88, 121, 88), 3, null);
        outOfSequenceExecutionPen = PenCache.GetPen(Color.FromRgb(68, 96, 68), 1, null);
        inactivePen = PenCache.GetPen(Color.FromRgb(185, 185, 185), 1, null);
        delayPen = PenCache.GetPen(Color.FromRgb(255, 80, 80), DelayAccelThickness, null);
        delayTopHalfPen = PenCache.GetPen(Color.FromRgb(255, 108, 108), DelayAccelTopHalfThickness, null);
        delayNonCriticalPen = PenCache.GetPen(Color.FromRgb(187, 187, 187), DelayAccelThickness, null);
        accelerationPen = PenCache.GetPen(Color.FromRgb(92, 202, 255), DelayAccelThickness, null);
        accelerationNonCriticalPen = PenCache.GetPen(Color.FromRgb(187, 187, 187), DelayAccelThickness, null);
        delayBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(255, 80, 80));
        delayTopHalfBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(255, 108, 108));
        delayNonCriticalBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(187, 187, 187));
        accelerationBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(92, 202, 255));
        accelerationNonCriticalBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(187, 187, 187));
        delayArrowPen = PenCache.GetPen(Color.FromRgb(255, 80, 80), 1, null);
        delayArrowNonCriticalPen = PenCache.GetPen(Color.FromRgb(112, 112, 112), 1, null);
        accelerationArrowPen = PenCache.GetPen(Color.FromRgb(92, 202, 255), 2, null);
        accelerationArrowNonCriticalPen = PenCache.GetPen(Color.FromRgb(112, 112, 112), 1, null);
        oosArrowPen = PenCache.GetPen(Color.FromRgb(92, 202, 255), 2, null);
        oosArrowNonCriticalPen = PenCache.GetPen(Color.FromRgb(112, 112, 112), 1, null);
        irregularActualNonCriticalPen = PenCache.GetPen(Color.FromRgb(187, 187, 187), 2, null);
        irregularActualDelayPen = PenCache.GetPen(Color.FromRgb(255, 80, 80), 2, null);
        irregularActualRecoveryPen = PenCache.GetPen(Color.FromRgb(92, 202, 255), 2, null);
    }

    /// <summary>
    /// Reports a hit for every tested point, so mouse input reaches the control over empty areas as
    /// well as where something was drawn.
    /// </summary>
    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters) => new PointHitTestResult(this, hitTestParameters.HitPoint);

    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);

        // Zooming happens only with either Ctrl key held; otherwise the event is left unhandled
        // and keeps its normal routing.
        if (Data is not null && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
        {
            var x0 = TimelineLeftMargin;
            var width = ActualWidth - TimelineLeftMargin - TimelineRightMargin;
            var x1 = x0 + width;

            var oldZoom = CurrentTransform.zoom;
            // From zoom 1, one notch up gives 1.1² = 1.21 and the next 1.2² = 1.44. A notch down
            // from 1 gives 0.81, which Math.Max lifts back to 1, so the view never shows less than
            // the whole viewport.
            var newZoom = Math.Max(1, Math.Pow(Math.Sqrt(oldZoom) + (e.Delta > 0 ? ZoomQuantum : -ZoomQuantum), 2));
            var mousePos = e.GetPosition(this);

            // Unzoomed x under the cursor, found by undoing the old transform; putting it back at
            // mousePos.X with the new zoom keeps that point fixed under the pointer.
            var mouseAbsNorm = (mousePos.X - CurrentTransform.translation) / oldZoom;

            // Translation may not exceed (1 - zoom) * x0, which keeps the plot's left end at or
            // left of x0, nor fall below (1 - zoom) * x1, which keeps its right end at or right of
            // x1. With x0 76, x1 476 and zoom 1.21, it is held in [-99.96, -15.96].
            var newTranslation =
                Math.Max(
                    Math.Min(mousePos.X - newZoom * mouseAbsNorm, (1 - newZoom) * x0),
                    (1 - newZoom) * x1);

            // t0 and t1 are the unzoomed x values now shown at the band edges, and minDrag and
            // maxDrag give them as fractions of the viewport. With translation -15.96, t0 = 91.96
            // / 1.21 = 76 gives minDrag 0, and t1 = 491.96 / 1.21 ≈ 406.6 gives maxDrag ≈ 0.826,
            // which is 1 / 1.21 of the viewport.
            var t0 = (x0 - newTranslation) / newZoom;
            var t1 = (x1 - newTranslation) / newZoom;

            var minDrag = (t0 - x0) / width;
            var maxDrag = (t1 - x0) / width;

            CurrentTransform = new(newTranslation, newZoom, minDrag, maxDrag);

            e.Handled = true;
        }
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);

        // Drag state is recorded only if capture succeeds, so onMouseMove sees an anchor only
        // while this control holds the mouse.
        if (CaptureMouse())
        {
            dragAnchor = e.GetPosition(this);
            dragInitialTranslation = CurrentTransform.translation;
        }
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        // Releasing capture raises LostMouseCapture, and OnLostMouseCapture then clears the drag
        // state.
        ReleaseMouseCapture();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        onMouseMove(e.GetPosition(this));
    }

    /// <summary>
    /// Pans while a drag is active and otherwise tracks the hovered day for tooltips; hover is not
    /// updated during a drag.
    /// </summary>
    private void onMouseMove(Point mousePos)
    {
        if (Data is not { } data)
        {
            return;
        }

        var x0 = TimelineLeftMargin;
        var width = ActualWidth - TimelineLeftMargin - TimelineRightMargin;
        var x1 = x0 + width;

        // If the control is no wider than both margins together, there is no band; returning here
        // avoids dividing by a zero or negative width.
        if (x1 <= x0)
        {
            return;
        }

        // The offset is measured from the press point and applied to the translation recorded at
        // press time, so it does not build up across moves. It is clamped and turned into minDrag
        // and maxDrag the same way as in the wheel handler, and zoom is unchanged.
        if (dragAnchor is { } anchor && dragInitialTranslation is { } initialTranslation)
        {
            var deltaDrag = (mousePos - anchor).X;
            var newTranslation = Math.Max(
                Math.Min(initialTranslation + deltaDrag, (1 - CurrentTransform.zoom) * x0),
                (1 - CurrentTransform.zoom) * x1);

            var newT0 = (x0 - newTranslation) / CurrentTransform.zoom;
            var newT1 = (x1 - newTranslation) / CurrentTransform.zoom;

            var newMinDrag = (newT0 - x0) / width;
            var newMaxDrag = (newT1 - x0) / width;

            CurrentTransform = new(newTranslation, CurrentTransform.zoom, newMinDrag, newMaxDrag);
        }
        else if (x0 <= mousePos.X && mousePos.X <= x1)
        {
            // norm undoes the transform and the margin to give a fraction of the viewport, and
            // instant is that fraction in minutes from baseDate. With viewport 0 to 14400, width
            // 400, zoom 1, translation 0 and the cursor at x 116, norm is 0.1 and instant is 1440.
            var norm = ((mousePos.X - CurrentTransform.translation) / CurrentTransform.zoom - x0) / width;
            var instant = (int)Math.Round(data.viewportStart + norm * (data.viewportFinish - data.viewportStart));

            var date = data.baseDate.AddMinutes(instant).Date;

            // The command runs only when the hovered calendar day changes, not on every move
            // within the same day.
            if (currentHoverDate != date)
            {
                var scale = 1.0 / (data.viewportFinish - data.viewportStart);

                // The day's midnight and the next midnight, in minutes from baseDate truncated to
                // int, mapped to pixels with the same formula OnRender uses.
                var t0 = (int)(date - data.baseDate).TotalMinutes;
                var t1 = (int)((date.AddDays(1) - data.baseDate).TotalMinutes);

                var normX0 = x0 + (t0 - data.viewportStart) * scale * width;
                var normX1 = x0 + (t1 - data.viewportStart) * scale * width;

                var absX0 = Math.Round(normX0 * CurrentTransform.zoom + CurrentTransform.translation);
                var absX1 = Math.Round(normX1 * CurrentTransform.zoom + CurrentTransform.translation);
                // Zero-height rectangle: the request carries only the day's horizontal extent,
                // together with entryId and the hovered instant.
                var rect = new Rect(absX0, 0, absX1 - absX0, 0);

                currentHoverDate = date;
                RequestToolTipCommand?.Execute(new ActivityTimelineToolTipRequest(rect, data.entryId, instant));
            }
        }
        else if (currentHoverDate is not null)
        {
            // Leaving the band clears the hovered day and sends null once, so re-entering reports
            // the day again.
            currentHoverDate = null;
            RequestToolTipCommand?.Execute(null);
        }
    }

    protected override void OnLostMouseCapture(MouseEventArgs e)
    {
        // Clearing both values ends any drag, whether capture was released by the button-up
        // handler or lost for another reason.
        dragAnchor = null;
        dragInitialTranslation = null;
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Draws in layers: activity background, event bands, grey working-time lines, instant
        // glyphs and finally edge fades. Nothing is drawn while Data is null.
        base.OnRender(dc);

        if (Data is not { } data)
        {
            return;
        }

        var x0 = TimelineLeftMargin;
        var width = ActualWidth - TimelineLeftMargin - TimelineRightMargin;
        var x1 = x0 + width;

        var scale = 1.0 / (data.viewportFinish - data.viewportStart);

        // Zoom is floored at 1 and translation is clamped with the same bounds the mouse handlers
        // use, so a transform assigned from outside is held to them as well; the bounds use
        // CurrentTransform.zoom as given.
        var zoom = Math.Max(1, CurrentTransform.zoom);
        var translation = Math.Max(Math.Min(CurrentTransform.translation, (1 - CurrentTransform.zoom) * x0),
            (1 - CurrentTransform.zoom) * x1);

        // A fade is drawn only on a side where content reaches past the band: a translation below
        // 0 means the plot has been shifted left, and ActualWidth * zoom + translation above
        // ActualWidth means it runs past the right edge.
        var hasLeftEdge = translation < 0;
        var hasRightEdge = ActualWidth * zoom + translation > ActualWidth;

        // Centring on a half pixel keeps 1-pixel lines on a single pixel row. With height 20,
        // lineY is 9.5 and rectY is floor(2.5) = 2, so the 15-pixel background spans rows 2 to 17.
        var lineY = Math.Floor(0.5 * ActualHeight) - 0.5;
        var rectY = Math.Floor(lineY - ActiveRectangleHeight / 2.0);

        // An activityStart of int.MaxValue means no background is drawn; otherwise it appears only
        // when the activity overlaps the viewport, and it is clipped to the viewport before
        // mapping to pixels.
        if (data.activityStart < int.MaxValue && data.activityFinish >= data.viewportStart &&
            data.activityStart <= data.viewportFinish)
        {
            var activityStart = Math.Max(data.viewportStart, data.activityStart);
            var activityFinish = Math.Min(data.viewportFinish, data.activityFinish);

            var activityX0 = Math.Round((x0 + (activityStart - data.viewportStart) * scale * width) * zoom + translation);
            var activityX1 = Math.Round((x0 + (activityFinish - data.viewportStart) * scale * width) * zoom +
                                        translation);

            dc.DrawRoundedRectangle(activeRectangleBrush, null,
                new(activityX0, rectY, activityX1 - activityX0, ActiveRectangleHeight + 1), ActiveRectangleRadius, ActiveRectangleRadius);
        }

        // The lists are reused across renders and refilled by the merge below.
        inactiveIntervals.Clear();
        processedIntervals.Clear();

        // When a list runs out, its current item becomes this interval at int.MaxValue, which lies
        // after everything else, so the other list's remaining items are still compared and
        // processed.
        var workingIntervalsEmpty = new CalendarWorkingInterval(int.MaxValue, int.MaxValue);
        var intervalsEmpty =
            ActivityTimelineInterval.Create(int.MaxValue, int.MaxValue, default, default);

        var workingIntervalIndex = 0;
        var intervalIndex = 0;

        var workingIntervals = data.workingIntervals.Span;
        var intervals = data.intervals.Span;

        var curWorkingInterval = workingIntervals.Length == 0 ? workingIntervalsEmpty : workingIntervals[workingIntervalIndex];
        var curInterval = intervals.Length == 0 ? intervalsEmpty : intervals[intervalIndex];

        // Walks working intervals and event intervals together like a merge, cutting each at the
        // other's finish. Each pass advances at least one index (both when the finishes are
        // equal), so the loop ends. For working [0,480] and events [60,120] Execution and
        // [300,600] Delay, it gives inactive [0,60] and [120,300] plus Execution [60,120] and
        // Delay [300,480]. The Delay remainder [480,600] then meets the int.MaxValue item and is
        // dropped.
        while (workingIntervalIndex < workingIntervals.Length || intervalIndex < intervals.Length)
        {
            // Working time before the current event's start becomes an inactive stretch, clipped
            // to the viewport and cut off at activityFinish.
            if (curWorkingInterval.start < curInterval.Start && curWorkingInterval.finish > data.viewportStart &&
                curWorkingInterval.start < data.viewportFinish && curWorkingInterval.start < data.activityFinish)
            {
                var iss = Math.Max(data.viewportStart, curWorkingInterval.start);
                var ise = Math.Min(data.viewportFinish,
                    Math.Min(data.activityFinish, Math.Min(curWorkingInterval.finish, curInterval.Start)));

                inactiveIntervals.Add((iss, ise));
            }

            // Only the overlap of an event with working time is kept, so event bands never cover
            // non-working time.
            if (curWorkingInterval.finish > curInterval.Start && curWorkingInterval.start < curInterval.Finish)
            {
                var start = Math.Max(curWorkingInterval.start, curInterval.Start);
                var finish = Math.Min(curWorkingInterval.finish, curInterval.Finish);

                processedIntervals.Add((start, finish, curInterval.EventType, curInterval.Criticality));
            }

            // The current item that finishes later is trimmed to begin where the other ended and
            // stays current; the one that finished is replaced by the next list item or by the
            // int.MaxValue item.
            var k0 = curWorkingInterval.finish;
            var k1 = curInterval.Finish;

            if (k0 > k1)
            {
                curWorkingInterval = new(Math.Max(curWorkingInterval.start, k1), k0);
            }
            else
            {
                ++workingIntervalIndex;
                curWorkingInterval = workingIntervalIndex < workingIntervals.Length
                    ? workingIntervals[workingIntervalIndex]
                    : workingIntervalsEmpty;
            }

            if (k1 > k0)
            {
                curInterval = ActivityTimelineInterval.Create(Math.Max(curInterval.Start, k0), k1, curInterval.EventType,
                    curInterval.Criticality);
            }
            else
            {
                ++intervalIndex;
                curInterval = intervalIndex < intervals.Length ? intervals[intervalIndex] : intervalsEmpty;
            }
        }

        foreach (var (start, finish, eventType, criticality) in processedIntervals)
        {
            // Band ends use the same minute-to-pixel mapping, rounded to whole pixels.
            var x00 = Math.Round((x0 + (start - data.viewportStart) * scale * width) * zoom + translation);
            var x11 = Math.Round((x0 + (finish - data.viewportStart) * scale * width) * zoom + translation);

            switch (eventType)
            {
                case ActivityEventType.Delay:
                {
                    switch (criticality)
                    {
                        case ActivityEventCriticality.NonCritical:
                        {
                            // A notched tail at x00 and a pointed head ending at x11, joined by a
                            // 7-pixel line that stops 4 pixels short of x11, where the head
                            // begins.
                            dc.PushTransform(new TranslateTransform(x00, lineY));
                            dc.DrawGeometry(delayNonCriticalBrush, null, delayTailGeometry);
                            dc.Pop();

                            dc.PushTransform(new TranslateTransform(x11, lineY));
                            dc.DrawGeometry(delayNonCriticalBrush, null, delayHeadGeometry);
                            dc.Pop();

                            dc.DrawLine(delayNonCriticalPen, new(x00, lineY), new(x11 - DelayAccelSkew, lineY));
                        }
                            break;
                        case ActivityEventCriticality.Recovery:
                        {
                            // Recovery draws the grey NonCritical band, then overlays the upper
                            // half of the tail, head and line in the top-half colour, giving a
                            // two-tone band.
                            dc.PushTransform(new TranslateTransform(x00, lineY));
                            dc.DrawGeometry(delayNonCriticalBrush, null, delayTailGeometry);
                            dc.DrawGeometry(delayTopHalfBrush, null, delayTailTopHalfGeometry);
                            dc.Pop();

                            dc.PushTransform(new TranslateTransform(x11, lineY));
                            dc.DrawGeometry(delayNonCriticalBrush, null, delayHeadGeometry);
                            dc.DrawGeometry(delayTopHalfBrush, null, delayHeadTopHalfGeometry);
                            dc.Pop();

                            dc.DrawLine(delayNonCriticalPen, new(x00, lineY), new(x11 - DelayAccelSkew, lineY));
                            // With thickness 3, the line is centred at lineY - 2 and covers lineY
                            // - 3.5 to lineY - 0.5, matching the head's top-half shape.
                            dc.DrawLine(delayTopHalfPen, new(x00, lineY - delayTopHalfPen.Thickness + 1),
                                new(x11 - DelayAccelSkew, lineY - delayTopHalfPen.Thickness + 1));
                        }
                            break;
                        case ActivityEventCriticality.Critical:
                        {
                            dc.PushTransform(new TranslateTransform(x00, lineY));
                            dc.DrawGeometry(delayBrush, null, delayTailGeometry);
                            dc.Pop();

                            dc.PushTransform(new TranslateTransform(x11, lineY));
                            dc.DrawGeometry(delayBrush, null, delayHeadGeometry);
                            dc.Pop();

                            dc.DrawLine(delayPen, new(x00, lineY), new(x11 - DelayAccelSkew, lineY));
                        }
                            break;
                    }
                }
                    break;
                case ActivityEventType.Acceleration:
                {
                    // The mirror of a delay band: the head points left at x00 and the tail sits
                    // at x11. Acceleration has no two-tone form, so Recovery draws as NonCritical.
                    var (pen, brush) = criticality == ActivityEventCriticality.Critical
                        ? (accelerationPen, accelerationBrush)
                        : (accelerationNonCriticalPen, accelerationNonCriticalBrush);

                    dc.PushTransform(new TranslateTransform(x00, lineY));
                    dc.DrawGeometry(brush, null, accelerationHeadGeometry);
                    dc.Pop();

                    dc.PushTransform(new TranslateTransform(x11, lineY));
                    dc.DrawGeometry(brush, null, accelerationTailGeometry);
                    dc.Pop();

                    dc.DrawLine(pen, new(x00 + DelayAccelSkew, lineY), new(x11, lineY));
                }
                    break;
                case ActivityEventType.OutOfSequenceExecution:
                {
                    // Two 1-pixel lines, one pixel above and one below the centre line.
                    dc.DrawLine(outOfSequenceExecutionPen, new(x00, lineY - 1), new(x11, lineY - 1));
                    dc.DrawLine(outOfSequenceExecutionPen, new(x00, lineY + 1), new(x11, lineY + 1));
                }
                    break;
                case ActivityEventType.Execution:
                {
                    // A single 3-pixel line on the centre line.
                    dc.DrawLine(executionPen, new(x00, lineY), new(x11, lineY));
                }
                    break;
            }
        }

        // Drawn after the event bands, using the same pixel mapping.
        foreach (var (start, finish) in inactiveIntervals)
        {
            var x00 = Math.Round((x0 + (start - data.viewportStart) * scale * width) * zoom + translation);
            var x11 = Math.Round((x0 + (finish - data.viewportStart) * scale * width) * zoom + translation);

            dc.DrawLine(inactivePen, new(x00, lineY), new(x11, lineY));
        }

        // Instant glyphs are drawn at x00 after all interval layers. An event type or criticality
        // not listed in these switches throws NotImplementedException during rendering.
        foreach (var timelineInstant in data.instants.Span)
        {
            var (instant, eventType, criticality) =
                (timelineInstant.Instant, timelineInstant.EventType, timelineInstant.Criticality);
            var x00 = Math.Round((x0 + (instant - data.viewportStart) * scale * width) * zoom + translation);

            switch (eventType)
            {
                case ActivityEventType.Delay:
                {
                    // For Recovery the chevron is split: the upper arm uses the 3-pixel top-half
                    // pen and the lower arm the grey arrow pen, echoing the two-tone Recovery
                    // band.
                    var (penA, penB) = criticality switch
                    {
                        ActivityEventCriticality.NonCritical =>
                        (delayArrowNonCriticalPen, delayArrowNonCriticalPen),
                        ActivityEventCriticality.Recovery => (delayTopHalfPen, delayArrowNonCriticalPen),
                        ActivityEventCriticality.Critical => (delayArrowPen, delayArrowPen),
                        _ => throw new NotImplementedException()
                    };

                    // A '>' chevron with its tip at x00; each arm reaches 6 pixels left and 6 up
                    // or down.
                    dc.DrawLine(penA, new(x00 - DelayAccelArrowThickness / 2, lineY - DelayAccelArrowThickness / 2), new(x00, lineY));
                    dc.DrawLine(penB, new(x00, lineY), new(x00 - DelayAccelArrowThickness / 2, lineY + DelayAccelArrowThickness / 2));
                }
                    break;
                case ActivityEventType.Acceleration:
                {
                    var (penA, penB) = criticality switch
                    {
                        ActivityEventCriticality.NonCritical => (accelerationArrowNonCriticalPen,
                            accelerationArrowNonCriticalPen),
                        ActivityEventCriticality.Recovery => (accelerationArrowNonCriticalPen,
                            accelerationArrowNonCriticalPen),
                        ActivityEventCriticality.Critical => (accelerationArrowPen, accelerationArrowPen),
                        _ => throw new NotImplementedException()
                    };

                    // A '<' chevron with its tip at x00, whose arms reach 7 pixels right and 7 up
                    // or down.
                    dc.DrawLine(penA, new(x00 + DelayAccelArrowThickness / 2 + 1, lineY - DelayAccelArrowThickness / 2 - 1), new(x00, lineY));
                    dc.DrawLine(penB, new(x00, lineY), new(x00 + DelayAccelArrowThickness / 2 + 1, lineY + DelayAccelArrowThickness / 2 + 1));
                }
                    break;
                case ActivityEventType.OutOfSequenceExecution:
                {
                    var (penA, penB) = criticality switch
                    {
                        ActivityEventCriticality.NonCritical =>
                        (oosArrowNonCriticalPen, oosArrowNonCriticalPen),
                        ActivityEventCriticality.Recovery => (oosArrowNonCriticalPen, oosArrowNonCriticalPen),
                        ActivityEventCriticality.Critical => (oosArrowPen, oosArrowPen),
                        _ => throw new NotImplementedException()
                    };

                    // A smaller '<' chevron with 4-pixel arms.
                    dc.DrawLine(penA, new(x00 + OosArrowThickness / 2, lineY - OosArrowThickness / 2), new(x00, lineY));
                    dc.DrawLine(penB, new(x00, lineY), new(x00 + OosArrowThickness / 2, lineY + OosArrowThickness / 2));
                }
                    break;
                case ActivityEventType.Execution:
                    // Execution has no instant glyph, so an instant of this type throws.
                    throw new NotImplementedException();
                case ActivityEventType.TimelineStartConstraint:
                {
                    var pen = criticality switch
                    {
                        ActivityEventCriticality.NonCritical => irregularActualNonCriticalPen,
                        ActivityEventCriticality.Recovery => irregularActualNonCriticalPen,
                        ActivityEventCriticality.Critical => irregularActualDelayPen,
                        _ => throw new NotImplementedException()
                    };

                    // A vertical tick 18 pixels tall through the centre line. Critical start
                    // constraints use irregularActualDelayPen and Critical finish constraints use
                    // irregularActualRecoveryPen.
                    dc.DrawLine(pen, new(x00, lineY - 9), new(x00, lineY + 9));
                }
                    break;
                case ActivityEventType.TimelineFinishConstraint:
                {
                    var pen = criticality switch
                    {
                        ActivityEventCriticality.NonCritical => irregularActualNonCriticalPen,
                        ActivityEventCriticality.Recovery => irregularActualNonCriticalPen,
                        ActivityEventCriticality.Critical => irregularActualRecoveryPen,
                        _ => throw new NotImplementedException()
                    };

                    dc.DrawLine(pen, new(x00, lineY - 9), new(x00, lineY + 9));
                }
                    break;
                case ActivityEventType.InterruptionStart:
                {
                    var pen = criticality switch
                    {
                        ActivityEventCriticality.NonCritical => irregularActualNonCriticalPen,
                        ActivityEventCriticality.Recovery => irregularActualNonCriticalPen,
                        ActivityEventCriticality.Critical => irregularActualDelayPen,
                        _ => throw new NotImplementedException()
                    };

                    // An unfilled circle of radius 3 on the centre line, with the same pen choice
                    // as the matching constraint tick.
                    dc.DrawEllipse(null, pen, new(x00, lineY), 3, 3);
                }
                    break;
                case ActivityEventType.InterruptionFinish:
                {
                    var pen = criticality switch
                    {
                        ActivityEventCriticality.NonCritical => irregularActualNonCriticalPen,
                        ActivityEventCriticality.Recovery => irregularActualNonCriticalPen,
                        ActivityEventCriticality.Critical => irregularActualRecoveryPen,
                        _ => throw new NotImplementedException()
                    };

                    dc.DrawEllipse(null, pen, new(x00, lineY), 3, 3);
                }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        // The fades cover the margins, so content shifted under them blends from opaque at the
        // control's edge to transparent toward the band.
        if (hasLeftEdge)
        {
            dc.DrawRectangle(fadeInBrush, null, new(0, 0, TimelineLeftMargin, ActualHeight));
        }

        if (hasRightEdge)
        {
            dc.DrawRectangle(fadeOutBrush, null, new(ActualWidth - TimelineRightMargin, 0, TimelineRightMargin, ActualHeight));
        }
    }
}
