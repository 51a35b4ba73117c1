/*
 * Draws a custom WPF chart in OnRender from the bound ProjectFinishChartData. Each interval gets a
 * line segment with vertices at its ends, bars for its positive, negative and net deltas, a y axis
 * ticked in days, and x labels showing interval numbers or dates. updateChart turns the data,
 * control size, margins and modes into the scale fields and date labels that OnRender needs, and
 * it runs on size, data, margin and mode changes. Mouse movement picks the interval under the
 * pointer, dims everything else, draws that interval's dates and opens HoverPopup with a
 * HoverData; a left click passes its periodId to PeriodClickCommand. transformT and transformY map
 * minute-based values to pixels through the scale fields.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Zenbera.Shared;

namespace Zenbera.Views;

/// <summary>
///     Interaction logic for CurCumChart.xaml
/// </summary>
public partial class CurCumChart {
    /// <summary>
    /// Moves a coordinate onto a half pixel so a one-pixel line drawn there covers a single pixel
    /// row or column. Math.Round rounds midpoints to even: 40 becomes Round(40.5) - 0.5 = 39.5,
    /// 40.3 becomes Round(40.8) - 0.5 = 40.5, and 41 becomes 41.5.
    /// </summary>
    private double snap(double d) {
        return Math.Round(d + 0.5) - 0.5;
    }
    #region Constants

    private const double CumLineVertexRadius = 3;
    private const double CumLineVertexOutlineThickness = 1;
    private const double CumLineThickness = 3;
    /// <summary>
    /// Used as the pen thickness of the dotted delta segments and, halved into curHalfWidth in
    /// OnRender, to size the solid delta bars at 2 * 1.5 = 3 pixels wide.
    /// </summary>
    private const double CurBarHalfWidth = 3;

    private const double MonthDayTextSize = 13;
    private const double YearTextSize = 12;

    /// <summary>
    /// Horizontal gap between a month-day label and the year label beside it.
    /// </summary>
    private const double MonthYearTextSeparation = 4;

    /// <summary>
    /// Length of the tick marks; it is also the gap left below the bars before an interval number.
    /// </summary>
    private const double YAxisTickWidth = 3;

    private const double YAxisLabelLeftMargin = 5;
    private const double YAxisLabelRightMargin = 3;
    /// <summary>
    /// Least vertical space kept between stacked y-axis labels; OnRender adds it to the label
    /// height when it picks the tick step.
    /// </summary>
    private const double YAxisLabelMinSeparation = 6;
    /// <summary>
    /// Tick steps are rounded up to a multiple of this many days.
    /// </summary>
    private const double YAxisDayIncrementDivisor = 5;

    private const double TrailingLabelLeftMargin = 5;
    private const double TrailingLabelRightMargin = 3;

    /// <summary>
    /// Opacity pushed for everything except the highlighted interval while an interval is
    /// highlighted.
    /// </summary>
    private const double UnfocusedOpacity = 0.25;

    #endregion

    #region Dependency Props Defs

    /// <summary>
    /// Setting Data runs onDataChanged, which resets the hover state and rebuilds the scales.
    /// </summary>
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(ProjectFinishChartData), typeof(CurCumChart),
            new FrameworkPropertyMetadata(null, onDataChanged));

    /// <summary>
    /// Shortest span, in days, that the x axis covers. updateChart converts it to minutes and uses
    /// the larger of this value and the data's own span, so short data leaves empty space on the
    /// right.
    /// </summary>
    public static readonly DependencyProperty MinLengthInDaysProperty =
        DependencyProperty.Register("MinLengthInDays", typeof(double), typeof(CurCumChart),
            new FrameworkPropertyMetadata(365.0, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Distance from the left edge to the y axis; it leaves room for the tick labels and for the
    /// first start date, which is drawn left of the axis.
    /// </summary>
    public static readonly DependencyProperty ChartLeftMarginProperty =
        DependencyProperty.Register("ChartLeftMargin", typeof(double), typeof(CurCumChart),
            new FrameworkPropertyMetadata(40.0, onChartLeftMarginChanged));

    public static readonly DependencyProperty ChartRightMarginProperty =
        DependencyProperty.Register("ChartRightMargin", typeof(double), typeof(CurCumChart),
            new FrameworkPropertyMetadata(40.0, onChartRightMarginChanged));

    /// <summary>
    /// Chooses what appears under the chart: interval numbers in Numbers mode, rotated dates with a
    /// bottom axis in HoverStats mode, and no x labels in Dates mode. It also sets how much height
    /// updateChart reserves at the bottom.
    /// </summary>
    public static readonly DependencyProperty XAxisModeProperty =
        DependencyProperty.Register("XAxisMode", typeof(CurCumChartXAxisMode), typeof(CurCumChart),
            new FrameworkPropertyMetadata(CurCumChartXAxisMode.Numbers, onXAxisModeChanged));

    /// <summary>
    /// HighFrequency splits each interval's line at its secondary deltas and draws only the primary
    /// bars; Default draws the whole segment and adds dotted secondary extensions to the bars. The
    /// mode also changes which values set the y range.
    /// </summary>
    public static readonly DependencyProperty SeriesModeProperty =
        DependencyProperty.Register("SeriesMode", typeof(CurCumChartSeriesMode), typeof(CurCumChart),
            new FrameworkPropertyMetadata(CurCumChartSeriesMode.HighFrequency, onSeriesModeChanged));

    /// <summary>
    /// Executed with the periodId of the highlighted interval when the chart is clicked.
    /// </summary>
    public static readonly DependencyProperty PeriodClickCommandProperty =
        DependencyProperty.Register("PeriodClickCommand", typeof(ICommand), typeof(CurCumChart),
            new FrameworkPropertyMetadata(null));

    #endregion

    #region Dependency Prop Access

    public ProjectFinishChartData Data {
        get => (ProjectFinishChartData)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// The static property callbacks forward to the instance methods of the same name.
    /// </summary>
    private static void onDataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
        ((CurCumChart)sender).onDataChanged();
    }

    public double MinLengthInDays {
        get => (double)GetValue(MinLengthInDaysProperty);
        set => SetValue(MinLengthInDaysProperty, value);
    }

    public double ChartLeftMargin {
        get => (double)GetValue(ChartLeftMarginProperty);
        set => SetValue(ChartLeftMarginProperty, value);
    }

    private static void onChartLeftMarginChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
        ((CurCumChart)sender).onChartLeftMarginChanged();
    }

    public double ChartRightMargin {
        get => (double)GetValue(ChartRightMarginProperty);
        set => SetValue(ChartRightMarginProperty, value);
    }

    private static void onChartRightMarginChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
        ((CurCumChart)sender).onChartRightMarginChanged();
    }

    public CurCumChartXAxisMode XAxisMode {
        get => (CurCumChartXAxisMode)GetValue(XAxisModeProperty);
        set => SetValue(XAxisModeProperty, value);
    }

    private static void onXAxisModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
        ((CurCumChart)sender).onXAxisModeChanged();
    }

    public CurCumChartSeriesMode SeriesMode {
        get => (CurCumChartSeriesMode)GetValue(SeriesModeProperty);
        set => SetValue(SeriesModeProperty, value);
    }

    private static void onSeriesModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
        ((CurCumChart)sender).onSeriesModeChanged();
    }

    public ICommand PeriodClickCommand {
        get => (ICommand)GetValue(PeriodClickCommandProperty);
        set => SetValue(PeriodClickCommandProperty, value);
    }

    #endregion

    /// <summary>
    /// The pens and brushes below are created once in the constructor and reused by every render.
    /// </summary>
    private readonly Pen anchorAxisPen;

    private readonly Pen axisPen;
    private readonly Pen axisTickPen;
    private readonly Pen cumLinePen;
    private readonly Pen cumLineErrorPen;
    private readonly Pen cumLineVertexPen;
    private readonly Brush cumLineVertexBrush;
    private readonly Brush cumLineErrorVertexBrush;
    private readonly Brush xerVertexBrush;

    private readonly Brush yAxisLabelBrush;
    private readonly Brush monthDayTextBrush;
    private readonly Brush yearTextBrush;

    private readonly Brush curPrimaryNegativeDeltaBrush;
    private readonly Brush curPrimaryPositiveDeltaBrush;
    private readonly Pen curSecondaryNegativeDeltaPen;
    private readonly Pen curSecondaryPositiveDeltaPen;
    private readonly Pen curSecondaryNegativeDeltaHighFreqPen;
    private readonly Pen curSecondaryPositiveDeltaHighFreqPen;
    private readonly Brush curNetPositiveDeltaBrush;
    private readonly Brush curNetNegativeDeltaBrush;

    private readonly Typeface titilliumLight;
    private readonly Typeface titillium;
    private readonly Typeface titilliumMed;

    /// <summary>
    /// Read once in the constructor and passed to every FormattedText, so text is measured for the
    /// DPI that applied at construction.
    /// </summary>
    private readonly double pixelsPerDip;

    public CurCumChart() {
        // A transparent background, unlike a null one, makes the whole control hit-testable, so
        // OnMouseMove also fires over the empty parts of the chart.
        Background = Brushes.Transparent;

        InitializeComponent();

        anchorAxisPen = PenCache.GetPen(Color.FromArgb(0xFF, 0xDD, 0xDD, 0xDD));
        // The y axis and the zero line share one pen.
        axisPen = anchorAxisPen;
        axisTickPen = PenCache.GetPen(Color.FromArgb(0xFF, 0xBA, 0xBA, 0xBA));
        // Created with new Pen so that EndLineCap can be set to round; the other pens come from
        // PenCache.
        cumLinePen = new Pen(BrushCache.GetSolidColorBrush(Color.FromArgb(0x88, 0x22, 0x22, 0x22)),
            CumLineThickness) { EndLineCap = PenLineCap.Round };
        cumLineErrorPen = PenCache.GetPen(Color.FromArgb(0x88, 0xFF, 0x00, 0x00), CumLineThickness);
        cumLineVertexPen = PenCache.GetPen(Colors.White, CumLineVertexOutlineThickness);
        cumLineVertexBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(0xFF, 0x44, 0x44, 0x44));
        cumLineErrorVertexBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0xFF, 0x00, 0x00));
        xerVertexBrush = BrushCache.GetSolidColorBrush(Colors.LimeGreen);

        yAxisLabelBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0xA0, 0xA0, 0xA0));
        monthDayTextBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
        yearTextBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(0x60, 0x60, 0x60));

        curPrimaryNegativeDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(0xFF, 0x5C, 0xCA, 0xFF));
        curPrimaryPositiveDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0x50, 0x50));
        curSecondaryNegativeDeltaPen =
            PenCache.GetPen(Color.FromArgb(0xFF, 0x5C, 0xCA, 0xFF), CurBarHalfWidth, DashStyles.Dot);
        curSecondaryPositiveDeltaPen =
            PenCache.GetPen(Color.FromArgb(0xFF, 0xFF, 0x50, 0x50), CurBarHalfWidth, DashStyles.Dot);
        curSecondaryNegativeDeltaHighFreqPen =
            PenCache.GetPen(Color.FromArgb(0xFF, 0x5C, 0xCA, 0xFF), CurBarHalfWidth, DashStyles.Dot);
        curSecondaryPositiveDeltaHighFreqPen =
            PenCache.GetPen(Color.FromArgb(0xFF, 0xFF, 0x50, 0x50), CurBarHalfWidth, DashStyles.Dot);
        curNetNegativeDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(0x33, 0x5C, 0xCA, 0xFF));
        curNetPositiveDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(0x33, 0xFF, 0x50, 0x50));

        titilliumLight = TypefaceCache.GetTypeface("Titillium", FontStyles.Normal, FontWeights.Light);
        titillium = TypefaceCache.GetTypeface("Titillium", FontStyles.Normal, FontWeights.Normal);
        titilliumMed = TypefaceCache.GetTypeface("Titillium", FontStyles.Normal, FontWeights.Medium);

        pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

        // HoverPopup places itself through this callback, relative to the PlacementRectangle that
        // OnMouseMove sets.
        HoverPopup.CustomPopupPlacementCallback = placeRightOrLeftVerticallyCentered;
    }

    #region chart parameters

    /// <summary>
    /// Written by updateChart and read by transformT, transformY and OnRender. tMin is the first
    /// interval's start, and tRangeInv is one over the number of minutes the x axis covers.
    /// </summary>
    private int tMin;
    private double tRangeInv;
    private double chartStartX;
    private double chartFinishX;
    private double chartWidth;

    /// <summary>
    /// yMin and yMax bound every value drawn in the current SeriesMode. chartStartY is the pixel
    /// row of yMax, and chartFinishY is the pixel row of yMin.
    /// </summary>
    private int yMin;
    private int yMax;
    private double yRangeInv;
    private double chartStartY;
    private double chartFinishY;
    private double chartHeight;

    #endregion

    #region derived chart data

    /// <summary>
    /// Index into Data.intervalValues of the interval under the pointer, or null. onDataChanged
    /// clears it so it never indexes into a different array.
    /// </summary>
    private int? highlightedInterval;

    /// <summary>
    /// Date labels for the first interval's start and the last interval's finish, rebuilt by
    /// updateChart; OnRender draws nothing until all four exist.
    /// </summary>
    private FormattedText? firstCumStartMonthDay;
    private FormattedText? firstCumStartYear;
    private FormattedText? lastCumFinishMonthDay;
    private FormattedText? lastCumFinishYear;

    /// <summary>
    /// Date labels of the highlighted interval, rebuilt in OnMouseMove only when the highlighted
    /// index changes.
    /// </summary>
    private FormattedText? highlightedIntervalStartMonthDay;
    private FormattedText? highlightedIntervalStartYear;
    private FormattedText? highlightedIntervalFinishMonthDay;
    private FormattedText? highlightedIntervalFinishYear;

    #endregion

    #region input event handling

    /// <summary>
    /// Every resize rebuilds the scales, because the x and y pixel ranges depend on ActualWidth and
    /// ActualHeight.
    /// </summary>
    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
        base.OnRenderSizeChanged(sizeInfo);

        updateChart(true);
    }

    /// <summary>
    /// Rebuilds the date labels and scale fields from Data, the size, the margins and the modes.
    /// With null or empty data the fields keep their earlier values; OnRender returns early for
    /// such data, so those values go unused.
    /// </summary>
    private void updateChart(bool invalidateVisual) {
        // Before the first layout both sizes are 0 and nothing can be scaled.
        if (ActualWidth == 0 && ActualHeight == 0) {
            return;
        }

        var dat = Data;
        if (dat != null && dat.intervalValues.Length > 0) {
            tMin = dat.intervalValues[0].tStart;
            // Example: with MinLengthInDays at 365 the floor is 365 * 24 * 60 = 525600 minutes.
            // Data spanning 100000 minutes then fills about 19% of the chart width, while data
            // spanning 600000 minutes fills all of it.
            tRangeInv = 1.0 / Math.Max((int)(MinLengthInDays * 24 * 60),
                dat.intervalValues[^1].tFinish - tMin);

            // The start date drawn at the zero line comes from the first interval's cumStart,
            // shifted by cumValueOffset.
            var cumStart = Helpers.minToDateTime(dat.baseDate,
                (dat.intervalValues[0].cumStart + dat.cumValueOffset));
            firstCumStartMonthDay = new FormattedText(cumStart.ToString("d MMM"),
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, titillium, MonthDayTextSize, monthDayTextBrush,
                pixelsPerDip);
            firstCumStartYear = new FormattedText(cumStart.ToString(@"\'yy"),
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, titillium, YearTextSize, yearTextBrush,
                pixelsPerDip);

            var cumFinish = Helpers.minToDateTime(dat.baseDate,
                (dat.intervalValues[^1].cumFinish + dat.cumValueOffset));
            lastCumFinishMonthDay = new FormattedText(cumFinish.ToString("d MMM"),
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, titillium, MonthDayTextSize, monthDayTextBrush,
                pixelsPerDip);
            lastCumFinishYear = new FormattedText(cumFinish.ToString(@"\'yy"),
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, titillium, YearTextSize, yearTextBrush,
                pixelsPerDip);

            // Both x edges are snapped to half pixels. Math.Max keeps chartWidth at zero or above
            // when the control is narrower than the two margins.
            chartStartX = snap(ChartLeftMargin);
            chartFinishX = snap(Math.Max(chartStartX, ActualWidth - ChartRightMargin));
            chartWidth = chartFinishX - chartStartX;

            // The y range must hold every point OnRender draws in this mode. HighFrequency covers
            // the primary bars, the net delta, and cumFinish moved by a secondary delta; Default
            // covers the full delta totals. A null xer value counts as 0 and so pulls the range
            // toward zero.
            if (SeriesMode == CurCumChartSeriesMode.HighFrequency) {
                yMin = dat.intervalValues.Select(values => Math.Min(
                        Math.Min(Math.Min(Math.Min(Math.Min(Math.Min(values.cumStart, values.cumFinish),
                                values.xerCumStart ?? 0), values.xerCumFinish ?? 0),
                            -values.curNegativeDelta.primary), values.curNetDelta),
                        values.cumFinish - values.curPositiveDelta.secondary))
                    .Min();
                yMax = dat.intervalValues.Select(values => Math.Max(
                        Math.Max(Math.Max(Math.Max(Math.Max(Math.Max(values.cumStart, values.cumFinish),
                                values.xerCumStart ?? 0), values.xerCumFinish ?? 0),
                            values.curPositiveDelta.primary), values.curNetDelta),
                        values.cumFinish + values.curNegativeDelta.secondary))
                    .Max();
            } else {
                // In Default mode the negative total is drawn downward, so its negation sets the
                // minimum.
                yMin = dat.intervalValues.Select(values => Math.Min(
                        Math.Min(Math.Min(Math.Min(values.cumStart, values.cumFinish),
                                values.xerCumStart ?? 0), values.xerCumFinish ?? 0),
                        -values.curNegativeDelta.Total))
                    .Min();
                yMax = dat.intervalValues.Select(values => Math.Max(
                        Math.Max(Math.Max(Math.Max(values.cumStart, values.cumFinish),
                                values.xerCumStart ?? 0), values.xerCumFinish ?? 0),
                        values.curPositiveDelta.Total))
                    .Max();
            }

            // if the whole chart range is a single value, center the range vertically
            if (yMax - yMin == 0) {
                // With yRangeInv at 1 and every value equal to yMin, transformY maps that value to
                // chartFinishY. That row is the bottom of a band one label high, centered in the
                // control.
                yRangeInv = 1;
                chartStartY = .5 * ActualHeight - .5 * lastCumFinishMonthDay.Height;
                chartFinishY =
                    .5 * ActualHeight + .5 * lastCumFinishMonthDay.Height;
            } else {
                // Example: yMin -1440 and yMax 2880 give yRangeInv 1/4320. With chartStartY 8 and
                // chartHeight 200, value 0 maps to (1 - 1440/4320) * 200 + 8 ≈ 141.3.
                yRangeInv = 1 / (double)(yMax - yMin);
                // Half a label height at the top keeps the last finish label, which is centered on
                // its vertex, inside the control when that vertex is at yMax.
                chartStartY = 0.5 * lastCumFinishMonthDay.Height;
                // Reserves space under the chart for x labels: 30 pixels, less half a label in
                // Dates mode, plus 20 for interval numbers or 54 for rotated HoverStats dates. In
                // the three named modes Math.Max keeps chartFinishY no smaller than chartStartY;
                // any other value gives 0.
                chartFinishY = XAxisMode switch {
                    CurCumChartXAxisMode.Dates => Math.Max(chartStartY,
                        Math.Max(0, ActualHeight - 30) -
                        .5 * lastCumFinishMonthDay.Height),
                    CurCumChartXAxisMode.Numbers => Math.Max(chartStartY,
                        Math.Max(0, ActualHeight - 30 - 20)),
                    CurCumChartXAxisMode.HoverStats => Math.Max(chartStartY,
                        Math.Max(0, ActualHeight - 30 - 54)),
                    _ => 0
                };
            }
            chartHeight = chartFinishY - chartStartY;
        }

        if (invalidateVisual) {
            InvalidateVisual();
        }
    }

    /// <summary>
    /// The series label reads "project finish date" when there is no data or the data is for the
    /// project finish; otherwise it begins with targetActivityId.
    /// </summary>
    private void onDataChanged() {
        mainSeriesLabelTextBlock.Text = Data == null || Data.isProjectFinish
            ? "project finish date"
            : Data.targetActivityId + " finish date";

        // Clearing the highlight, popup and cursor before the rebuild keeps an old index from
        // being used against the new intervalValues.
        highlightedInterval = null;

        HoverPopup.IsOpen = false;
        HoverPopup.DataContext = null;

        Cursor = Cursors.Arrow;

        updateChart(true);
    }

    private void onChartLeftMarginChanged() {
        updateChart(true);
    }

    private void onChartRightMarginChanged() {
        updateChart(true);
    }

    private void onXAxisModeChanged() {
        updateChart(true);
    }

    private void onSeriesModeChanged() {
        updateChart(true);
    }

    /// <summary>
    /// Hit-tests intervals by x alone. The first interval whose start-to-finish pixel span holds
    /// the pointer wins, so at a shared boundary the lower index is chosen.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e) {
        base.OnMouseMove(e);

        var dat = Data;
        if (dat == null) {
            return;
        }

        var position = e.GetPosition(this);

        for (var i = 0; i < dat.intervalValues.Length; i++) {
            var interval = dat.intervalValues[i];

            var tStartX = transformT(interval.tStart);
            var tFinishX = transformT(interval.tFinish);

            if (position.X >= tStartX && position.X <= tFinishX) {
                // Labels, popup data and placement are rebuilt only when the pointer enters a
                // different interval; moving inside the same interval changes nothing.
                if (highlightedInterval != i) {
                    highlightedInterval = i;

                    var cumStart = Helpers.minToDateTime(dat.baseDate,
                        (interval.cumStart + dat.cumValueOffset));
                    highlightedIntervalStartMonthDay = new FormattedText(cumStart.ToString("d MMM"),
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, titillium, MonthDayTextSize, monthDayTextBrush,
                        pixelsPerDip);
                    highlightedIntervalStartYear = new FormattedText(cumStart.ToString(@"\'yy"),
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, titillium, YearTextSize, yearTextBrush,
                        pixelsPerDip);

                    var cumFinish = Helpers.minToDateTime(dat.baseDate,
                        (interval.cumFinish + dat.cumValueOffset));
                    highlightedIntervalFinishMonthDay = new FormattedText(cumFinish.ToString("d MMM"),
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, titillium, MonthDayTextSize, monthDayTextBrush,
                        pixelsPerDip);
                    highlightedIntervalFinishYear = new FormattedText(cumFinish.ToString(@"\'yy"),
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, titillium, YearTextSize, yearTextBrush,
                        pixelsPerDip);

                    Cursor = Cursors.Hand;

                    // HoverData gets a 1-based period number and each delta divided by 1440, which
                    // turns minutes into days; for example, a curNetDelta of 4320 shows as 3.
                    var hoverData = new HoverData(i + 1, interval.periodFragments,
                        interval.curPositiveDelta.primary / 1440d, interval.curPositiveDelta.secondary / 1440d,
                        interval.curNegativeDelta.primary / 1440d, interval.curNegativeDelta.secondary / 1440d,
                        interval.curNetDelta / 1440d,
                        dat.isProjectFinish
                            ? "project finish date"
                            : "target activity finish date", interval.errorMsgOrNull);
                    HoverPopup.DataContext = hoverData;

                    var startLabelWidth = highlightedIntervalStartMonthDay.Width + MonthYearTextSeparation +
                                          highlightedIntervalStartYear.Width;
                    var finishLabelWidth = highlightedIntervalFinishMonthDay.Width + MonthYearTextSeparation +
                                           highlightedIntervalFinishYear.Width;

                    // The zero-height rectangle runs from 30 pixels left of the start date label
                    // to 30 pixels right of the finish date label, at the zero line.
                    // placeRightOrLeftVerticallyCentered therefore puts the popup horizontally
                    // clear of both labels, centered on the zero line.
                    HoverPopup.PlacementRectangle = new Rect(tStartX - startLabelWidth - 30,
                        transformY(0),
                        tFinishX - tStartX + startLabelWidth + finishLabelWidth + 60,
                        0);

                    HoverPopup.IsOpen = true;
                    InvalidateVisual();
                }

                // Returning right after a match means the clearing code below runs only when no
                // interval holds the pointer.
                return;
            }
        }

        // The pointer is outside every interval, for example in a margin, so the highlight is
        // dropped once and the chart is redrawn.
        if (highlightedInterval.HasValue) {
            highlightedInterval = null;

            HoverPopup.IsOpen = false;
            HoverPopup.DataContext = null;

            Cursor = Cursors.Arrow;

            InvalidateVisual();
        }
    }

    /// <summary>
    /// A click counts only while an interval is highlighted, and the command receives that
    /// interval's periodId.
    /// </summary>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
        base.OnMouseLeftButtonDown(e);

        var dat = Data;
        if (highlightedInterval.HasValue && dat != null) {
            PeriodClickCommand?.Execute(dat.intervalValues[highlightedInterval.Value].periodId);
        }
    }

    /// <summary>
    /// Leaving the control clears the highlight in the same way as moving off all intervals.
    /// </summary>
    protected override void OnMouseLeave(MouseEventArgs e) {
        base.OnMouseLeave(e);

        highlightedInterval = null;

        HoverPopup.IsOpen = false;
        HoverPopup.DataContext = null;

        Cursor = Cursors.Arrow;

        InvalidateVisual();
    }

    /// <summary>
    /// Draws in layers: y ticks, axes and zero line, the first and last date labels, then per
    /// interval the bars, segment and x labels, then all vertices, and finally the highlighted
    /// dates on top. While an interval is highlighted, one PushOpacity dims everything after the
    /// axes. Each loop pops it around the highlighted interval's drawing and pushes it again, so
    /// one push stays open until the last block pops it.
    /// </summary>
    protected override void OnRender(DrawingContext dc) {
        base.OnRender(dc);

        var dat = Data;
        if (dat == null || dat.intervalValues.Length == 0 || firstCumStartMonthDay == null ||
            firstCumStartYear == null || lastCumFinishMonthDay == null || lastCumFinishYear == null) {
            return;
        }

        // Pixel row of value 0; the zero line, the tick loops and the bars all start from it.
        var tZero = transformY(0);

        // Example: chartHeight 200 over a 4320-minute range, which is 3 days, gives about 66.7
        // pixels per day. When yMax equals yMin this divides by zero and yields infinity.
        var pixelsPerDay = chartHeight / ((yMax - yMin) / 1440d);
        // Smallest day step whose spacing fits a label plus YAxisLabelMinSeparation, rounded up to
        // a multiple of 5 days. Example: a label 17 pixels high needs 23 pixels; at 2 pixels per
        // day that is 11.5 days, and 11.5 / 5 = 2.3 rounds up to 3, so ticks fall every 15 days
        // and 30 pixels. At infinite pixels per day the step is 0.
        var numPresumableDaysPerTick = (int)(Math.Ceiling(
                                                 (firstCumStartMonthDay.Height + YAxisLabelMinSeparation) /
                                                 pixelsPerDay / YAxisDayIncrementDivisor) *
                                             YAxisDayIncrementDivisor);
        var pixelsPerTick = numPresumableDaysPerTick * pixelsPerDay;

        // In HoverStats mode the bottom axis sits about 8 pixels below the chart, rounded and
        // moved onto a half pixel so its one-pixel line stays sharp.
        var chartFinishYActual = XAxisMode == CurCumChartXAxisMode.HoverStats
            ? Math.Round(chartFinishY + 8) + .5
            : chartFinishY;

        // A zero step, as when the y range is a single value, gives a bare axis line with no
        // ticks.
        if (pixelsPerTick == 0 || numPresumableDaysPerTick == 0) {
            dc.DrawLine(axisPen, new Point(chartStartX, 15),
                new Point(chartStartX,
                    ActualHeight - 30));
        } else {
            // Ticks climb from the zero line, labeled "+15 d", "+30 d" and so on, while they stay
            // inside the chart top. The zero row gets no tick label because the first start date
            // is drawn there.
            var cLast = tZero - pixelsPerTick;
            var tLast = numPresumableDaysPerTick;
            while (cLast >= chartStartY) {
                dc.DrawLine(axisTickPen, new Point(chartStartX - YAxisTickWidth, cLast),
                    new Point(chartStartX, cLast));

                var cLabelLast = new FormattedText($"+{tLast:#,##0} d",
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, titillium, MonthDayTextSize, yAxisLabelBrush,
                    pixelsPerDip);
                dc.DrawText(cLabelLast,
                    new Point(
                        chartStartX- YAxisTickWidth - YAxisLabelRightMargin - cLabelLast.Width,
                        cLast - .5 * cLabelLast.Height));

                cLast -= pixelsPerTick;
                tLast += numPresumableDaysPerTick;
            }

            // Ticks below zero carry negative day counts, so the format prints their minus sign,
            // as in "-15 d"; in HoverStats mode they can reach down to the bottom axis.
            cLast = tZero + pixelsPerTick;
            tLast = -numPresumableDaysPerTick;
            while (cLast <= chartFinishYActual) {
                dc.DrawLine(axisTickPen, new Point(chartStartX - YAxisTickWidth, cLast),
                    new Point(chartStartX, cLast));

                var cLabelLast = new FormattedText($"{tLast:#,##0} d",
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, titillium, MonthDayTextSize, yAxisLabelBrush,
                    pixelsPerDip);
                dc.DrawText(cLabelLast,
                    new Point(chartStartX - YAxisTickWidth - YAxisLabelRightMargin -
                              cLabelLast.Width,
                        cLast - .5 * cLabelLast.Height));

                cLast += pixelsPerTick;
                tLast -= numPresumableDaysPerTick;
            }

            // The y axis runs from the chart top to chartFinishYActual, so in HoverStats mode it
            // meets the bottom axis drawn next.
            dc.DrawLine(axisPen, new Point(chartStartX, chartStartY),
                new Point(chartStartX, chartFinishYActual));
        }
        
        if (XAxisMode == CurCumChartXAxisMode.HoverStats) {
            dc.DrawLine(axisPen, new Point(chartStartX, chartFinishYActual), new Point(chartFinishX, chartFinishYActual));
        }

        // The zero line spans the full chart width.
        dc.DrawLine(anchorAxisPen, new Point(chartStartX, tZero), new Point(chartFinishX, tZero));

        // From here on everything is dimmed while an interval is highlighted; the loops below lift
        // the dimming only around that interval.
        if (highlightedInterval != null) {
            dc.PushOpacity(UnfocusedOpacity);
        }

        // The first start date sits left of the axis on the zero line. Its year is right-aligned
        // with the tick labels, and the bottom of the year is aligned with the bottom of the
        // month-day text.
        dc.DrawText(firstCumStartYear,
            new Point(
                chartStartX- YAxisTickWidth - YAxisLabelRightMargin - firstCumStartYear.Width,
                tZero + .5 * firstCumStartMonthDay.Height - firstCumStartYear.Height));
        dc.DrawText(firstCumStartMonthDay,
            new Point(
                chartStartX- YAxisTickWidth - YAxisLabelRightMargin - firstCumStartYear.Width -
                MonthYearTextSeparation - firstCumStartMonthDay.Width,
                tZero - .5 * firstCumStartMonthDay.Height));

        // The last finish date sits to the right of the last vertex, 1.5 pixels plus
        // TrailingLabelLeftMargin past it, and is centered on that vertex's height.
        var xFinish = transformT(dat.intervalValues[^1].tFinish);
        var yFinish = transformY(dat.intervalValues[^1].cumFinish);

        dc.DrawText(lastCumFinishMonthDay,
            new Point(
                xFinish + 1.5 + TrailingLabelLeftMargin,
                yFinish - .5 * lastCumFinishMonthDay.Height));
        dc.DrawText(lastCumFinishYear,
            new Point(xFinish + 1.5 + TrailingLabelLeftMargin + lastCumFinishMonthDay.Width + MonthYearTextSeparation,
                yFinish + .5 * lastCumFinishMonthDay.Height - lastCumFinishYear.Height));

        // lastNumberLabelEnd is the right edge of the last interval number drawn. lastHoverEnd is
        // the x of the last HoverStats date position kept; it starts at MinValue so that the first
        // finish check passes.
        var lastNumberLabelEnd = chartStartX;
        var lastHoverEnd = double.MinValue;

        for (var i = 0; i < dat.intervalValues.Length; i++) {
            // Popping the dimming lets the highlighted interval's bars, segment and labels draw at
            // full opacity; it is pushed again at the end of this iteration.
            if (highlightedInterval == i) {
                dc.Pop();
            }

            var interval = dat.intervalValues[i];

            var intervalStartX = transformT(interval.tStart);
            var intervalFinishX = transformT(interval.tFinish);

            var x = .5 * (intervalStartX + intervalFinishX);

            // Half of CurBarHalfWidth, so the bars below are 3 pixels wide and centered on the
            // interval's middle x.
            const double curHalfWidth = .5 * CurBarHalfWidth;

            // Tracks the lowest pixel row reached below zero by this interval's drawing, so the
            // interval number can be placed beneath it.
            var lowestBarY = tZero;

            // The net delta fills the whole interval width as a translucent rectangle between zero
            // and its value. It sits below the line for negative values and above it for positive
            // ones.
            if (interval.curNetDelta < 0) {
                var c = transformY(interval.curNetDelta);
                dc.DrawRectangle(curNetNegativeDeltaBrush, null,
                    new Rect(intervalStartX, tZero, intervalFinishX - intervalStartX, c - tZero));
                lowestBarY = Math.Max(lowestBarY, c);
            } else if (interval.curNetDelta > 0) {
                var c = transformY(interval.curNetDelta);
                dc.DrawRectangle(curNetPositiveDeltaBrush, null,
                    new Rect(intervalStartX, c, intervalFinishX - intervalStartX, tZero - c));
            }

            // Negative deltas are drawn downward from zero to -primary. Default mode continues a
            // dotted segment down to -Total, while HighFrequency stops at the primary bar, which
            // matches the y range used for that mode.
            if (interval.curNegativeDelta.Total > 0) {
                var cNeg1 = transformY(-interval.curNegativeDelta.primary);
                dc.DrawRectangle(curPrimaryNegativeDeltaBrush, null,
                    new Rect(x - curHalfWidth, tZero, 2 * curHalfWidth, cNeg1 - tZero));

                if (SeriesMode == CurCumChartSeriesMode.Default) {
                    var cNeg2 = transformY(-interval.curNegativeDelta.Total);
                    dc.DrawLine(curSecondaryNegativeDeltaPen, new Point(x, cNeg1), new Point(x, cNeg2));
                    lowestBarY = Math.Max(lowestBarY, cNeg2);
                } else {
                    lowestBarY = Math.Max(lowestBarY, cNeg1);
                }
            }

            // Positive deltas go upward, so they never lower lowestBarY.
            if (interval.curPositiveDelta.Total > 0) {
                var pos1 = transformY(interval.curPositiveDelta.primary);
                dc.DrawRectangle(curPrimaryPositiveDeltaBrush, null,
                    new Rect(x - curHalfWidth, pos1, 2 * curHalfWidth, tZero - pos1));

                if (SeriesMode == CurCumChartSeriesMode.Default) {
                    var pos2 = transformY(interval.curPositiveDelta.Total);
                    dc.DrawLine(curSecondaryPositiveDeltaPen, new Point(x, pos1), new Point(x, pos2));
                }
            }

            // The red pen is used only when the interval has an error message and that error is
            // flagged as applying to the interval itself.
            var cumPen = interval.errorMsgOrNull != null && interval.errorAppliesToInterval
                ? cumLineErrorPen
                : cumLinePen;

            var cStart = transformY(interval.cumStart);
            // cFinish2 is the finish with the secondary deltas taken out: cumFinish minus the
            // positive secondary plus the negative secondary. Example: cumFinish 1000, positive
            // secondary 300 and negative secondary 0 give 700.
            var cFinish2 = transformY(interval.cumFinish - interval.curPositiveDelta.secondary +
                                      interval.curNegativeDelta.secondary);
            var cFinish = transformY(interval.cumFinish);

            // HighFrequency draws the segment to cFinish2 and then a dotted vertical at the
            // interval end from cFinish2 to cFinish. That vertical uses the positive pen when the
            // positive secondary is non-zero and the negative pen otherwise. Default draws
            // straight to cFinish.
            if (SeriesMode == CurCumChartSeriesMode.HighFrequency) {
                dc.DrawLine(cumPen, new Point(intervalStartX, cStart), new Point(intervalFinishX, cFinish2));

                if (interval.curPositiveDelta.secondary + interval.curNegativeDelta.secondary != 0) {
                    var curSecondaryDeltaHighFreqPen = interval.curPositiveDelta.secondary != 0
                        ? curSecondaryPositiveDeltaHighFreqPen
                        : curSecondaryNegativeDeltaHighFreqPen;

                    dc.DrawLine(curSecondaryDeltaHighFreqPen, new Point(intervalFinishX, cFinish2),
                        new Point(intervalFinishX, cFinish));
                }
            } else {
                dc.DrawLine(cumPen, new Point(intervalStartX, cStart), new Point(intervalFinishX, cFinish));
            }

            if (XAxisMode == CurCumChartXAxisMode.Numbers) {
                var x0Label = new FormattedText($"{i + 1}",
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, titillium, MonthDayTextSize, yAxisLabelBrush,
                    pixelsPerDip);
                var x0 = .5 * (intervalStartX + intervalFinishX) - .5 * x0Label.Width;
                // A number is skipped when it would start before the right edge of the last drawn
                // number plus 2 pixels, except for the highlighted interval's number, which is
                // always drawn. That number moves lastNumberLabelEnd only when it would have fit
                // anyway.
                if (x0 > lastNumberLabelEnd || highlightedInterval == i) {
                    // The number goes YAxisTickWidth below the lowest of the bars and both line
                    // ends.
                    var y0 = Math.Max(lowestBarY, Math.Max(cStart, Math.Max(cFinish2, cFinish))) + YAxisTickWidth;
                    dc.DrawText(x0Label, new Point(x0, y0));
                    if (x0 > lastNumberLabelEnd) {
                        lastNumberLabelEnd = x0 + x0Label.Width + 2;
                    }
                }
            } else if (XAxisMode == CurCumChartXAxisMode.HoverStats) {
                var y = chartFinishYActual + YAxisTickWidth + 2;

                // Start dates are drawn only for the first interval and the highlighted one,
                // rotated 30 degrees about a point 4 pixels right of and below the label anchor.
                if (i == 0 || highlightedInterval == i) {
                    dc.DrawLine(axisTickPen, new Point(intervalStartX, chartFinishYActual),
                        new Point(intervalStartX, chartFinishYActual + YAxisTickWidth));
                    var endpointLabel2 = new FormattedText(Helpers.minToDateTime(dat.baseDate, (interval.tStart)).ToString("d-MMM-yy"),
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, titillium, MonthDayTextSize, yAxisLabelBrush, pixelsPerDip);

                    dc.PushTransform(
                        new RotateTransform(30, intervalStartX + 4, y + 4));
                    dc.DrawText(endpointLabel2,
                        new Point(intervalStartX, y));
                    dc.Pop();
                    // Only the first start date counts for spacing; a highlighted start date
                    // leaves lastHoverEnd unchanged.
                    if (i == 0) {
                        lastHoverEnd = intervalStartX;
                    }
                }

                dc.DrawLine(axisTickPen, new Point(intervalFinishX, chartFinishYActual),
                    new Point(intervalFinishX, chartFinishYActual + YAxisTickWidth));
                // Every finish gets a tick, but a finish date only when it lies more than 28
                // pixels right of the last kept position. The position still advances when the
                // label is then skipped for a highlighted interval 28 pixels wide or less, where
                // it would crowd that interval's start date.
                if (intervalFinishX - lastHoverEnd > 28) {
                    lastHoverEnd = intervalFinishX;
                    if (highlightedInterval != i || intervalFinishX - intervalStartX > 28) {
                        var endpointLabel2 = new FormattedText(Helpers.minToDateTime(dat.baseDate, (interval.tFinish)).ToString("d-MMM-yy"),
                            System.Globalization.CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight, titillium, MonthDayTextSize, yAxisLabelBrush, pixelsPerDip);
                        dc.PushTransform(
                            new RotateTransform(30, intervalFinishX + 4, y + 4));
                        dc.DrawText(endpointLabel2,
                            new Point(intervalFinishX, y));
                        dc.Pop();
                    }
                }
            }

            if (highlightedInterval == i) {
                dc.PushOpacity(UnfocusedOpacity);
            }
        }

        // Vertices are drawn after every segment so they sit on top. Dimming is lifted for
        // interval i when its finish vertex is the highlighted interval's finish (i equals the
        // index) or its start (i is one less); interval 0's start vertex is drawn in the same
        // pass.
        for (var i = 0; i < dat.intervalValues.Length; i++) {
            if (highlightedInterval == i || highlightedInterval == i + 1) {
                dc.Pop();
            }

            var interval = dat.intervalValues[i];

            if (i == 0) {
                Brush cumBrush;
                double cumRadius;
                // A vertex is dark when there is no xer value or the xer value equals the drawn
                // one. Otherwise the vertex is red, and a green vertex marks the xer value at the
                // same x.
                if (interval.xerCumStart == null || interval.cumStart == interval.xerCumStart) {
                    cumBrush = cumLineVertexBrush;
                    cumRadius = CumLineVertexRadius;
                } else {
                    cumBrush = cumLineErrorVertexBrush;
                    cumRadius = CumLineVertexRadius;
                }

                dc.DrawEllipse(cumBrush, cumLineVertexPen,
                    new Point(transformT(interval.tStart), transformY(interval.cumStart)), cumRadius,
                    cumRadius);

                if (cumBrush == cumLineErrorVertexBrush && interval.xerCumStart != null) {
                    dc.DrawEllipse(xerVertexBrush, cumLineVertexPen,
                        new Point(transformT(interval.tStart), transformY(interval.xerCumStart.Value)),
                        cumRadius, cumRadius);
                }
            }

            // The same rule applies to every finish vertex.
            Brush cumFinishBrush;
            double cumFinishRadius;
            if (interval.xerCumFinish == null ||
                interval.cumFinish == interval.xerCumFinish) {
                cumFinishBrush = cumLineVertexBrush;
                cumFinishRadius = CumLineVertexRadius;
            } else {
                cumFinishBrush = cumLineErrorVertexBrush;
                cumFinishRadius = CumLineVertexRadius;
            }

            dc.DrawEllipse(cumFinishBrush, cumLineVertexPen,
                new Point(transformT(interval.tFinish), transformY(interval.cumFinish)), cumFinishRadius,
                cumFinishRadius);

            if (cumFinishBrush == cumLineErrorVertexBrush && interval.xerCumFinish != null) {
                dc.DrawEllipse(xerVertexBrush, cumLineVertexPen,
                    new Point(transformT(interval.tFinish), transformY(interval.xerCumFinish.Value)),
                    cumFinishRadius, cumFinishRadius);
            }

            if (highlightedInterval == i || highlightedInterval == i + 1) {
                dc.PushOpacity(UnfocusedOpacity);
            }
        }

        // draw highlighted interval on top of everything else
        if (highlightedInterval != null && highlightedIntervalStartMonthDay != null &&
            highlightedIntervalStartYear != null && highlightedIntervalFinishMonthDay != null &&
            highlightedIntervalFinishYear != null) {
            // Removes the remaining dimming push so the highlighted interval's dates draw at full
            // opacity.
            dc.Pop();

            var interval = dat.intervalValues[highlightedInterval.Value];

            var tStart = transformT(interval.tStart);
            var tFinish = transformT(interval.tFinish);
            var cStart = transformY(interval.cumStart);
            var cFinish = transformY(interval.cumFinish);

            // Start labels mirror the finish labels to the left of the start vertex: the year sits
            // nearest the vertex, the month-day sits left of the year, and their bottoms line up.
            var startMonthDayX = tStart - 1.5 - TrailingLabelLeftMargin - highlightedIntervalStartYear.Width -
                                 MonthYearTextSeparation - highlightedIntervalStartMonthDay.Width;
            var startMonthDayY = cStart - .5 * highlightedIntervalStartMonthDay.Height;
            var tTrailingLabelStartX =
                tStart - 1.5 - TrailingLabelLeftMargin - highlightedIntervalStartYear.Width;
            var tTrailingLabelStartY =
                cStart + .5 * highlightedIntervalStartMonthDay.Height - highlightedIntervalStartYear.Height;

            // Finish labels use the same layout as the last finish date: month-day first, then the
            // year after MonthYearTextSeparation.
            var finishMonthDayX = tFinish + 1.5 + TrailingLabelLeftMargin;
            var finishMonthDayY = cFinish - .5 * highlightedIntervalFinishMonthDay.Height;
            var tTrailingLabelFinishX =
                tFinish + 1.5 + TrailingLabelLeftMargin + highlightedIntervalFinishMonthDay.Width +
                MonthYearTextSeparation;
            var tTrailingLabelFinishY =
                cFinish + .5 * highlightedIntervalFinishMonthDay.Height - highlightedIntervalFinishYear.Height;

            dc.DrawText(highlightedIntervalStartMonthDay, new Point(startMonthDayX, startMonthDayY));
            dc.DrawText(highlightedIntervalStartYear, new Point(tTrailingLabelStartX, tTrailingLabelStartY));

            dc.DrawText(highlightedIntervalFinishMonthDay, new Point(finishMonthDayX, finishMonthDayY));
            dc.DrawText(highlightedIntervalFinishYear, new Point(tTrailingLabelFinishX, tTrailingLabelFinishY));
        }
    }

    #endregion

    /// <summary>
    /// Linear map from minutes to pixels: tMin lands on chartStartX, and tMin plus the covered span
    /// lands on chartFinishX. Example: with tMin 0, span 525600, chartStartX 39.5 and chartWidth
    /// 500, t 262800 maps to 0.5 * 500 + 39.5 = 289.5.
    /// </summary>
    private double transformT(double t) {
        return (t - tMin) * tRangeInv * chartWidth + chartStartX;
    }

    /// <summary>
    /// Inverted linear map, because pixel rows grow downward: yMax lands on chartStartY and yMin on
    /// chartStartY + chartHeight, which is chartFinishY.
    /// </summary>
    private double transformY(double y) {
        return (1 - (y - yMin) * yRangeInv) * chartHeight + chartStartY;
    }

    /// <summary>
    /// Offers two popup spots, right of the target and left of it, each vertically centered on the
    /// target. WPF tries them in order and uses the left one when the right one does not fit on
    /// screen.
    /// </summary>
    public CustomPopupPlacement[] placeRightOrLeftVerticallyCentered(Size popupSize, Size targetSize,
        Point offset) {
        var rightOffset = new Point(targetSize.Width, 0.5 * targetSize.Height - 0.5 * popupSize.Height);
        var leftOffset = new Point(-popupSize.Width, 0.5 * targetSize.Height - 0.5 * popupSize.Height);

        return new[] {
            new CustomPopupPlacement(rightOffset, PopupPrimaryAxis.Vertical),
            new CustomPopupPlacement(leftOffset, PopupPrimaryAxis.Vertical)
        };
    }

    /// <summary>
    /// Read-only values handed to HoverPopup as its DataContext; the delta impacts are in days, as
    /// converted in OnMouseMove.
    /// </summary>
    private class HoverData {
        public int PeriodNumber { get; }
        public TextFragment[] RangeFragments { get; }
        public double ProgressDelayImpact { get; }
        public double RevisionDelayImpact { get; }
        public double ProgressRecoveryImpact { get; }
        public double RevisionRecoveryImpact { get; }
        public double NetImpact { get; }
        public string TargetDateDesc { get; }
        public string? ErrMsg { get; }

        public HoverData(int periodNumber, TextFragment[] rangeFragments, double progressDelayImpact,
            double revisionDelayImpact, double progressRecoveryImpact, double revisionRecoveryImpact,
            double netImpact, string targetDateDesc, string? errMsg) {
            PeriodNumber = periodNumber;
            RangeFragments = rangeFragments;
            ProgressDelayImpact = progressDelayImpact;
            RevisionDelayImpact = revisionDelayImpact;
            ProgressRecoveryImpact = progressRecoveryImpact;
            RevisionRecoveryImpact = revisionRecoveryImpact;
            NetImpact = netImpact;
            TargetDateDesc = targetDateDesc;
            ErrMsg = errMsg;
        }
    }
}
