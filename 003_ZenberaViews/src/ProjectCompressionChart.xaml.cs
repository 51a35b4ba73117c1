/*
 * Draws a compression chart: a shaded band between each point's primary and secondary compression
 * values, a line through the primary values, a left axis with labelled ticks, and a baseline.
 * Every dependency property change and every render-size change runs updateChart. It caches the
 * time and value scales, the chart edges and the first and last labels in fields, then invalidates
 * the visual. OnRender reads only those cached fields, so updateChart must have run for the
 * current data before a render. Time maps left to right through transformT, and compression maps
 * bottom to top through transformYLeft.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Controls;
using Zenbera.Shared;

namespace Zenbera.Views
{
    /// <summary>
    /// Interaction logic for ProjectCompressionChart.xaml
    /// </summary>
    public partial class ProjectCompressionChart : UserControl
    {
        /// <summary>
        /// Series to plot, null by default. Any change goes through onDataChanged to updateChart,
        /// which recomputes every cached scale and label.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(
                "Data",
                typeof(CompressionChartData),
                typeof(ProjectCompressionChart),
                new FrameworkPropertyMetadata(null, onDataChanged));

        public CompressionChartData Data
        {
            get => (CompressionChartData)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        /// <summary>
        /// Static property callback that forwards to the instance method of the same name on the
        /// control that changed.
        /// </summary>
        private static void onDataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
            => ((ProjectCompressionChart)sender).onDataChanged();

        /// <summary>
        /// Lower bound on the time span the x axis covers, in days (365 by default). A series
        /// shorter than this fills only the left part of the width. Its change callback recomputes
        /// the layout directly.
        /// </summary>
        public static readonly DependencyProperty MinLengthInDaysProperty =
            DependencyProperty.Register(
                "MinLengthInDays",
                typeof(double),
                typeof(ProjectCompressionChart),
                new FrameworkPropertyMetadata(365.0, FrameworkPropertyMetadataOptions.AffectsRender,
                    (sender, args) => ((ProjectCompressionChart)sender).updateChart(true))
            );

        public double MinLengthInDays
        {
            get => (double)GetValue(MinLengthInDaysProperty);
            set => SetValue(MinLengthInDaysProperty, value);
        }

        /// <summary>
        /// Left edge of the plot area before half-pixel snapping. The tick labels and the first
        /// compression label are drawn inside this margin, to the left of the axis.
        /// </summary>
        public static readonly DependencyProperty ChartLeftMarginProperty =
            DependencyProperty.Register(
                "ChartLeftMargin",
                typeof(double),
                typeof(ProjectCompressionChart),
                new FrameworkPropertyMetadata(40.0, onChartLeftMarginChanged)
            );

        public double ChartLeftMargin
        {
            get => (double)GetValue(ChartLeftMarginProperty);
            set => SetValue(ChartLeftMarginProperty, value);
        }

        private static void onChartLeftMarginChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
            => ((ProjectCompressionChart)sender).onChartLeftMarginChanged();

        /// <summary>
        /// Gap kept to the right of the plot. When the series spans the whole time range, the last
        /// compression label, drawn to the right of the last point, falls into this gap.
        /// </summary>
        public static readonly DependencyProperty ChartRightMarginProperty =
            DependencyProperty.Register(
                "ChartRightMargin",
                typeof(double),
                typeof(ProjectCompressionChart),
                new FrameworkPropertyMetadata(40.0, onChartRightMarginChanged)
            );

        public double ChartRightMargin
        {
            get => (double)GetValue(ChartRightMarginProperty);
            set => SetValue(ChartRightMarginProperty, value);
        }

        private static void onChartRightMarginChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
            => ((ProjectCompressionChart)sender).onChartRightMarginChanged();

        /// <summary>
        /// Sets how much height is reserved below the plot. In HoverStats it also moves the
        /// baseline below the plot.
        /// </summary>
        public static readonly DependencyProperty XAxisModeProperty =
            DependencyProperty.Register(
                "XAxisMode",
                typeof(CurCumChartXAxisMode),
                typeof(ProjectCompressionChart),
                new FrameworkPropertyMetadata(CurCumChartXAxisMode.Numbers, onXAxisModeChanged)
            );

        public CurCumChartXAxisMode XAxisMode
        {
            get => (CurCumChartXAxisMode)GetValue(XAxisModeProperty);
            set => SetValue(XAxisModeProperty, value);
        }

        private static void onXAxisModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
            => ((ProjectCompressionChart)sender).onXAxisModeChanged();

        /// <summary>
        /// LineVertexRadius only offsets the trailing label, by half its value, in OnRender.
        /// </summary>
        private const double LineVertexRadius = 3.0;
        private const double LineVertexOutlineThickness = 1.0;
        private const double LineThickness = 3.0;
        private const double TextSize = 13;
        private const double YAxisTickWidth = 3.0;
        private const double YAxisLabelLeftMargin = 5.0;
        private const double YAxisLabelRightMargin = 3.0;
        /// <summary>
        /// Added to a label's height to get the pixel distance between neighbouring y-axis ticks.
        /// </summary>
        private const double YAxisLabelMinSeparation = 6;
        private const double TrailingLabelLeftMargin = 5.0;
        private const double TrailingLabelRightMargin = 3.0;
        private const double UnfocusedOpacity = 0.25;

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
        /// <summary>
        /// Read once in the constructor and passed to every FormattedText built here.
        /// </summary>
        private readonly double pixelsPerDip;

        public ProjectCompressionChart()
        {
            // A transparent rather than null background makes the whole control area respond to
            // hit testing.
            Background = Brushes.Transparent;

            InitializeComponent();

            anchorAxisPen = PenCache.GetPen(Color.FromArgb(255, 221, 221, 221));
            // Both fields refer to the same pen object, so the axis and the baseline always look
            // alike.
            axisPen = anchorAxisPen;
            axisTickPen = PenCache.GetPen(Color.FromArgb(255, 186, 186, 186));

            // Built directly with a round end cap, so the primary line ends in a rounded tip at
            // its last point.
            cumLinePen = new(BrushCache.GetSolidColorBrush(Color.FromArgb(136, 34, 34, 34)), LineThickness) { EndLineCap = PenLineCap.Round };
            cumLineErrorPen = PenCache.GetPen(Color.FromArgb(136, 255, 0, 0), LineThickness);
            cumLineVertexPen = PenCache.GetPen(Colors.White, LineVertexOutlineThickness);
            cumLineVertexBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 68, 68, 68));
            yAxisLabelBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(160, 160, 160));
            remDurTextBrush = BrushCache.GetSolidColorBrush(Color.FromRgb(51, 51, 51));
            curPrimaryNegativeDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 92, 202, 255));
            curPrimaryPositiveDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 255, 80, 80));
            curSecondaryNegativeDeltaPen = PenCache.GetPen(
                Color.FromArgb(255, 92, 202, 255),
                LineThickness,
                dashStyle: DashStyles.Dot);
            curSecondaryPositiveDeltaPen = PenCache.GetPen(Color.FromArgb(255, 255, 80, 80), LineThickness, dashStyle: DashStyles.Dot);
            curSecondaryNegativeDeltaHighFreqPen = PenCache.GetPen(
                Color.FromArgb(255, 92, 202, 255),
                LineThickness,
                dashStyle: DashStyles.Dot);
            curSecondaryPositiveDeltaHighFreqPen = PenCache.GetPen(Color.FromArgb(255, 255, 80, 80), LineThickness, dashStyle: DashStyles.Dot);
            curNetNegativeDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(51, 92, 202, 255));
            curNetPositiveDeltaBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(51, 255, 80, 80));
            rightLabelBackgroundBrush = BrushCache.GetSolidColorBrush(Color.FromArgb(255, 252, 252, 252));

            titilliumLight = TypefaceCache.GetTypeface("Titillium", FontStyles.Normal, FontWeights.Light);
            titillium = TypefaceCache.GetTypeface("Titillium", FontStyles.Normal, FontWeights.Normal);
            titilliumMed = TypefaceCache.GetTypeface("Titillium", FontStyles.Normal, FontWeights.Medium);

            pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            // HoverPopup takes its position from placeRightOrLeftVerticallyCentered.
            HoverPopup.CustomPopupPlacementCallback = placeRightOrLeftVerticallyCentered;
        }

        /// <summary>
        /// One decimal place in the current culture. For example 1.96 gives "2.0", and the
        /// separator may be a comma. The first, last and tick labels all share this format.
        /// </summary>
        private string getCompressionLabel(double compression)
            => compression.ToString("0.0");

        /// <summary>
        /// Moves a coordinate onto a pixel centre so one-pixel lines render sharp. For example 40.2
        /// gives Round(40.7) - 0.5 = 40.5. Math.Round rounds halves to even, so 40 gives
        /// Round(40.5) - 0.5 = 39.5, and 41 gives 41.5.
        /// </summary>
        private double snap(double d)
            => Math.Round(d + 0.5) - 0.5;

        /// <summary>
        /// Time scale set in updateChart: the first point's t, and the reciprocal of the span that
        /// maps onto the chart width.
        /// </summary>
        private int tMin;
        private double tRangeInv;

        private double chartStartX;
        private double chartFinishX;
        private double chartWidth;

        /// <summary>
        /// Value scale set in updateChart: the lowest primary value maps to the bottom edge, the
        /// highest secondary value to the top edge.
        /// </summary>
        private double yMinLeft;
        private double yMaxLeft;
        private double yRangeInvLeft;

        /// <summary>
        /// Vertical plot edges. chartFinishY is the bottom, since screen y grows downward.
        /// </summary>
        private double chartStartY;
        private double chartFinishY;
        private double chartHeight;

        private FormattedText? highlightedIntervalStartRemDurText;
        private FormattedText? highlightedIntervalFinishRemDurText;

        /// <summary>
        /// Built in updateChart from the first and last primary values. OnRender draws nothing
        /// while either is null.
        /// </summary>
        private FormattedText? firstCompressionText;
        private FormattedText? lastCompressionText;

        private int? highlightedInterval;

        /// <summary>
        /// Recomputes every cached layout field from Data, the margins, XAxisMode and the actual
        /// size, then redraws if asked. OnRender depends on these fields being current.
        /// </summary>
        private void updateChart(bool invalidateVisual)
        {
            // Returns only when both dimensions are zero, as before the first layout.
            // OnRenderSizeChanged calls this method again once a size exists.
            if (ActualWidth == 0 && ActualHeight == 0)
            {
                return;
            }

            var data = Data;

            // With null or empty data the cached fields keep their old values. OnRender returns
            // early for that data anyway.
            if (data is not null && data.values.Length > 0)
            {
                tMin = data.values[0].t;
                // The span is compared with MinLengthInDays converted to minutes and truncated to
                // an int. With the default 365 days (525600) and a series spanning 1000, the
                // series fills 1000/525600 of the width. A series spanning 600000 fills the full
                // width.
                tRangeInv = 1.0 / Math.Max((int)(MinLengthInDays * 24 * 60), data.values[^1].t - tMin);

                string firstCompressionLabel = getCompressionLabel(data.values[0].compressionPrimary);
                firstCompressionText = new(
                    firstCompressionLabel,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    titillium,
                    TextSize,
                    remDurTextBrush,
                    pixelsPerDip);

                string lastCompressionLabel = getCompressionLabel(data.values[^1].compressionPrimary);
                lastCompressionText = new(
                    lastCompressionLabel,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    titillium,
                    TextSize,
                    remDurTextBrush,
                    pixelsPerDip);

                // Snapping both edges to half pixels keeps the y axis crisp. The Math.Max keeps
                // chartWidth from going negative when the margins exceed the width.
                chartStartX = snap(ChartLeftMargin);
                chartFinishX = snap(Math.Max(chartStartX, ActualWidth - ChartRightMargin));
                chartWidth = chartFinishX - chartStartX;

                // The data is known to be non-empty here, so Min and Max always have values to
                // work on.
                yMinLeft = data.values.Select(values => values.compressionPrimary).Min();
                yMaxLeft = data.values.Select(values => values.compressionSecondary).Max();
                // A near-flat series (spread under 0.1) is scaled as if its range were 2 units.
                // With all values at 1.0, they sit on the bottom edge and 3.0 would reach the top.
                if (Math.Abs(yMaxLeft - yMinLeft) < 0.1)
                {
                    yRangeInvLeft = 0.5;
                }
                else
                {
                    yRangeInvLeft = 1.0 / (yMaxLeft - yMinLeft);
                }

                // Half the label height at the top leaves room for a label centred on the highest
                // value.
                chartStartY = 0.5 * firstCompressionText.Height;
                // Each mode reserves space below the chart: 30 pixels in every mode, plus half the
                // last label in Dates, 20 more in Numbers and 54 more in HoverStats. The
                // outer Math.Max keeps chartHeight from going negative on a small control.
                chartFinishY = XAxisMode switch
                {
                    CurCumChartXAxisMode.Dates
                        => Math.Max(chartStartY, Math.Max(0, ActualHeight - 30) - 0.5 * lastCompressionText.Height),
                    CurCumChartXAxisMode.Numbers
                        => Math.Max(chartStartY, Math.Max(0, ActualHeight - 30 - 20)),
                    CurCumChartXAxisMode.HoverStats
                        => Math.Max(chartStartY, Math.Max(0, ActualHeight - 30 - 54)),
                    _ => 0.0,
                };
                // Never negative in the three listed modes, because each one clamps chartFinishY
                // to at least chartStartY.
                chartHeight = chartFinishY - chartStartY;
            }

            if (invalidateVisual)
            {
                InvalidateVisual();
            }
        }

        private void onDataChanged()
            => updateChart(true);

        private void onChartLeftMarginChanged()
            => updateChart(true);

        private void onChartRightMarginChanged()
            => updateChart(true);

        private void onXAxisModeChanged()
            => updateChart(true);

        /// <summary>
        /// Recomputes the layout after each resize, before the render that follows it.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            updateChart(true);
        }

        /// <summary>
        /// Draws from the fields cached by updateChart, in this order: y-axis ticks and labels,
        /// axis lines, first and last labels, the shaded band, and the primary line on top.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            var data = Data;
            // The label checks cover data that arrived before the control had any size, when
            // updateChart returned without building the labels.
            if (data is null || data.values.Length == 0 || firstCompressionText is null || lastCompressionText is null)
            {
                return;
            }

            bool centerText = XAxisMode == CurCumChartXAxisMode.HoverStats;
            // In HoverStats mode the baseline moves 8 pixels below the chart and lands on a half
            // pixel. For example, chartFinishY 120.3 gives Round(128.3) + 0.5 = 128.5. The axis
            // and the downward ticks then run to this line rather than to chartFinishY.
            double verticalCenter = centerText ? Math.Round(chartFinishY + 8.0) + 0.5 : chartFinishY;

            // Pixels per compression unit, derived from the same yRangeInvLeft that transformYLeft
            // uses.
            double yScale = chartHeight * yRangeInvLeft;

            // Tick spacing in compression units, chosen so labels sit exactly one label height
            // plus 6 pixels apart. With a 17-pixel label and 100 pixels per unit, that is 23/100 =
            // 0.23 units. Converted back, snappedYAxisTickSpacing is 23 pixels.
            double yAxisTickSpacing = (firstCompressionText.Height + YAxisLabelMinSeparation) / yScale;
            double snappedYAxisTickSpacing = yAxisTickSpacing * yScale;

            // The first and last labels are centred vertically on their points, and these ranges
            // hold their top and bottom.
            double firstY = transformYLeft(data.values[0].compressionPrimary);
            CoordinateInterval firstCompressionRange = new(
                firstY - 0.5 * firstCompressionText.Height,
                firstY + 0.5 * firstCompressionText.Height);
            double lastX = transformT(data.values[^1].t);
            double lastY = transformYLeft(data.values[^1].compressionPrimary);
            CoordinateInterval lastCompressionRange = new(
                lastY - 0.5 * lastCompressionText.Height,
                lastY + 0.5 * lastCompressionText.Height);

            // yScale uses the same yRangeInvLeft as transformYLeft, so a near-flat series gets
            // the same scale for ticks as for the plotted line. When the spacing is degenerate
            // only a bare axis is drawn, without ticks.
            if (snappedYAxisTickSpacing < 1.0 || yAxisTickSpacing < 1.0 / 1_000)
            {
                // This bare axis uses fixed offsets (15 from the top, 30 from the bottom) rather
                // than the chart edges.
                dc.DrawLine(axisPen, new Point(chartStartX, 15), new Point(chartStartX, ActualHeight - 30));
            }
            else
            {
                {
                    // Go upwards
                    var y = transformYLeft(data.values[0].compressionPrimary) - snappedYAxisTickSpacing;
                    // Ticks are anchored on the first primary value, whose own label is drawn
                    // separately below. With value 1.5 and spacing 0.23, the upward labels read
                    // 1.7, 2.0, 2.2, and continue while y stays at or below chartStartY.
                    var compression = data.values[0].compressionPrimary + yAxisTickSpacing;
                    while (y >= chartStartY)
                    {
                        dc.DrawLine(axisTickPen, new Point(chartStartX - YAxisTickWidth, y), new Point(chartStartX, y));
                        var ft = new FormattedText(
                            getCompressionLabel(compression),
                            CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            titillium,
                            TextSize,
                            yAxisLabelBrush,
                            pixelsPerDip);
                        // Right-aligns the label just left of the tick and centres it on the
                        // tick's y.
                        dc.DrawText(ft, new Point(chartStartX - YAxisTickWidth - YAxisLabelRightMargin - ft.Width, y - 0.5 * ft.Height));

                        y -= snappedYAxisTickSpacing;
                        compression += yAxisTickSpacing;
                    }

                    // Go downwards
                    y = transformYLeft(data.values[0].compressionPrimary) + snappedYAxisTickSpacing;
                    // Mirrors the upward pass, with labels falling by one spacing per tick, for
                    // example 1.3, 1.0 from 1.5.
                    compression = data.values[0].compressionPrimary - yAxisTickSpacing;
                    // The downward pass stops at verticalCenter, so in HoverStats mode ticks can
                    // reach into the 8-pixel gap below the chart.
                    while (y <= verticalCenter)
                    {
                        dc.DrawLine(axisTickPen, new Point(chartStartX - YAxisTickWidth, y), new Point(chartStartX, y));
                        var ft = new FormattedText(
                            getCompressionLabel(compression),
                            CultureInfo.CurrentCulture,
                            FlowDirection.LeftToRight,
                            titillium,
                            TextSize,
                            yAxisLabelBrush,
                            pixelsPerDip);
                        dc.DrawText(ft, new Point(chartStartX - YAxisTickWidth - YAxisLabelRightMargin - ft.Width, y - 0.5 * ft.Height));

                        y += snappedYAxisTickSpacing;
                        compression -= yAxisTickSpacing;
                    }
                }

                // Runs from the top of the plot to the baseline, which in HoverStats sits 8 pixels
                // below the plot.
                dc.DrawLine(axisPen, new Point(chartStartX, chartStartY), new Point(chartStartX, verticalCenter));
            }

            if (centerText)
            {
                // Uses the same pen and endpoints as the baseline drawn next.
                dc.DrawLine(axisPen, new Point(chartStartX, verticalCenter), new Point(chartFinishX, verticalCenter));
            }

            dc.DrawLine(anchorAxisPen, new Point(chartStartX, verticalCenter), new Point(chartFinishX, verticalCenter));

            // The first label sits left of the axis, level with the first point, in the same
            // column as the tick labels.
            dc.DrawText(firstCompressionText, new Point(chartStartX - YAxisTickWidth - YAxisLabelRightMargin - firstCompressionText.Width, firstCompressionRange.Start));
            // The last label sits just right of the last point, past half the vertex radius plus
            // its left margin.
            dc.DrawText(lastCompressionText, new Point(lastX + 0.5 * LineVertexRadius + TrailingLabelLeftMargin, lastCompressionRange.Start));

            // One closed, filled, unstroked figure: forward along the primary values, then back
            // along the secondary values. It shades the band between the two series.
            var areaGeometryPrimary = new StreamGeometry();
            using (StreamGeometryContext ctx = areaGeometryPrimary.Open())
            {
                for (int i = 0; i < data.values.Length; i++)
                {
                    var values = data.values[i];
                    double x = transformT(values.t);
                    double y = transformYLeft(values.compressionPrimary);
                    if (i == 0)
                    {
                        ctx.BeginFigure(new Point(x, y), isFilled: true, isClosed: true);
                        continue;
                    }

                    ctx.LineTo(new Point(x, y), isStroked: false, isSmoothJoin: false);
                }

                // Go backwards to close the shape
                for (int i = data.values.Length - 1; i >= 0; i--)
                {
                    var values = data.values[i];
                    double x = transformT(values.t);
                    double y = transformYLeft(values.compressionSecondary);
                    ctx.LineTo(new Point(x, y), isStroked: false, isSmoothJoin: false);
                }
            }
            // Frozen geometry cannot change further, which lets WPF render it without tracking
            // changes.
            areaGeometryPrimary.Freeze();
            dc.DrawGeometry(Brushes.DarkGray, pen: null, areaGeometryPrimary);

            // Open polyline through the primary values only, stroked over the band with the
            // round-capped pen.
            var lineGeometryPrimary = new StreamGeometry();
            using (StreamGeometryContext ctx = lineGeometryPrimary.Open())
            {
                for (int i = 0; i < data.values.Length; i++)
                {
                    var values = data.values[i];
                    double x = transformT(values.t);
                    double y = transformYLeft(values.compressionPrimary);
                    if (i == 0)
                    {
                        ctx.BeginFigure(new Point(x, y), isFilled: false, isClosed: false);
                        continue;
                    }
                    ctx.LineTo(new Point(x, y), isStroked: true, isSmoothJoin: false);
                }
            }
            lineGeometryPrimary.Freeze();
            dc.DrawGeometry(brush: null, pen: cumLinePen, lineGeometryPrimary);
        }

        /// <summary>
        /// Maps t linearly onto the x range. tMin lands on chartStartX, and tMin plus the span from
        /// updateChart lands on chartFinishX. With chartStartX 39.5, chartWidth 400 and a point
        /// halfway along the span, x = 239.5.
        /// </summary>
        private double transformT(double t)
            => ((t - tMin) * tRangeInv) * chartWidth + chartStartX;

        /// <summary>
        /// Inverts the value axis so larger values sit higher. yMinLeft lands on chartFinishY, and
        /// yMinLeft plus one range lands on chartStartY. With range 1.0 to 3.0, chartStartY 8 and
        /// chartHeight 100, the value 2.0 gives 0.5 * 100 + 8 = 58.
        /// </summary>
        private double transformYLeft(double y)
            => (1 - (y - yMinLeft) * yRangeInvLeft) * chartHeight + chartStartY;

        /// <summary>
        /// Offers two placements, right of the target then left, both centred vertically on it. The
        /// popup uses them in that order of preference, so it falls back to the left side when the
        /// right one doesn't fit.
        /// </summary>
        public CustomPopupPlacement[]? placeRightOrLeftVerticallyCentered(Size popupSize, Size targetSize, Point offset)
        {
            var pRight = new Point(targetSize.Width, 0.5 * targetSize.Height - 0.5 * popupSize.Height);
            var pLeft = new Point(-popupSize.Width, 0.5 * targetSize.Height - 0.5 * popupSize.Height);

            var ret = new CustomPopupPlacement[2];
            ret[0] = new CustomPopupPlacement(pRight, PopupPrimaryAxis.Vertical);
            ret[1] = new CustomPopupPlacement(pLeft, PopupPrimaryAxis.Vertical);

            return ret;
        }
    }
}
