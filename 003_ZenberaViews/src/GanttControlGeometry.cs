using Controls;
using Zenbera.Shared;
using Controls;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using TiledRenderControl;
using static Zenbera.Cs.DataProcessing;
namespace Zenbera.Views;

public static partial class GanttControlGeometry
{
    /// <summary>
    /// One instance is shared by every call, so Render must not run concurrently or re-entrantly.
    /// Every buffer in it is cleared or returned to its pool between renders.
    /// </summary>
    private static readonly ComputeTileGeometryArgs computeArgs = new();

    public interface IGanttGeometryController
    {
        int? HighlightedRowId { get; }
        CoordinateInterval CurrentInterval { get; }
        double CurrentInstant { get; }
        DateTime BaseDate { get; }
        LaneShadingProfile[] LaneShadingProfiles { get; }

        IReadOnlyList<RowGeometry> GetRowGeometry(IReadOnlyList<int> rowIds);
    }

    public interface IGanttGeometryRowsManager
    {
        int NumVisibleRows { get; }
        void AddVisibleRowIdsToBuffer(List<int> buffer, int minOrderIndex, int maxOrderIndex);
        bool GetIsCollapsed(int rowId);
    }

    public static void Render(
        IGanttGeometryController controller,
        IGanttGeometryRowsManager rowsManager,
        DpiScale dpiScale,
        bool showBarHistory,
        bool showExceptionLines,
        RenderRequest request)
    {
        var args = computeArgs;
        // Runs before the empty check so that DrawTiles always receives an entry for each tile id
        // in the request.
        args.InitTileGeometryForRequest(request);

        if (request.TileRows.Count > 0)
        {
            var numRows = rowsManager.NumVisibleRows;

            var fullRowIndex = 0;
            {
                // The tile row with the most tiles supplies the column boundaries for lane
                // shading. On a tie, the first such row is kept.
                for (var i = 1; i < request.TileRows.Count; i++)
                {
                    if (request.TileRows[i].Tiles.Count > request.TileRows[fullRowIndex].Tiles.Count)
                        fullRowIndex = i;
                }
            }

            // The extent of OUR content. This does not include area reserved for
            // highlight, selection and focus in the Gantt Control's WPF layer.
            var realTopLaneIS = Math.Max(0, (int)Math.Floor(request.TileRows[0].Tiles[0].Tile.ExtentIS.Top));
            // Both extents read Tiles[0] of the first and last tile rows, so every tile row must
            // hold at least one tile. With no visible rows the bottom lane is -1, and the region
            // below is empty.
            var realBotLaneIS = Math.Min(numRows - 1, (int)Math.Floor(request.TileRows[^1].Tiles[0].Tile.ExtentIS.Bottom));

            // This includes space needed, for highlighted rows, selected rows and
            // focused rows to highlight or render a border. Since this is because of
            // WPF layer stuff, we need to overdraw into our canvas to draw highlight etc
            // in the right position.
            var lanesInOneExtent = (int)Math.Ceiling(request.ViewportIS.Height);
            // The region is widened by one viewport height above and below. Example: a viewport
            // 10.3 lanes high gives 11, so visible lanes 40 to 55 become region 29 to 66, clamped
            // to numRows - 1.
            var topLaneIS = Math.Max(0, realTopLaneIS - lanesInOneExtent);
            var bottomLaneIS = Math.Min(numRows - 1, realBotLaneIS + lanesInOneExtent);

            args.BaseDate = controller.BaseDate;
            args.HighlightedRowId = controller.HighlightedRowId;
            args.CurrentInterval = controller.CurrentInterval;
            args.CurrentInstant = controller.CurrentInstant;
            args.LaneShadingProfiles = controller.LaneShadingProfiles;
            args.TopLaneIS = realTopLaneIS;
            args.BottomLaneIS = realBotLaneIS;
            args.RegionTopLaneIS = topLaneIS;
            args.RegionBottomLaneIS = bottomLaneIS;
            args.FullRowIndex = fullRowIndex;

            args.RegionRowIds.Clear();
            // AddVisibleRowIdsToBuffer is only called with a non-empty range.
            if (topLaneIS <= bottomLaneIS)
                rowsManager.AddVisibleRowIdsToBuffer(args.RegionRowIds, topLaneIS, bottomLaneIS);
            // Copied into args' own list, which is cleared first because args survives between
            // renders.
            var rowGeom = controller.GetRowGeometry(args.RegionRowIds);
            args.RegionRowGeometry.Clear();
            args.RegionRowGeometry.AddRange(rowGeom);

            // RegionRowsAreCollapsed[i] describes RegionRowIds[i].
            var rowsAreCollapsed = args.RegionRowsAreCollapsed;
            rowsAreCollapsed.Clear();
            foreach (var id in args.RegionRowIds)
                rowsAreCollapsed.Add(rowsManager.GetIsCollapsed(id));

            ComputeTileGeometry(args, request);
        }

        GanttControlRendering.DrawTiles(
            request, args.TileGeometryByTileId, dpiScale,
            showBarHistory, showExceptionLines);
        // Must follow DrawTiles: strips point into pooled buffers that are cleared here, so no
        // geometry may be held after drawing.
        args.ReturnToPools();
    }

    internal const int NubHeightRS = 4;
    internal const int NubWidthRS = 1;
    internal const int NubThickWidthRS = 2;
    internal const int NubOverlapY = 6;
    internal const int LinkFinishLineThreshold = 3;
    internal const double BarMarginYIS = 0.2d;
    /// <summary>
    /// 1 - 2 × 0.2 = 0.6 of a lane, with equal margins above and below.
    /// </summary>
    internal const double BarHeightIS = 1 - 2 * BarMarginYIS;
    internal const int ArrowheadApproachMargin = 3;
    public const int MinArrowApproachWidth = ArrowheadApproachMargin * 2;
    internal const int ArrowheadWidth = 6;
    internal const int ArrowHeadHeight = 7;
    internal const int ArrowHeadCenterYOffset = ArrowHeadHeight;
    internal const int HighlightThickness = 2;

    public enum ArrowheadType : byte { Normal, IncomingExternal, OutgoingExternal }

    public enum LabelShade : byte { Light, Medium, Dark }

    public class LaneShadingGeometry
    {
        public int ProfileId = -1;
        public readonly List<CoordinateInterval> ShadedIntervalsXIS = new();
        public int? FirstColumnTileXCoordinate = null;
        public readonly List<int> ShadedIntervalsColumnStartIdxs = new();
        public readonly List<CoordinateInterval> DemarcatedIntervalsXIS = new();
        /// <summary>
        /// unchecked is needed because these literals exceed int.MaxValue.
        /// </summary>
        public int BackgroundColor = unchecked((int)0xFFFBFBFB);
        public int CurrentIntervalBackgroundColor = unchecked((int)0xFFF9F7EE);
        public int ActualShadedRegionColor = unchecked((int)0xFFEFEFEF);
        public int ForecastShadedRegionColor = unchecked((int)0xFFEFF1EF);
        public int CurrentIntervalForecastShadedRegionColor = unchecked((int)0xFFEBE9E0);

        /// <summary>
        /// Resets to the same defaults as the field initializers, and pooled instances rely on both
        /// matching. ProfileId -1 marks a geometry with no profile assigned.
        /// </summary>
        public void Clear()
        {
            ProfileId = -1;
            ShadedIntervalsXIS.Clear();
            FirstColumnTileXCoordinate = null;
            ShadedIntervalsColumnStartIdxs.Clear();
            DemarcatedIntervalsXIS.Clear();
            BackgroundColor = unchecked((int)0xFFFBFBFB);
            CurrentIntervalBackgroundColor = unchecked((int)0xFFF9F7EE);
            ActualShadedRegionColor = unchecked((int)0xFFEFEFEF);
            ForecastShadedRegionColor = unchecked((int)0xFFEFF1EF);
            CurrentIntervalForecastShadedRegionColor = unchecked((int)0xFFEBE9E0);
        }
    }

    internal record LaneShadingParams(
        CoordinateInterval renderExtentXIS,
        double dayWidthRS,
        Row fullRow,
        DateTime firstRenderExtentDay,
        int firstRenderExtentDayStartXIS,
        double minShadedIntervalWidthIS);

    internal static void computeProfileGeometry(
        LaneShadingProfile profile,
        LaneShadingParams shadingParams,
        LaneShadingGeometry shadingGeom,
        List<CoordinateInterval> culledDemarcatedIntervalsIS)
    {
        var renderX = shadingParams.renderExtentXIS;
        var dayWidthRS = shadingParams.dayWidthRS;
        var fullRow = shadingParams.fullRow;
        var firstRenderExtentDay = shadingParams.firstRenderExtentDay;
        var firstRenderExtentDayStartXIS = shadingParams.firstRenderExtentDayStartXIS;
        var minShadedIntervalWidthIS = shadingParams.minShadedIntervalWidthIS;

        var shadedIntervalsXIS = shadingGeom.ShadedIntervalsXIS;
        var demarcatedIntervalsXIS = shadingGeom.DemarcatedIntervalsXIS;

        shadingGeom.FirstColumnTileXCoordinate = fullRow.Tiles[0].Tile.Coordinates.Item1;

        var currentShadedIntervalsColumnStartIdxsCount = 0;
        // Holds the next column boundary still to be crossed, starting at the left edge of the
        // first tile.
        var currentTileRight = fullRow.Tiles[currentShadedIntervalsColumnStartIdxsCount].Tile.ExtentIS.Left;
        var shadedIntervalsColumnStartIdxs = (List<int>)shadingGeom.ShadedIntervalsColumnStartIdxs;

        // When a day spans more than 4 render pixels, the per-day patterns are expanded. Narrower
        // days use only the large exceptional intervals.
        if (dayWidthRS > 4d)
        { // Build regular interval shaded intervals
            var baseCal = firstRenderExtentDay.AddDays(-1); // So that at i = offset we are at the right day
            var idxOfRegularIntervalDay = (int)baseCal.DayOfWeek;

            // Iteration begins one day before the first render-extent day, so a run reaching in
            // from that day is merged whole. baseCal steps back the same day, so the weekday index
            // matches i.
            var startOfRenderX = firstRenderExtentDayStartXIS - 1440;
            var exceptionalDaysBaseIdx = 0;
            // exceptionalDays must be ascending by dayStartXIS. Days before the start of iteration
            // are skipped once here, and the index only moves forward afterwards.
            while (exceptionalDaysBaseIdx < profile.exceptionalDays.Length && profile.exceptionalDays[exceptionalDaysBaseIdx].dayStartXIS < startOfRenderX)
                ++exceptionalDaysBaseIdx;

            var currentRegularInterval = new CoordinateInterval(double.MinValue, double.MinValue);
            var currentDemarcated = new CoordinateInterval(double.MinValue, double.MinValue);
            var currentDemarcatedHasShaded = false;

            void workShadedInterval(CoordinateInterval interval)
            {
                // Runs merge only when the next interval starts exactly where the current one
                // finishes. Shading that ends at a day boundary therefore joins shading that
                // starts the next day into one interval. The initial sentinel at double.MinValue
                // never matches, so the first interval always opens a new run.
                if (interval.Start == currentRegularInterval.Finish)
                    currentRegularInterval = new CoordinateInterval(currentRegularInterval.Start, interval.Finish);
                else
                {
                    // A run narrower than minShadedIntervalWidthIS is dropped. The culled
                    // demarcated spans waiting on it are then discarded below rather than
                    // rechecked against the next run.
                    if (currentRegularInterval.Width >= minShadedIntervalWidthIS)
                    {
                        var limit = currentRegularInterval.Finish;
                        // Each column boundary that this interval's finish passes records the
                        // interval's index as that column's start. The boundaries are the left
                        // edge of each tile in the full row, then the last tile's right edge, then
                        // int.MaxValue, so the list can get one more entry than there are tiles.
                        while (limit > currentTileRight)
                        {
                            shadedIntervalsColumnStartIdxs.Add(shadedIntervalsXIS.Count);
                            ++currentShadedIntervalsColumnStartIdxsCount;
                            currentTileRight = currentShadedIntervalsColumnStartIdxsCount < fullRow.Tiles.Count
                                ? fullRow.Tiles[currentShadedIntervalsColumnStartIdxsCount].Tile.ExtentIS.Left
                                : currentShadedIntervalsColumnStartIdxsCount == fullRow.Tiles.Count
                                    ? fullRow.Tiles[currentShadedIntervalsColumnStartIdxsCount - 1].Tile.ExtentIS.Right
                                    : int.MaxValue;
                        }

                        shadedIntervalsXIS.Add(currentRegularInterval);

                        // A demarcated span too narrow to keep on its own is still kept when an
                        // emitted shaded interval overlaps it. Culled spans are inserted back
                        // before the first entry whose Finish is greater than their Start, which
                        // keeps the list ordered.
                        currentDemarcatedHasShaded |= currentDemarcated.IntersectsWithOpen(currentRegularInterval);
                        foreach (var culled in culledDemarcatedIntervalsIS)
                        {
                            if (culled.IntersectsWithOpen(currentRegularInterval))
                            {
                                var idx = demarcatedIntervalsXIS.Count - 1;
                                while (idx >= 0 &&
                                       demarcatedIntervalsXIS[idx].Finish > culled.Start)
                                    idx--;
                                demarcatedIntervalsXIS.Insert(idx + 1, culled);
                            }
                        }
                    }

                    culledDemarcatedIntervalsIS.Clear();
                    currentRegularInterval = interval;
                }
            }

            // Compute system regular intervals
            for (var i = startOfRenderX; i < renderX.Finish + 1440; i += 1440)
            {
                // Exceptional days are matched by exact equality with the day start, so their
                // dayStartXIS values must lie on the same 1440-unit grid as
                // firstRenderExtentDayStartXIS. An exceptional day replaces that weekday's regular
                // pattern entirely.
                if (exceptionalDaysBaseIdx < profile.exceptionalDays.Length && profile.exceptionalDays[exceptionalDaysBaseIdx].dayStartXIS == i)
                {
                    // Work demarcated intervals
                    if (i == currentDemarcated.Finish)
                        currentDemarcated = new CoordinateInterval(currentDemarcated.Start, i + 1440);
                    else
                    {
                        // Consecutive exceptional days extend one span. When a non-adjacent one
                        // starts, the previous span is kept if it is wide enough or was overlapped
                        // by emitted shading. Otherwise it waits as culled until the pending
                        // shaded run is flushed.
                        if (currentDemarcated.Width >= minShadedIntervalWidthIS || currentDemarcatedHasShaded)
                            demarcatedIntervalsXIS.Add(currentDemarcated);
                        else
                            culledDemarcatedIntervalsIS.Add(currentDemarcated);
                        currentDemarcated = new CoordinateInterval(i, i + 1440);
                        currentDemarcatedHasShaded = false;
                    }

                    // Work shaded intervals
                    foreach (var exceptionalInterval in profile.exceptionalDays[exceptionalDaysBaseIdx].shadedIntervalsXIS)
                        workShadedInterval(exceptionalInterval);
                    ++exceptionalDaysBaseIdx;
                }
                else
                {
                    foreach (var regularInterval in profile.regularDailyShadedIntervals[idxOfRegularIntervalDay])
                        workShadedInterval(IntervalHelpers.OffsetBy(regularInterval, i));
                }

                // The weekday index advances on exceptional days too. This keeps
                // regularDailyShadedIntervals, indexed by DayOfWeek, aligned with i.
                idxOfRegularIntervalDay = (idxOfRegularIntervalDay + 1) % 7;
            }

            // Flush the run still open when the loop ends. Its culled demarcated spans are not
            // rechecked here.
            if (currentRegularInterval.Width >= minShadedIntervalWidthIS)
            {
                var limit = currentRegularInterval.Finish;
                while (limit > currentTileRight)
                {
                    shadedIntervalsColumnStartIdxs.Add(shadedIntervalsXIS.Count);
                    ++currentShadedIntervalsColumnStartIdxsCount;
                    currentTileRight = currentShadedIntervalsColumnStartIdxsCount < fullRow.Tiles.Count
                        ? fullRow.Tiles[currentShadedIntervalsColumnStartIdxsCount].Tile.ExtentIS.Left
                        : currentShadedIntervalsColumnStartIdxsCount == fullRow.Tiles.Count
                            ? fullRow.Tiles[currentShadedIntervalsColumnStartIdxsCount - 1].Tile.ExtentIS.Right
                            : int.MaxValue;
                }

                shadedIntervalsXIS.Add(currentRegularInterval);
                currentDemarcatedHasShaded |= currentDemarcated.IntersectsWithOpen(currentRegularInterval);
            }

            if (currentDemarcated.Width >= minShadedIntervalWidthIS || currentDemarcatedHasShaded)
                demarcatedIntervalsXIS.Add(currentDemarcated);
        }
        else
        { // Add exceptional intervals that are visible
            // Must be ascending by Start, since the loop stops at the first interval that begins
            // at or past the render extent. In this branch every kept interval is also a
            // demarcated interval.
            foreach (var interval in profile.exceptionalLargeShadedIntervalsXIS)
            {
                if (interval.Start >= renderX.Finish) break;
                if (interval.Finish > renderX.Start && interval.Width >= minShadedIntervalWidthIS)
                {
                    while (interval.Finish > currentTileRight)
                    {
                        shadedIntervalsColumnStartIdxs.Add(shadedIntervalsXIS.Count);
                        ++currentShadedIntervalsColumnStartIdxsCount;
                        currentTileRight = currentShadedIntervalsColumnStartIdxsCount < fullRow.Tiles.Count
                            ? fullRow.Tiles[currentShadedIntervalsColumnStartIdxsCount].Tile.ExtentIS.Left
                            : currentShadedIntervalsColumnStartIdxsCount == fullRow.Tiles.Count
                                ? fullRow.Tiles[currentShadedIntervalsColumnStartIdxsCount - 1].Tile.ExtentIS.Right
                                : int.MaxValue;
                    }

                    shadedIntervalsXIS.Add(interval);
                    demarcatedIntervalsXIS.Add(interval);
                }
            }
        }

        // Columns that no interval reached get the index of the last interval. That index is -1
        // when nothing was emitted.
        for (var i = currentShadedIntervalsColumnStartIdxsCount; i < fullRow.Tiles.Count; i++)
            shadedIntervalsColumnStartIdxs.Add(shadedIntervalsXIS.Count - 1);

        // Leaves the caller's buffer empty for the next profile.
        culledDemarcatedIntervalsIS.Clear();
    }

    public readonly record struct LaneGeometry(
        int StartYTS,
        int FinishYTS,
        LaneShadingGeometry ShadingGeometry);

    public class CriticalityGeometryBuffers
    {
        public List<IntCoordinateInterval> CriticalIntervalsXRS = new();
        public List<IntCoordinateInterval> NearCriticalIntervalsXRS = new();

        public void Clear()
        {
            CriticalIntervalsXRS.Clear();
            NearCriticalIntervalsXRS.Clear();
        }
    }

    internal readonly record struct ForecastCriticalityStipsParams(
        RenderRequest request,
        IntRect barExtentRS,
        bool isSummaryGhost);

    internal static void computeForecastCriticalityStrips(
        List<CriticalInterval> forecastCriticalIntervals,
        CriticalityGeometryBuffers buffers,
        ForecastCriticalityStipsParams computeParams,
        List<TileGeometry> tileGeometryByTileId)
    {
        var request = computeParams.request;
        var ISToRS = computeParams.request.ISToRS;
        var RSToIS = computeParams.request.RSToIS;
        var barExtentRS = computeParams.barExtentRS;
        var isSummaryGhost = computeParams.isSummaryGhost;

        const int minIntervalSizeRS = 3;
        // Three render pixels converted to an IS width and rounded up.
        var minIntervalSize = (int)Math.Ceiling(RSToIS.Transform(new Vector(minIntervalSizeRS, 0)).X);

        var startingIdx = 0;
        var intervalStart = -1;
        var intervalFinish = -1;
        var userColorsIdx = false;
        // Input must be ordered by Start, since the emitted lists are binary searched per column.
        // Runs separated by gaps below minIntervalSize are bridged into one. A run is emitted once
        // it is at least minIntervalSize wide, or when the next gap is wide enough. intervalFinish
        // == -1 means no run is open. Example: at 2.5 IS units per render pixel, minIntervalSize
        // is 8, and [0,2], [4,5], [20,30] give [0,5] (gap 2 bridged, gap 15 closes it) and
        // [20,30].
        while (startingIdx < forecastCriticalIntervals.Count)
        {
            var currentInterval = forecastCriticalIntervals[startingIdx];
            if (intervalFinish == -1)
            {
                intervalStart = currentInterval.Start;
                intervalFinish = currentInterval.Finish;
                userColorsIdx = currentInterval.IsNearCritical;
            }
            else
            {
                // A wide enough gap emits the open run whatever its width, so narrow isolated
                // intervals still appear.
                if (currentInterval.Start - intervalFinish >= minIntervalSize)
                {
                    var transformedIntervals = IntervalHelpers.TransformAsX(
                        ISToRS,
                        new CoordinateInterval(intervalStart, intervalFinish)).Truncate();
                    if (userColorsIdx)
                        buffers.NearCriticalIntervalsXRS.Add(transformedIntervals);
                    else
                        buffers.CriticalIntervalsXRS.Add(transformedIntervals);
                    intervalStart = currentInterval.Start;
                    intervalFinish = currentInterval.Finish;
                    userColorsIdx = currentInterval.IsNearCritical;
                }
                else
                {
                    intervalFinish = currentInterval.Finish;
                    // A merged run is near-critical only if every part of it is. Any critical part
                    // makes the whole run critical.
                    userColorsIdx = userColorsIdx && currentInterval.IsNearCritical;
                    if ((intervalFinish - intervalStart) >= minIntervalSize)
                    {
                        var transformedIntervals = IntervalHelpers.TransformAsX(
                            ISToRS,
                            new CoordinateInterval(intervalStart, intervalFinish)).Truncate();
                        if (userColorsIdx)
                            buffers.NearCriticalIntervalsXRS.Add(transformedIntervals);
                        else
                            buffers.CriticalIntervalsXRS.Add(transformedIntervals);
                        intervalStart = intervalFinish = -1;
                        userColorsIdx = false;
                    }
                }
            }

            ++startingIdx;
        }

        // Emit the run still open at the end.
        if (intervalFinish != -1)
        {
            var transformedIntervals = IntervalHelpers.TransformAsX(
                ISToRS,
                new CoordinateInterval(intervalStart, intervalFinish)).Truncate();
            if (userColorsIdx)
                buffers.NearCriticalIntervalsXRS.Add(transformedIntervals);
            else
                buffers.CriticalIntervalsXRS.Add(transformedIntervals);
        }

        // render clipping
        var barIntervalXRS = barExtentRS.IntervalX;
        var barIntervalYRS = barExtentRS.IntervalY;
        foreach (var tileCol in request.TileColumns)
        {
            if (tileCol.IntervalXRS.IntersectsWith(barIntervalXRS))
            {
                var criticalIntervalsXRS = CollectionsMarshal.AsSpan(buffers.CriticalIntervalsXRS);
                // minIdx is the first interval finishing after the column start, and maxIdx is the
                // last one starting before the column end. If either search finds nothing, the
                // range is empty.
                var minIdx = IndexOfBinarySearch(criticalIntervalsXRS, interval => interval.Finish > tileCol.IntervalXRS.Start);
                var maxIdx = LastIndexOfBinarySearch(criticalIntervalsXRS, interval => interval.Start < tileCol.IntervalXRS.Finish);
                var limits = minIdx < 0 || maxIdx < 0 ? IntCoordinateInterval.Empty : new IntCoordinateInterval(minIdx, maxIdx);
                var nearCriticalIntervalsXRS = CollectionsMarshal.AsSpan(buffers.NearCriticalIntervalsXRS);
                var nearMinIdx = IndexOfBinarySearch(nearCriticalIntervalsXRS, interval => interval.Finish > tileCol.IntervalXRS.Start);
                var nearMaxIdx = LastIndexOfBinarySearch(nearCriticalIntervalsXRS, interval => interval.Start < tileCol.IntervalXRS.Finish);
                var nearLimits = nearMinIdx < 0 || nearMaxIdx < 0 ? IntCoordinateInterval.Empty : new IntCoordinateInterval(nearMinIdx, nearMaxIdx);

                if (!limits.IsEmpty || !nearLimits.IsEmpty)
                    foreach (var tile in tileCol.Tiles)
                        if (tile.Tile.ExtentRS.IntervalY.IntersectsWith(barIntervalYRS))
                        {
                            // The strip keeps a reference to the shared buffers plus index ranges,
                            // not a copy. The buffers must therefore stay unchanged until the
                            // tiles are drawn. One strip is added for each tile in the column that
                            // the bar overlaps vertically.
                            var strip = new CriticalityStrip(
                                barIntervalYRS, buffers, limits, nearLimits, isSummaryGhost);
                            tileGeometryByTileId[tile.Tile.Resources.Id].CriticalityStrips.Add(strip);
                        }
            }
        }
    }

    /// <summary>
    /// CriticalIndices and NearCriticalIndices are inclusive index ranges into the Buffers lists.
    /// They are valid only until ReturnToPools clears those lists.
    /// </summary>
    public readonly struct CriticalityStrip
    {
        public readonly IntInterval ExtentYRS;
        public readonly CriticalityGeometryBuffers Buffers;
        public readonly IntCoordinateInterval CriticalIndices;
        public readonly IntCoordinateInterval NearCriticalIndices;
        public readonly bool IsGhost;

        public CriticalityStrip(
            IntInterval extentYRS,
            CriticalityGeometryBuffers buffers,
            IntCoordinateInterval criticalIndices,
            IntCoordinateInterval nearCriticalIndices,
            bool isGhost)
        {
            ExtentYRS = extentYRS;
            Buffers = buffers;
            CriticalIndices = criticalIndices;
            NearCriticalIndices = nearCriticalIndices;
            IsGhost = isGhost;
        }
    }

    /// <summary>
    /// Index ranges into pooled buffers, valid only until ReturnToPools.
    /// </summary>
    public readonly struct ActivityHistoryStrip
    {
        public readonly IntInterval ExtentYRS;
        public readonly List<ActivityTimelineInterval> IntervalsBuffer;
        public readonly IntCoordinateInterval IntervalsIndices;
        public readonly List<ActivityTimelineInstant> InstantsBuffer;
        public readonly IntCoordinateInterval InstantsIndices;
        public readonly bool IsGhost;

        public ActivityHistoryStrip(
            IntInterval extentYRS,
            List<ActivityTimelineInterval> intervalsBuffer,
            IntCoordinateInterval intervalsIndices,
            List<ActivityTimelineInstant> instantsBuffer,
            IntCoordinateInterval instantsIndices,
            bool isGhost)
        {
            ExtentYRS = extentYRS;
            IntervalsBuffer = intervalsBuffer;
            IntervalsIndices = intervalsIndices;
            InstantsBuffer = instantsBuffer;
            InstantsIndices = instantsIndices;
            IsGhost = isGhost;
        }
    }

    public readonly record struct Nub(
        IntRect rect,
        bool isForecast,
        BarShade shade,
        bool isDown,
        LinkStyle maxLinkStyle,
        bool isOffset);

    public readonly record struct ActivityForecastGeometry(
        IntRect rect,
        BarShade shade,
        bool isPhatom,
        bool isDrivingTarget,
        bool isSplit);

    public readonly record struct MilestoneForecastGeometry(
        IntRect rect,
        BarShade shade,
        bool isPhatom,
        bool isDrivingTarget);

    public readonly record struct SummaryGeometry(
        IntRect rect,
        bool isDoubleBounder,
        bool isGhost);

    public class TileGeometry
    {
        public IntInterval CurrentInterval = IntInterval.Empty;
        public int? CurrentInstant = null;

        public List<LaneGeometry> Lanes = new();
        public List<CriticalityStrip> CriticalityStrips = new();
        public List<ActivityHistoryStrip> HistoryStrips = new();
        public List<IntInterval> HighlightedRows = new();
        public List<(IntRect, bool)> ActualRects = new();
        public List<SummaryGeometry> ActualSummaryRects = new();
        public List<ActivityForecastGeometry> ForecastRects = new();
        public List<SummaryGeometry> ForecastSummaryRects = new();
        public List<(IntRect, bool)> ActualDiamonds = new();
        public List<MilestoneForecastGeometry> ForecastDiamonds = new();
        public List<IntRect> FutureActualStarts = new();
        public List<IntRect> FutureActualFinishes = new();
        public List<(IntPoint, string, LabelShade)> LabelStrings = new();
        public List<Nub> Nubs = new();
        public List<(IntPoint, IntPoint)> NubOffsetLines = new();
        private List<(IntPoint, IntPoint)> InactiveDottedHorizontalLines = new();
        private List<(IntPoint, IntPoint)> InactiveDottedVerticalLines = new();
        private List<(IntPoint, IntPoint)> InactiveDottedArrowTailLinesLeft = new();
        private List<(IntPoint, IntPoint)> InactiveDottedArrowTailLinesRight = new();
        private List<(IntPoint, ArrowheadType)> InactiveDottedLeftArrowheads = new();
        private List<(IntPoint, ArrowheadType)> InactiveDottedRightArrowheads = new();
        private List<(IntPoint, IntPoint)> DottedHorizontalLines = new();
        private List<(IntPoint, IntPoint)> DottedVerticalLines = new();
        private List<(IntPoint, IntPoint)> DottedArrowTailLinesLeft = new();
        private List<(IntPoint, IntPoint)> DottedArrowTailLinesRight = new();
        private List<(IntPoint, ArrowheadType)> DottedLeftArrowheads = new();
        private List<(IntPoint, ArrowheadType)> DottedRightArrowheads = new();
        private List<(IntPoint, IntPoint)> LightHorizontalLines = new();
        private List<(IntPoint, IntPoint)> LightVerticalLines = new();
        private List<(IntPoint, IntPoint)> LightArrowTailLinesLeft = new();
        private List<(IntPoint, IntPoint)> LightArrowTailLinesRight = new();
        private List<(IntPoint, ArrowheadType)> LightLeftArrowheads = new();
        private List<(IntPoint, ArrowheadType)> LightRightArrowheads = new();
        private List<(IntPoint, IntPoint)> DarkHorizontalLines = new();
        private List<(IntPoint, IntPoint)> DarkVerticalLines = new();
        private List<(IntPoint, IntPoint)> DarkArrowTailLinesLeft = new();
        private List<(IntPoint, IntPoint)> DarkArrowTailLinesRight = new();
        private List<(IntPoint, ArrowheadType)> DarkLeftArrowheads = new();
        private List<(IntPoint, ArrowheadType)> DarkRightArrowheads = new();

        /// <summary>
        /// Any LinkStyle other than Dark, Light and Dotted falls into the inactive dotted lists.
        /// </summary>
        public List<(IntPoint, IntPoint)> HorizontalLines(LinkStyle style) => style switch
        {
            LinkStyle.Dark => DarkHorizontalLines,
            LinkStyle.Light => LightHorizontalLines,
            LinkStyle.Dotted => DottedHorizontalLines,
            _ => InactiveDottedHorizontalLines
        };

        public List<(IntPoint, IntPoint)> VerticalLines(LinkStyle style) => style switch
        {
            LinkStyle.Dark => DarkVerticalLines,
            LinkStyle.Light => LightVerticalLines,
            LinkStyle.Dotted => DottedVerticalLines,
            _ => InactiveDottedVerticalLines
        };

        public List<(IntPoint, IntPoint)> ArrowTailLinesLeft(LinkStyle style) => style switch
        {
            LinkStyle.Dark => DarkArrowTailLinesLeft,
            LinkStyle.Light => LightArrowTailLinesLeft,
            LinkStyle.Dotted => DottedArrowTailLinesLeft,
            _ => InactiveDottedArrowTailLinesLeft
        };

        public List<(IntPoint, IntPoint)> ArrowTailLinesRight(LinkStyle style) => style switch
        {
            LinkStyle.Dark => DarkArrowTailLinesRight,
            LinkStyle.Light => LightArrowTailLinesRight,
            LinkStyle.Dotted => DottedArrowTailLinesRight,
            _ => InactiveDottedArrowTailLinesRight
        };

        public List<(IntPoint, ArrowheadType)> LeftArrowheads(LinkStyle style) => style switch
        {
            LinkStyle.Dark => DarkLeftArrowheads,
            LinkStyle.Light => LightLeftArrowheads,
            LinkStyle.Dotted => DottedLeftArrowheads,
            _ => InactiveDottedLeftArrowheads
        };

        public List<(IntPoint, ArrowheadType)> RightArrowheads(LinkStyle style) => style switch
        {
            LinkStyle.Dark => DarkRightArrowheads,
            LinkStyle.Light => LightRightArrowheads,
            LinkStyle.Dotted => DottedRightArrowheads,
            _ => InactiveDottedRightArrowheads
        };

        /// <summary>
        /// Instances are pooled, so every list, including the private link lists, must be cleared
        /// here. Otherwise shapes leak into the next render.
        /// </summary>
        public void Clear()
        {
            Lanes.Clear();
            CriticalityStrips.Clear();
            HistoryStrips.Clear();
            CurrentInterval = IntInterval.Empty;
            CurrentInstant = null;
            HighlightedRows.Clear();
            ActualRects.Clear();
            ActualSummaryRects.Clear();
            ForecastRects.Clear();
            ForecastSummaryRects.Clear();
            ActualDiamonds.Clear();
            ForecastDiamonds.Clear();
            FutureActualStarts.Clear();
            FutureActualFinishes.Clear();
            LabelStrings.Clear();
            Nubs.Clear();
            NubOffsetLines.Clear();
            InactiveDottedHorizontalLines.Clear();
            InactiveDottedVerticalLines.Clear();
            InactiveDottedArrowTailLinesLeft.Clear();
            InactiveDottedArrowTailLinesRight.Clear();
            InactiveDottedLeftArrowheads.Clear();
            InactiveDottedRightArrowheads.Clear();
            DottedHorizontalLines.Clear();
            DottedVerticalLines.Clear();
            DottedArrowTailLinesLeft.Clear();
            DottedArrowTailLinesRight.Clear();
            DottedLeftArrowheads.Clear();
            DottedRightArrowheads.Clear();
            LightHorizontalLines.Clear();
            LightVerticalLines.Clear();
            LightArrowTailLinesLeft.Clear();
            LightArrowTailLinesRight.Clear();
            LightLeftArrowheads.Clear();
            LightRightArrowheads.Clear();
            DarkHorizontalLines.Clear();
            DarkVerticalLines.Clear();
            DarkArrowTailLinesLeft.Clear();
            DarkArrowTailLinesRight.Clear();
            DarkLeftArrowheads.Clear();
            DarkRightArrowheads.Clear();
        }
    }

    public class ComputeTileGeometryArgs
    {
        public DateTime BaseDate { get; set; }
        public int? HighlightedRowId { get; set; }
        public CoordinateInterval CurrentInterval { get; set; }
        public double CurrentInstant { get; set; }
        public LaneShadingProfile[] LaneShadingProfiles { get; set; }
        public int TopLaneIS { get; set; }
        public int BottomLaneIS { get; set; }
        public int RegionTopLaneIS { get; set; }
        public int RegionBottomLaneIS { get; set; }
        public int FullRowIndex { get; set; }
        public readonly List<int> RegionRowIds = new();
        public readonly List<RowGeometry> RegionRowGeometry = new();
        public readonly List<bool> RegionRowsAreCollapsed = new();
        public readonly Dictionary<int, IntRect> RegionBarExtentsRS = new();
        public readonly List<GridRenderTile> CollidedTiles = new();
        public readonly Dictionary<int, int> VisibleIncomingStartLinksCounters = new();
        public readonly Dictionary<int, int> VisibleIncomingFinishLinksCounters = new();
        public readonly Dictionary<int, int> CulledOutgoingStartLinksCounters = new();
        public readonly Dictionary<int, int> CulledOutgoingFinishLinksCounters = new();
        public readonly List<CoordinateInterval> CulledDemarcatedIntervalsIS = new();

        public readonly Stack<TileGeometry> TileGeometryPool = new();
        public readonly List<TileGeometry> TileGeometryByTileId = new();

        public readonly Stack<LaneShadingGeometry> LaneShadingGeometryPool = new();
        public readonly Dictionary<int, LaneShadingGeometry> LaneShadingGeometryByProfileIdx = new();

        public readonly Stack<CriticalityGeometryBuffers> CriticalityGeometryBuffersPool = new();
        public readonly List<CriticalityGeometryBuffers> ActiveCriticalityGeometryBuffers = new();

        public readonly Stack<List<ActivityTimelineInterval>> ActivityTimelineIntervalBufferPool = new();
        public readonly List<List<ActivityTimelineInterval>> ActiveActivityTimelineIntervalBuffers = new();

        public readonly Stack<List<ActivityTimelineInstant>> ActivityTimelineInstantBufferPool = new();
        public readonly List<List<ActivityTimelineInstant>> ActiveActivityTimelineInstantBuffers = new();

        public void InitTileGeometryForRequest(RenderRequest request)
        {
            foreach (var row in request.TileRows)
                foreach (var tile in row.Tiles)
                {
                    var tileId = tile.Tile.Resources.Id;
                    // Tile ids index this list directly, so they must be non-negative. Gaps stay
                    // null and are skipped when returning to pools.
                    for (var i = TileGeometryByTileId.Count; i <= tileId; i++)
                        TileGeometryByTileId.Add(null);
                    TileGeometryByTileId[tileId] = TileGeometryPool.Count == 0
                        ? new TileGeometry()
                        : TileGeometryPool.Pop();
                }
        }

        /// <summary>
        /// Clears everything handed out for one request and pushes it back for reuse.
        /// </summary>
        public void ReturnToPools()
        {
            foreach (var geom in TileGeometryByTileId)
                if (geom != null)
                {
                    geom.Clear();
                    TileGeometryPool.Push(geom);
                }

            TileGeometryByTileId.Clear();

            foreach (var geom in LaneShadingGeometryByProfileIdx.Values)
            {
                geom.Clear();
                LaneShadingGeometryPool.Push(geom);
            }

            LaneShadingGeometryByProfileIdx.Clear();

            foreach (var buffer in ActiveCriticalityGeometryBuffers)
            {
                buffer.Clear();
                CriticalityGeometryBuffersPool.Push(buffer);
            }

            ActiveCriticalityGeometryBuffers.Clear();

            foreach (var buffer in ActiveActivityTimelineIntervalBuffers)
            {
                buffer.Clear();
                ActivityTimelineIntervalBufferPool.Push(buffer);
            }

            ActiveActivityTimelineIntervalBuffers.Clear();

            foreach (var buffer in ActiveActivityTimelineInstantBuffers)
            {
                buffer.Clear();
                ActivityTimelineInstantBufferPool.Push(buffer);
            }

            ActiveActivityTimelineInstantBuffers.Clear();
        }
    }

    internal readonly record struct HistoryStipsParams(
        RenderRequest request,
        IntRect barExtentRS,
        bool isSummaryGhost,
        double historyArrowWidthIS,
        double minShadedIntervalWidthIS);

    /// <summary>
    /// The span must hold at least four entries.
    /// </summary>
    internal static void clearHistoryIntervalRanges(Span<IntCoordinateInterval> historyIntervalCurrentRanges)
    {
        historyIntervalCurrentRanges[0] = IntCoordinateInterval.Empty;
        historyIntervalCurrentRanges[1] = IntCoordinateInterval.Empty;
        historyIntervalCurrentRanges[2] = IntCoordinateInterval.Empty;
        historyIntervalCurrentRanges[3] = IntCoordinateInterval.Empty;
    }

    internal static ActivityTimelineInterval createHistoryInterval(
        IntCoordinateInterval interval,
        ActivityEventType mergeState,
        int level)
    {
        // Levels 2 and 3 mark near-critical and critical. Any level outside 0 to 3 throws.
        var relCriticality = level switch
        {
            0 => ActivityEventCriticality.None,
            1 => ActivityEventCriticality.None,
            2 => ActivityEventCriticality.Near,
            3 => ActivityEventCriticality.Critical,
            var _ => throw new ArgumentOutOfRangeException()
        };
        // Level 0 is always an actual interval, regardless of mergeState.
        var type = level == 0 ? ActivityEventType.ActivityActual : mergeState;
        return ActivityTimelineInterval.Create(
            interval.Start, interval.Finish, type, relCriticality);
    }
}
