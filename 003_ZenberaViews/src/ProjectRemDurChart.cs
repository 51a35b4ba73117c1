/*
 * A WPF chart control that plots each interval's cumulative remaining duration as a line on a left
 * axis, and that interval's current positive and negative changes as bars on a right axis anchored
 * at zero. Whenever Data, the margins, the axis mode, the series mode or the size changes,
 * updateChart derives scale state from the data and the control size and stores it in shared
 * fields. OnRender and OnMouseMove then read those fields through transformT, transformYLeft and
 * transformYRight. Mouse movement sets highlightedInterval and fills the hover popup, which
 * OnRender uses to dim all other intervals. A left click passes the highlighted interval's
 * periodId to PeriodClickCommand.
 */
using Controls;
using Zenbera.Shared;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenbera.Views;

public partial class ProjectRemDurChart : UserControl
{
    /// <summary>
    /// Holds the chart's source intervals. A change runs onDataChanged, which clears any hover
    /// state tied to the old intervals before recomputing scales.
    /// </summary>
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(
            nameof(Data),
            typeof(ProjectRemDurChartData),
            typeof(ProjectRemDurChart),
            new FrameworkPropertyMetadata(default(ProjectRemDurChartData), onDataChanged));

    /// <summary>
    /// Static callbacks cannot reach instance state, so this one casts sender back to the control
    /// and forwards the call. The other change callbacks below follow the same pattern.
    /// </summary>
    private static void onDataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((ProjectRemDurChart)sender).onDataChanged();
    }

    public ProjectRemDurChartData Data
    {
        get => (ProjectRemDurChartData)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Sets the shortest time span, in days, that the chart width represents. updateChart converts
    /// it to minutes and uses it in place of the data span when the data span is shorter. Its
    /// metadata only flags AffectsRender and has no change callback.
    /// </summary>
    public static readonly DependencyProperty MinLengthInDaysProperty =
        DependencyProperty.Register(
            nameof(MinLengthInDays),
            typeof(double),
            typeof(ProjectRemDurChart),
            new FrameworkPropertyMetadata(365.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public double MinLengthInDays
    {
        get => (double)GetValue(MinLengthInDaysProperty);
        set => SetValue(MinLengthInDaysProperty, value);
    }

    /// <summary>
    /// Gives the distance from the left edge to the left axis. updateChart snaps it onto a half
    /// pixel to form chartStartX.
    /// </summary>
    public static readonly DependencyProperty ChartLeftMarginProperty =
        DependencyProperty.Register(
            nameof(ChartLeftMargin),
            typeof(double),
            typeof(ProjectRemDurChart),
            new FrameworkPropertyMetadata(40.0, onChartLeftMarginChanged));

    private static void onChartLeftMarginChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((ProjectRemDurChart)sender).onChartLeftMarginChanged();
    }

    public double ChartLeftMargin
    {
        get => (double)GetValue(ChartLeftMarginProperty);
        set => SetValue(ChartLeftMarginProperty, value);
    }

    /// <summary>
    /// Gives the distance between the right axis and the right edge of the control. updateChart
    /// subtracts it from ActualWidth to place chartFinishX.
    /// </summary>
    public static readonly DependencyProperty ChartRightMarginProperty =
        DependencyProperty.Register(
            nameof(ChartRightMargin),
            typeof(double),
            typeof(ProjectRemDurChart),
            new FrameworkPropertyMetadata(40.0, onChartRightMarginChanged));

    private static void onChartRightMarginChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((ProjectRemDurChart)sender).onChartRightMarginChanged();
    }

    public double ChartRightMargin
    {
        get => (double)GetValue(ChartRightMarginProperty);
        set => SetValue(ChartRightMarginProperty, value);
    }

    /// <summary>
    /// Chooses how much space is reserved under the plot (see chartFinishY in updateChart) and
    /// which labels OnRender draws beneath each interval.
    /// </summary>
    public static readonly DependencyProperty XAxisModeProperty =
        DependencyProperty.Register(
            nameof(XAxisMode),
            typeof(CurCumChartXAxisMode),
            typeof(ProjectRemDurChart),
            new FrameworkPropertyMetadata(CurCumChartXAxisMode.Numbers, onXAxisModeChanged));

    private static void onXAxisModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((ProjectRemDurChart)sender).onXAxisModeChanged();
    }

    public CurCumChartXAxisMode XAxisMode
    {
        get => (CurCumChartXAxisMode)GetValue(XAxisModeProperty);
        set => SetValue(XAxisModeProperty, value);
    }

    /// <summary>
    /// In HighFrequency mode the secondary changes appear as vertical steps on the cumulative line.
    /// In Default mode they appear as dotted extensions of the bars.
    /// </summary>
    public static readonly DependencyProperty SeriesModeProperty =
        DependencyProperty.Register(
            nameof(SeriesMode),
            typeof(CurCumChartSeriesMode),
            typeof(ProjectRemDurChart),
            new FrameworkPropertyMetadata(CurCumChartSeriesMode.HighFrequency, onSeriesModeChanged));

    private static void onSeriesModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((ProjectRemDurChart)sender).onSeriesModeChanged();
    }

    public CurCumChartSeriesMode SeriesMode
    {
        get => (CurCumChartSeriesMode)GetValue(SeriesModeProperty);
        set => SetValue(SeriesModeProperty, value);
    }

    /// <summary>
    /// On a left click, OnMouseLeftButtonDown executes this command with the periodId of the
    /// highlighted interval, if there is one.
    /// </summary>
    public static readonly DependencyProperty PeriodClickCommandProperty =
        DependencyProperty.Register(
            nameof(PeriodClickCommand),
            typeof(ICommand),
            typeof(ProjectRemDurChart),
            new FrameworkPropertyMetadata(default(ICommand)));

    public ICommand PeriodClickCommand
    {
        get => (ICommand)GetValue(PeriodClickCommandProperty);
        set => SetValue(PeriodClickCommandProperty, value);
    }

    #region UI State/Computation

    /// <summary>
    /// All of these are device-independent pixels except UnfocusedOpacity. YAxisDayIncrementDivisor
    /// forces left and right tick steps to whole multiples of 5 days.
    /// </summary>
    private const double CumLineVertexRadius = 3;
    private const double CumLineVertexOutlineThickness = 1;
    private const double CumLineThickness = 3;
    private const double CurBarHalfWidth = 3;
    private const double TextSize = 13;
    private const double YAxisTickWidth = 3;
    private const double YAxisLabelLeftMargin = 5;
    private const double YAxisLabelRightMargin = 3;
    private const double YAxisLabelMinSeparation = 6;
    private const double YAxisDayIncrementDivisor = 5;
    private const double TrailingLabelLeftMargin = 5;
    private const double TrailingLabelRightMargin = 3;
    private const double UnfocusedOpacity = 0.25;
    /// <summary>
    /// These pens and brushes are created once in the constructor and reused on every render.
    /// axisPen is the same instance as anchorAxisPen.
    /// </summary>
    private readonly Pen anchorAxisPen;
    private readonly Pen axisPen;
    private readonly Pen axisTickPen;
    private readonly Pen cumLinePen;
    private readonly Pen cumLineErrorPen;
    private readonly Pen cumLineVertexPen;
    private readonly Brush cumLineVertexBrush;
    private readonly Brush yAxisLabelBrush;
    private readonly Brush remDurTextBrush;
    private readonly Brush curPrimaryNegativeDeltaBrush;
    private readonly Brush curPrimaryPositiveDeltaBrush;
    private readonly Pen curSecondaryNegativeDeltaPen;
    private readonly Pen curSecondaryPositiveDeltaPen;
    private readonly Pen curSecondaryNegativeDeltaHighFreqPen;
    private readonly Pen curSecondaryPositiveDeltaHighFreqPen;
    private readonly Brush curNetPositiveDeltaBrush;
    private readonly Brush curNetNegativeDeltaBrush;
    private readonly Brush rightLabelBackgroundBrush;
    private readonly Typeface titilliumLight;
    private readonly Typeface titillium;
    private readonly Typeface titilliumMed;
    private readonly double pixelsPerDip;

    /// <summary>
    /// Holds the index into Data.intervalValues under the mouse, or null. The two texts belong to
    /// that index and are rebuilt only when it changes. Every path that clears the index also
    /// closes the popup and restores the arrow cursor.
    /// </summary>
    private int? highlightedInterval;
    private FormattedText highlightedIntervalStartRemDurText;
    private FormattedText highlightedIntervalFinishRemDurText;

    public ProjectRemDurChart()
    {
        // A null background is not hit-testable in WPF. A transparent one lets mouse moves over
        // empty chart areas reach OnMouseMove.
        Background = Brushes.Transparent;
        InitializeComponent();

        anchorAxisPen = PenCache.GetPen(Color.FromArgb(255, 221, 221, 221), 1.0);
        axisPen = anchorAxisPen;
        axisTickPen = PenCache.GetPen(Color.FromArgb(255, 186, 186, 186), 1.0);
        // This pen is built directly rather than taken from PenCache so that it can carry a round
        // end cap.
        cumLinePen = new Pen(BrushCache.GetSolidColorBrush(Color.FromArgb(136, 34, 34, 34)), CumLineThickness)
        {
            EndLineCap = PenLineCap.Round,
        };
        cumLineErrorPen = PenCache.GetPen(Color.FromArgb(136, 255, 0, 0), CumLineThickness);
        cumLineVertexPen = PenCache.GetPen(Colors.White, 1);
        cumLineVertexBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 68, 68, 68));
        yAxisLabelBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(160, 160, 160));
        remDurTextBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(51, 51, 51));
        curPrimaryNegativeDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 92, 202, 255));
        curPrimaryPositiveDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 255, 80, 80));
        curSecondaryNegativeDeltaPen = PenCache.GetPen(Color.FromArgb(255, 92, 202, 255), 3.0, DashStyles.Dot);
        curSecondaryPositiveDeltaPen = PenCache.GetPen(Color.FromArgb(255, 255, 80, 80), 3.0, DashStyles.Dot);
        curSecondaryNegativeDeltaHighFreqPen = PenCache.GetPen(Color.FromArgb(255, 92, 202, 255), 3.0, DashStyles.Dot);
        curSecondaryPositiveDeltaHighFreqPen = PenCache.GetPen(Color.FromArgb(255, 255, 80, 80), 3.0, DashStyles.Dot);
        curNetNegativeDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(51, 92, 202, 255));
        curNetPositiveDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(51, 255, 80, 80));
        rightLabelBackgroundBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 252, 252, 252));

        titilliumLight = TypefaceCache.GetTypeface("Titillium", FontStyles.Normal, FontWeights.Light);
        titillium = TypefaceCache.GetTypeface("Titillium", FontStyles.Normal, FontWeights.Normal);
        titilliumMed = TypefaceCache.GetTypeface("Titillium", FontStyles.Normal, FontWeights.Medium);
        // The DPI scale is read once at construction and passed to every FormattedText this
        // control creates.
        pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

        // With this callback the popup opens to the right of its placement rectangle, or to the
        // left when the right side does not fit, and is vertically centred either way.
        HoverPopup.CustomPopupPlacementCallback = placeRightOrLeftVerticallyCentered;
    }

    /// <summary>
    /// Converts minutes to whole days with digit grouping. Math.Round rounds halves to even, so
    /// 2160 minutes (1.5 d) gives "2 d" and 3600 minutes (2.5 d) also gives "2 d".
    /// </summary>
    private string getRemDurLabel(long remDur)
    {
        return $"{Math.Round(remDur / 1440.0):#,##0} d";
    }

    /// <summary>
    /// Moves a coordinate onto a pixel centre (x.5) so that 1 px lines are crisp. For example, 40.2
    /// becomes Round(40.7) − 0.5 = 40.5. Because halves round to even, the default margin 40
    /// becomes Round(40.5) − 0.5 = 39.5.
    /// </summary>
    private double snap(double d)
    {
        return Math.Round(d + 0.5) - 0.5;
    }

    /// <summary>
    /// The scale state written by updateChart and read by the transform methods, OnRender and
    /// OnMouseMove. Times and values are in minutes. The *Inv fields store reciprocals so that each
    /// transform multiplies instead of divides.
    /// </summary>
    private int tMin;
    private double tRangeInv;

    private double chartStartX;
    private double chartFinishX;
    private double chartWidth;

    /// <summary>
    /// The left axis carries the cumulative values (cumStart and cumFinish). The right axis below
    /// it carries the current deltas around zero.
    /// </summary>
    private long yMinLeft;
    private long yMaxLeft;
    private double yRangeInvLeft;

    private long yMinRight;
    private long yMaxRight;
    private double yRangeInvRight;

    private double chartStartY;
    private double chartFinishY;
    private double chartHeight;

    /// <summary>
    /// These labels show the first cumStart and last cumFinish. They also set the top inset of the
    /// plot and the left axis tick spacing.
    /// </summary>
    private FormattedText firstRemDurText;
    private FormattedText lastRemDurText;

    /// <summary>
    /// Derives every scale field from Data, the size and the mode properties. When invalidateVisual
    /// is true it asks for a redraw, which OnRender then performs from these fields.
    /// </summary>
    private void updateChart(bool invalidateVisual)
    {
        // Nothing is computed before the control has any size.
        if (ActualWidth == 0 && ActualHeight == 0) return;

        ProjectRemDurChartData chartData = Data;
        // With null or empty data the scale fields keep their earlier values. OnRender returns
        // early in that case before using them.
        if (chartData != null && chartData.intervalValues.Length > 0)
        {
            tMin = chartData.intervalValues[0].tStart;
            // The time span is the longer of MinLengthInDays and the data span. With the default
            // 365 days (525600 min) and data covering 100 days (144000 min), the data fills about
            // 27% of the width and the rest stays empty.
            tRangeInv = 1.0 / Math.Max((int)(MinLengthInDays * 24 * 60), chartData.intervalValues[^1].tFinish - tMin);

            string firstCumText = getRemDurLabel(chartData.intervalValues[0].cumStart);
            firstRemDurText = new FormattedText(firstCumText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, remDurTextBrush, pixelsPerDip);
            string lastCumText = getRemDurLabel(chartData.intervalValues[^1].cumFinish);
            lastRemDurText = new FormattedText(lastCumText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, remDurTextBrush, pixelsPerDip);

            chartStartX = snap(ChartLeftMargin);
            // The Max keeps chartWidth non-negative when the control is narrower than the margins.
            chartFinishX = snap(Math.Max(chartStartX, ActualWidth - ChartRightMargin));
            chartWidth = chartFinishX - chartStartX;

            // In HighFrequency mode the left range also covers the midpoint cumFinish minus
            // secondary positive plus secondary negative, the point where the line turns into its
            // vertical step. That keeps the step inside the plot.
            if (SeriesMode == CurCumChartSeriesMode.HighFrequency)
            {
                yMinLeft = chartData.intervalValues.Select(values => Math.Min(Math.Min(values.cumStart, values.cumFinish), values.cumFinish - values.curPositiveDelta.secondary)).Min();
                yMaxLeft = chartData.intervalValues.Select(values => Math.Max(Math.Max(values.cumStart, values.cumFinish), values.cumFinish + values.curNegativeDelta.secondary)).Max();
                // Negative deltas plot below zero, so their totals are negated. The right range
                // runs from the largest negative total to the largest positive total.
                yMinRight = chartData.intervalValues.Select(values => -values.curNegativeDelta.Total).Min();
                yMaxRight = chartData.intervalValues.Select(values => values.curPositiveDelta.Total).Max();
            }
            else
            {
                yMinLeft = chartData.intervalValues.Select(values => Math.Min(values.cumStart, values.cumFinish)).Min();
                yMaxLeft = chartData.intervalValues.Select(values => Math.Max(values.cumStart, values.cumFinish)).Max();
                yMinRight = chartData.intervalValues.Select(values => -values.curNegativeDelta.Total).Min();
                yMaxRight = chartData.intervalValues.Select(values => values.curPositiveDelta.Total).Max();
            }
            // A flat series would divide by zero. The range is widened to ±1 minute, which makes
            // the span 2 and the reciprocal 0.5.
            if (yMaxLeft - yMinLeft == 0)
            {
                yRangeInvLeft = 0.5;

                yMinLeft -= 1;
                yMaxLeft += 1;
            }
            else
            {
                // Adds 5% headroom above the range and half that below it. For a range of 10000
                // minutes, d = 500, so the maximum rises by 500 and the minimum drops by 250, and
                // the span becomes 10750.
                long d = (long)Math.Ceiling((yMaxLeft - yMinLeft) * 0.05);
                yMaxLeft += d;
                yMinLeft -= (long)(0.5 * d);
                yRangeInvLeft = 1.0 / (yMaxLeft - yMinLeft);
            }
            if (yMaxRight - yMinRight == 0)
            {
                yRangeInvRight = 0.5;

                yMinRight -= 1;
                yMaxRight += 1;
            }
            else
            {
                long d = (long)Math.Ceiling((yMaxRight - yMinRight) * 0.05);
                yMaxRight += d;
                yMinRight -= (long)(0.5 * d);
                yRangeInvRight = 1.0 / (yMaxRight - yMinRight);
            }

            // Half of a label's height is left at the top so that a label centred on the highest
            // value is not clipped.
            chartStartY = 0.5 * firstRemDurText.Height;
            // Reserves 30 px at the bottom, plus 20 px for interval numbers or 54 px for the
            // rotated HoverStats dates. Dates mode reserves half the last label's height instead
            // of extra space. An unknown mode yields 0.
            chartFinishY = XAxisMode switch
            {
                CurCumChartXAxisMode.Dates => Math.Max(chartStartY, Math.Max(0, ActualHeight - 30) - 0.5 * lastRemDurText.Height),
                CurCumChartXAxisMode.Numbers => Math.Max(chartStartY, Math.Max(0, ActualHeight - 30 - 20)),
                CurCumChartXAxisMode.HoverStats => Math.Max(chartStartY, Math.Max(0, ActualHeight - 30 - 54)),
                _ => 0,
            };
            chartHeight = chartFinishY - chartStartY;
        }

        if (invalidateVisual) InvalidateVisual();
    }

    /// <summary>
    /// The old highlight index may not exist in the new data, so the highlight, popup and cursor
    /// are reset before the scales are recomputed.
    /// </summary>
    private void onDataChanged()
    {
        highlightedInterval = null;
        HoverPopup.IsOpen = false;
        HoverPopup.DataContext = null;
        Cursor = Cursors.Arrow;
        updateChart(invalidateVisual: true);
    }

    private void onChartLeftMarginChanged()
    {
        updateChart(invalidateVisual: true);
    }

    private void onChartRightMarginChanged()
    {
        updateChart(invalidateVisual: true);
    }

    private void onXAxisModeChanged()
    {
        updateChart(invalidateVisual: true);
    }

    private void onSeriesModeChanged()
    {
        updateChart(invalidateVisual: true);
    }

    /// <summary>
    /// A size change moves the margins and the plot height, so the scales must be recomputed.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        updateChart(invalidateVisual: true);
    }

    /// <summary>
    /// The popup's DataContext while an interval is hovered. OnMouseMove fills the increases,
    /// decreases and net change in days.
    /// </summary>
    private class HoverData
    {
        public int PeriodNumber { get; }
        public TextFragment[] RangeFragments { get; }
        public double ProgressIncreases { get; }
        public double RevisionIncreases { get; }
        public double ProgressDecreases { get; }
        public double RevisionDecreases { get; }
        public double NetChange { get; }
        public string TargetActivity { get; }
        public string ErrMsg { get; }

        public HoverData(int periodNumber, TextFragment[] rangeFragments, double progressIncreases, double revisionIncreases, double progressDecreases, double revisionDecreases, double netChange, string targetActivity, string errMsg)
        {
            PeriodNumber = periodNumber;
            RangeFragments = rangeFragments;
            ProgressIncreases = progressIncreases;
            RevisionIncreases = revisionIncreases;
            ProgressDecreases = progressDecreases;
            RevisionDecreases = revisionDecreases;
            NetChange = netChange;
            TargetActivity = targetActivity;
            ErrMsg = errMsg;
        }
    }

    /// <summary>
    /// Scans the intervals in order and highlights the first one whose x range contains the
    /// pointer. The highlight state is rebuilt only when the index changes, so moving within one
    /// interval does no extra work.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        ProjectRemDurChartData chartData = Data;
        if (chartData == null) return;

        Point curPos = e.GetPosition(this);
        for (int i = 0; i < chartData.intervalValues.Length; i++)
        {
            ProjectRemDurIntervalValues values = chartData.intervalValues[i];
            double x1 = transformT(values.tStart);
            double x2 = transformT(values.tFinish);
            // Both bounds are inclusive, and adjacent intervals share an edge. On a shared edge
            // the lower index wins because the loop returns at the first match.
            if (curPos.X >= x1 && curPos.X <= x2)
            {
                if (highlightedInterval != i)
                {
                    highlightedInterval = i;
                    highlightedIntervalStartRemDurText = new FormattedText(getRemDurLabel(values.cumStart), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, remDurTextBrush, pixelsPerDip);
                    highlightedIntervalFinishRemDurText = new FormattedText(getRemDurLabel(values.cumFinish), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, remDurTextBrush, pixelsPerDip);
                    Cursor = Cursors.Hand;

                    // Dividing by 1440 converts minutes to days. TargetActivity is null when the
                    // data marks the project finish.
                    HoverData hoverData = new(i + 1, values.periodFragments, values.curPositiveDelta.primary / 1440.0, values.curPositiveDelta.secondary / 1440.0, values.curNegativeDelta.primary / 1440.0, values.curNegativeDelta.secondary / 1440.0, values.curNetDelta / 1440.0, chartData.isProjectFinish ? null : "target activity", null);
                    HoverPopup.DataContext = hoverData;
                    double x1px = transformT(values.tStart);
                    double x2px = transformT(values.tFinish);
                    double startLabelWidth = highlightedIntervalStartRemDurText.Width;
                    double finishLabelWidth = highlightedIntervalFinishRemDurText.Width;
                    // A zero-height rectangle at half the control height spans the interval plus
                    // both hover labels plus 30 px on each side. The popup callback then sets the
                    // popup beside this span without covering the labels.
                    HoverPopup.PlacementRectangle = new Rect(x1px - startLabelWidth - 30, 0.5 * ActualHeight, x2px - x1px + startLabelWidth + finishLabelWidth + 60, 0);
                    HoverPopup.IsOpen = true;

                    InvalidateVisual();
                }
                return;
            }
        }

        // The pointer is outside every interval, so any existing highlight is cleared and a redraw
        // is requested.
        if (highlightedInterval != null)
        {
            highlightedInterval = null;
            HoverPopup.IsOpen = false;
            HoverPopup.DataContext = null;
            Cursor = Cursors.Arrow;

            InvalidateVisual();
        }
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);

        ProjectRemDurChartData data = Data;
        if (highlightedInterval.HasValue && data != null)
        {
            // Execute is called directly, with no CanExecute check, whenever an interval is
            // highlighted and a command is set.
            PeriodClickCommand?.Execute(data.intervalValues[highlightedInterval.Value].periodId);
        }
    }

    /// <summary>
    /// Leaving the control clears the highlight unconditionally and always redraws.
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);

        highlightedInterval = null;
        HoverPopup.IsOpen = false;
        HoverPopup.DataContext = null;
        Cursor = Cursors.Arrow;

        InvalidateVisual();
    }

    /// <summary>
    /// Draws the axes and ticks first, then the bars, line and x labels for each interval, then the
    /// vertices, then the highlighted interval's value labels. When an interval is highlighted,
    /// everything else is drawn under a pushed opacity that is popped only around that interval's
    /// parts.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        ProjectRemDurChartData chartData = Data;
        // Also guards against rendering before updateChart has built the first and last labels.
        if (chartData == null || chartData.intervalValues.Length == 0 || firstRemDurText == null || lastRemDurText == null) return;

        // The right axis zero line. Bars grow up or down from it.
        double anchorY = transformYRight(0);

        // In HoverStats mode the axes stop on a separate x-axis line a few pixels below the plot,
        // set on a pixel centre.
        double chartFinishYOrAxisAnchorY = XAxisMode == CurCumChartXAxisMode.HoverStats ? Math.Round(chartFinishY + YAxisLabelLeftMargin + 3) + 0.5 : chartFinishY;

        // The tick step is the smallest multiple of 5 days whose spacing is at least one label
        // height plus 6 px. For example, a 300 px plot covering 60 days gives 5 px per day. With a
        // 17 px label, (17 + 6) / 5 / 5 = 0.92, which rounds up to 1, so the step is 5 days, or 25
        // px.
        double yLeftPixelsPerDay = chartHeight / ((yMaxLeft - yMinLeft) / 1440.0);
        int yLeftTickIncrement = (int)(Math.Ceiling((firstRemDurText.Height + YAxisLabelMinSeparation) / yLeftPixelsPerDay / YAxisDayIncrementDivisor) * YAxisDayIncrementDivisor);
        double yLeftPixelStep = yLeftTickIncrement * yLeftPixelsPerDay;

        double yRightPixelsPerDay = chartHeight / ((yMaxRight - yMinRight) / 1440.0);
        int yRightTickIncrement = (int)(Math.Ceiling((firstRemDurText.Height + YAxisLabelMinSeparation) / yRightPixelsPerDay / YAxisDayIncrementDivisor) * YAxisDayIncrementDivisor);
        double yRightPixelStep = yRightTickIncrement * yRightPixelsPerDay;

        // The vertical extents of the first and last value labels, centred on their points. The
        // start extent stops left axis labels from overlapping the first value label.
        double startLabelCy = transformYLeft(chartData.intervalValues[0].cumStart);
        CoordinateInterval startLabelCoords = new(startLabelCy - 0.5 * firstRemDurText.Height, startLabelCy + 0.5 * firstRemDurText.Height);

        ProjectRemDurIntervalValues values2 = chartData.intervalValues[^1];
        double finishLabelCx = transformT(values2.tFinish);
        double finishLabelCy = transformYLeft(values2.cumFinish);
        CoordinateInterval finishLabelCoords = new(finishLabelCy - 0.5 * lastRemDurText.Height, finishLabelCy + 0.5 * lastRemDurText.Height);

        // With a zero step the tick loops would never advance, so only a fallback axis line is
        // drawn.
        if (yLeftPixelStep == 0 || yLeftTickIncrement == 0)
        {
            dc.DrawLine(axisPen, new Point(chartStartX, 15), new Point(chartStartX, ActualHeight - 30));
        }
        else
        {
            // Ticks are anchored at the multiple of 5 days at or below the first cumStart. The
            // first loop walks upward from there, and the second walks downward from one step
            // below. Ticks outside the plot are skipped, but the walk continues until it leaves
            // the plot.
            int intervalIndex0 = (int)(Math.Floor(chartData.intervalValues[0].cumStart / 1440.0 / YAxisDayIncrementDivisor) * YAxisDayIncrementDivisor);
            int intervalIndex = intervalIndex0;
            double pixelY = transformYLeft(intervalIndex * 1440.0);
            while (pixelY >= chartStartY)
            {
                if (pixelY <= chartFinishYOrAxisAnchorY)
                {
                    dc.DrawLine(axisTickPen, new Point(chartStartX - YAxisTickWidth, pixelY), new Point(chartStartX, pixelY));
                    FormattedText formattedText = new(getRemDurLabel(intervalIndex * 1440L), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, yAxisLabelBrush, pixelsPerDip);
                    CoordinateInterval labelCoords = new(pixelY - 0.5 * formattedText.Height, pixelY + 0.5 * formattedText.Height);
                    // The tick is still drawn, but its label is dropped when it would collide with
                    // the first value label drawn at the same left position.
                    if (!labelCoords.IntersectsWithClosed(startLabelCoords))
                    {
                        dc.DrawText(formattedText, new Point(chartStartX - YAxisTickWidth - YAxisLabelRightMargin - formattedText.Width, labelCoords.Start));
                    }
                }

                intervalIndex += yLeftTickIncrement;
                pixelY -= yLeftPixelStep;
            }
            intervalIndex = intervalIndex0 - yLeftTickIncrement;
            pixelY = transformYLeft(intervalIndex * 1440.0);
            while (pixelY <= chartFinishYOrAxisAnchorY)
            {
                if (pixelY >= chartStartY)
                {
                    dc.DrawLine(axisTickPen, new Point(chartStartX - YAxisTickWidth, pixelY), new Point(chartStartX, pixelY));
                    FormattedText formattedText = new(getRemDurLabel(intervalIndex * 1440L), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, yAxisLabelBrush, pixelsPerDip);
                    CoordinateInterval labelCoords = new(pixelY - 0.5 * formattedText.Height, pixelY + 0.5 * formattedText.Height);
                    if (!labelCoords.IntersectsWithClosed(startLabelCoords))
                    {
                        dc.DrawText(formattedText, new Point(chartStartX - YAxisTickWidth - YAxisLabelRightMargin - formattedText.Width, labelCoords.Start));
                    }
                }

                intervalIndex -= yLeftTickIncrement;
                pixelY += yLeftPixelStep;
            }
            dc.DrawLine(axisPen, new Point(chartStartX, chartStartY), new Point(chartStartX, chartFinishYOrAxisAnchorY));
        }

        if (yRightPixelStep == 0 || yRightTickIncrement == 0)
        {
            dc.DrawLine(axisPen, new Point(chartFinishX, 15), new Point(chartFinishX, ActualHeight - 30));
        }
        else
        {
            // Right axis ticks start at zero and walk up, then walk down from one step below zero.
            // Positive labels get an explicit "+", and the "#,##0" format supplies the minus sign
            // for negative ones.
            double pixelY = anchorY;
            int intervalIndex = 0;
            while (pixelY >= chartStartY)
            {
                dc.DrawLine(axisTickPen, new Point(chartFinishX, pixelY), new Point(chartFinishX + YAxisTickWidth, pixelY));
                FormattedText formattedText = new(intervalIndex == 0 ? "±0 d" : $"+{intervalIndex:#,##0} d", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, yAxisLabelBrush, pixelsPerDip);
                dc.DrawText(formattedText, new Point(chartFinishX + YAxisTickWidth + YAxisLabelRightMargin, pixelY - 0.5 * formattedText.Height - 1));
                pixelY -= yRightPixelStep;
                intervalIndex += yRightTickIncrement;
            }
            pixelY = anchorY + yRightPixelStep;
            intervalIndex = -yRightTickIncrement;
            while (pixelY <= chartFinishYOrAxisAnchorY)
            {
                dc.DrawLine(axisTickPen, new Point(chartFinishX, pixelY), new Point(chartFinishX + YAxisTickWidth, pixelY));
                FormattedText formattedText = new($"{intervalIndex:#,##0} d", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, yAxisLabelBrush, pixelsPerDip);
                dc.DrawText(formattedText, new Point(chartFinishX + YAxisTickWidth + YAxisLabelRightMargin, pixelY - 0.5 * formattedText.Height - 1));
                pixelY += yRightPixelStep;
                intervalIndex -= yRightTickIncrement;
            }
            dc.DrawLine(axisPen, new Point(chartFinishX, chartStartY), new Point(chartFinishX, chartFinishYOrAxisAnchorY));
        }
        // Only HoverStats has a separate bottom axis line. The other modes rely on the zero line
        // drawn next.
        if (XAxisMode == CurCumChartXAxisMode.HoverStats)
        {
            dc.DrawLine(axisPen, new Point(chartStartX, chartFinishYOrAxisAnchorY), new Point(chartFinishX, chartFinishYOrAxisAnchorY));
        }
        dc.DrawLine(anchorAxisPen, new Point(chartStartX, anchorY), new Point(chartFinishX, anchorY));

        // This push is balanced by the pop and re-push around the highlighted interval in each
        // loop, and by the final pop after the vertex loop.
        if (highlightedInterval != null)
        {
            dc.PushOpacity(UnfocusedOpacity);
        }

        dc.DrawText(firstRemDurText, new Point(chartStartX - YAxisTickWidth - YAxisLabelRightMargin - firstRemDurText.Width, startLabelCoords.Start));
        // An opaque rounded background behind the last value label keeps the bars and lines drawn
        // beneath it from showing through.
        double finishLabelBackgroundX = finishLabelCx + 0.5 * CumLineThickness + TrailingLabelLeftMargin - TrailingLabelRightMargin;
        dc.DrawRoundedRectangle(rightLabelBackgroundBrush, null, new Rect(finishLabelBackgroundX, finishLabelCoords.Start - 2, lastRemDurText.Width + 7, lastRemDurText.Height + 4), 2, 2);
        dc.DrawText(lastRemDurText, new Point(finishLabelCx + 0.5 * CumLineThickness + TrailingLabelLeftMargin, finishLabelCoords.Start));

        // Track where the last interval number and the last date label ended, so that later labels
        // that would overlap them can be skipped.
        double previousLabelCoordsEnd = chartStartX;
        double previousXLabelEndPosition = double.MinValue;
        for (int i = 0; i < chartData.intervalValues.Length; i++)
        {
            // Popping here draws this interval at full opacity. The matching push follows after
            // its labels.
            if (highlightedInterval == i)
            {
                dc.Pop();
            }

            ProjectRemDurIntervalValues values = chartData.intervalValues[i];
            double x1 = transformT(values.tStart);
            double x2 = transformT(values.tFinish);
            double xh = 0.5 * (x1 + x2);
            double dx = 1.5;
            // Tracks the lowest drawn point (the largest y) of this interval's bars, starting at
            // the zero line, so that its number label can sit beneath them. Positive bars rise
            // above zero and do not change it.
            double maxBarHeight = anchorY;
            // The net change is a translucent rectangle spanning the whole interval width, drawn
            // behind the narrow 3 px primary bars centred at xh.
            if (values.curNetDelta < 0)
            {
                double y = transformYRight(values.curNetDelta);
                dc.DrawRectangle(curNetNegativeDeltaBrush, null, new Rect(x1, anchorY, x2 - x1, y - anchorY));
                maxBarHeight = Math.Max(maxBarHeight, y);
            }
            else if (values.curNetDelta > 0)
            {
                double y = transformYRight(values.curNetDelta);
                dc.DrawRectangle(curNetPositiveDeltaBrush, null, new Rect(x1, y, x2 - x1, anchorY - y));
            }
            if (values.curNegativeDelta.Total > 0)
            {
                double y1 = transformYRight(-values.curNegativeDelta.primary);
                dc.DrawRectangle(curPrimaryNegativeDeltaBrush, null, new Rect(xh - dx, anchorY, 2 * dx, y1 - anchorY));
                // In Default mode a dotted line extends each primary bar to the total, and the
                // bar's lower end moves down to the total.
                if (SeriesMode == CurCumChartSeriesMode.Default)
                {
                    double y2 = transformYRight(-values.curNegativeDelta.Total);
                    dc.DrawLine(curSecondaryNegativeDeltaPen, new Point(xh, y1), new Point(xh, y2));
                    maxBarHeight = Math.Max(maxBarHeight, y2);
                }
                else
                {
                    maxBarHeight = Math.Max(maxBarHeight, y1);
                }
            }
            if (values.curPositiveDelta.Total > 0)
            {
                double y1 = transformYRight(values.curPositiveDelta.primary);
                dc.DrawRectangle(curPrimaryPositiveDeltaBrush, null, new Rect(xh - dx, y1, 2 * dx, anchorY - y1));
                if (SeriesMode == CurCumChartSeriesMode.Default)
                {
                    double y2 = transformYRight(values.curPositiveDelta.Total);
                    dc.DrawLine(curSecondaryPositiveDeltaPen, new Point(xh, y1), new Point(xh, y2));
                }
            }

            double yStart = transformYLeft(values.cumStart);
            // The value before the secondary changes. For example, with cumFinish at 10 days and 2
            // days of secondary positive change, yMid is at 8 days, and the step then rises to 10.
            double yMid = transformYLeft(values.cumFinish - values.curPositiveDelta.secondary + values.curNegativeDelta.secondary);
            double yFinish = transformYLeft(values.cumFinish);
            // HighFrequency draws the secondary change as a vertical step at the end of the period
            // on the line. Default mode instead shows it as a dotted extension of the bars.
            if (SeriesMode == CurCumChartSeriesMode.HighFrequency)
            {
                dc.DrawLine(cumLinePen, new Point(x1, yStart), new Point(x2, yMid));
                if (values.curPositiveDelta.secondary + values.curNegativeDelta.secondary != 0)
                {
                    // The positive colour is used whenever any secondary positive change exists,
                    // even if there is also a secondary negative one.
                    Pen pen4 = values.curPositiveDelta.secondary != 0 ? curSecondaryPositiveDeltaHighFreqPen : curSecondaryNegativeDeltaHighFreqPen;
                    dc.DrawLine(pen4, new Point(x2, yMid), new Point(x2, yFinish));
                }
            }
            else
            {
                dc.DrawLine(cumLinePen, new Point(x1, yStart), new Point(x2, yFinish));
            }

            if (XAxisMode == CurCumChartXAxisMode.Numbers)
            {
                FormattedText formattedText = new($"{i + 1}", CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, yAxisLabelBrush, pixelsPerDip);
                double labelCoordStart1 = 0.5 * (x1 + x2) - 0.5 * formattedText.Width;
                // A number that would start before the previous number ends is skipped, unless it
                // belongs to the highlighted interval. A highlighted number drawn over a neighbour
                // does not move the end marker.
                if (labelCoordStart1 <= previousLabelCoordsEnd && highlightedInterval != i) continue;
                double labelCoordY = SeriesMode == CurCumChartSeriesMode.HighFrequency
                    ? Math.Max(maxBarHeight, Math.Max(yStart, Math.Max(yMid, yFinish))) + 3
                    : Math.Max(maxBarHeight, Math.Max(yStart, yFinish)) + 3;
                dc.DrawText(formattedText, new Point(labelCoordStart1, labelCoordY));
                if (labelCoordStart1 > previousLabelCoordsEnd)
                {
                    previousLabelCoordsEnd = labelCoordStart1 + formattedText.Width + 2;
                }
            }
            else if (XAxisMode == CurCumChartXAxisMode.HoverStats)
            {
                // Only the first interval and the highlighted interval get a start date. Every
                // interval gets an end tick.
                double dateLabelY = chartFinishYOrAxisAnchorY + YAxisTickWidth + 2;
                if (i == 0 || highlightedInterval == i)
                {
                    dc.DrawLine(axisTickPen, new Point(x1, chartFinishYOrAxisAnchorY), new Point(x1, chartFinishYOrAxisAnchorY + YAxisTickWidth));
                    FormattedText formattedText = new(Helpers.minToDateTime(chartData.baseDate, values.tStart).ToString("d-MMM-yy"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, yAxisLabelBrush, pixelsPerDip);
                    // Dates are rotated 30° around a point just right of and below the tick so
                    // that they fit between narrow intervals.
                    dc.PushTransform(new RotateTransform(30, x1 + 4, dateLabelY + 4));
                    dc.DrawText(formattedText, new Point(x1, dateLabelY));
                    dc.Pop();
                    if (i == 0)
                    {
                        previousXLabelEndPosition = x1;
                    }
                }

                dc.DrawLine(axisTickPen, new Point(x2, chartFinishYOrAxisAnchorY), new Point(x2, chartFinishYOrAxisAnchorY + YAxisTickWidth));
                // An end date is shown only when it is more than 28 px from the previous one. The
                // marker still advances when the highlighted interval's narrow end date is
                // suppressed.
                if (x2 - previousXLabelEndPosition > 28)
                {
                    previousXLabelEndPosition = x2;
                    if (highlightedInterval != i || x2 - x1 > 28)
                    {
                        FormattedText formattedText2 = new(Helpers.minToDateTime(chartData.baseDate, values.tFinish).ToString("d-MMM-yy"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, titillium, TextSize, yAxisLabelBrush, pixelsPerDip);
                        dc.PushTransform(new RotateTransform(30, x2 + 4, dateLabelY + 4));
                        dc.DrawText(formattedText2, new Point(x2, dateLabelY));
                        dc.Pop();
                    }
                }
            }

            if (highlightedInterval == i)
            {
                dc.PushOpacity(UnfocusedOpacity);
            }
        }

        // Vertices are drawn last so that they sit above every line. The finish vertex of i is the
        // start of i + 1, so the highlighted interval h gets both of its vertices at full opacity:
        // one drawn at i = h − 1 and one at i = h.
        for (int i = 0; i < chartData.intervalValues.Length; i++)
        {
            if (highlightedInterval == i || highlightedInterval == i + 1)
            {
                dc.Pop();
            }

            ProjectRemDurIntervalValues values = chartData.intervalValues[i];
            if (i == 0)
            {
                // Only the first interval draws its start vertex. The others reuse the previous
                // interval's finish vertex.
                dc.DrawEllipse(cumLineVertexBrush, cumLineVertexPen, new Point(transformT(values.tStart), transformYLeft(values.cumStart)), CumLineVertexRadius, CumLineVertexRadius);
            }
            dc.DrawEllipse(cumLineVertexBrush, cumLineVertexPen, new Point(transformT(values.tFinish), transformYLeft(values.cumFinish)), CumLineVertexRadius, CumLineVertexRadius);
            if (highlightedInterval == i || highlightedInterval == i + 1)
            {
                dc.PushOpacity(UnfocusedOpacity);
            }
        }

        // Pops the dimming push and draws the highlighted interval's start and finish values
        // beside its ends at full opacity.
        if (highlightedInterval != null)
        {
            dc.Pop();

            ProjectRemDurIntervalValues values = chartData.intervalValues[highlightedInterval.Value];
            double x1 = transformT(values.tStart);
            double x2 = transformT(values.tFinish);
            double yStart = transformYLeft(values.cumStart);
            double yFinish = transformYLeft(values.cumFinish);

            if (highlightedIntervalStartRemDurText != null)
            {
                double xL = x1 - 0.5 * CumLineThickness - YAxisLabelLeftMargin - highlightedIntervalStartRemDurText.Width;
                dc.DrawText(highlightedIntervalStartRemDurText, new Point(xL, yStart - 0.5 * highlightedIntervalStartRemDurText.Height));
            }

            if (highlightedIntervalFinishRemDurText != null)
            {
                dc.DrawText(highlightedIntervalFinishRemDurText, new Point(x2 + 0.5 * CumLineThickness + YAxisLabelLeftMargin, yFinish - 0.5 * highlightedIntervalFinishRemDurText.Height));
            }
        }
    }

    /// <summary>
    /// Maps minutes linearly from tMin to chartStartX. t = tMin lands on the left axis, and tMin
    /// plus the scaled span lands on chartFinishX.
    /// </summary>
    private double transformT(double t)
    {
        return (t - tMin) * tRangeInv * chartWidth + chartStartX;
    }

    /// <summary>
    /// Screen y grows downward, so the fraction is inverted. With yMinLeft 0 and a span of 100, a
    /// value of 25 maps to 75% of chartHeight below chartStartY.
    /// </summary>
    private double transformYLeft(double y)
    {
        return (1 - (y - yMinLeft) * yRangeInvLeft) * chartHeight + chartStartY;
    }

    /// <summary>
    /// Same mapping as transformYLeft, using the right axis range.
    /// </summary>
    private double transformYRight(double y)
    {
        return (1 - (y - yMinRight) * yRangeInvRight) * chartHeight + chartStartY;
    }

    /// <summary>
    /// Returns two vertically centred candidates, right of the target first and then left of it.
    /// WPF uses the first one that fits on screen.
    /// </summary>
    public CustomPopupPlacement[] placeRightOrLeftVerticallyCentered(Size popupSize, Size targetSize, Point offset)
    {
        Point placement1Coords = new(targetSize.Width, 0.5 * targetSize.Height - 0.5 * popupSize.Height);
        Point placement2Coords = new(-popupSize.Width, 0.5 * targetSize.Height - 0.5 * popupSize.Height);
        return new CustomPopupPlacement[]
        {
            new CustomPopupPlacement(placement1Coords, PopupPrimaryAxis.Vertical),
            new CustomPopupPlacement(placement2Coords, PopupPrimaryAxis.Vertical),
        };
    }

    #endregion
}
