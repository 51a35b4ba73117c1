/*
 * Turns one tiled render request of a Gantt chart into per-tile drawing lists and passes them to
 * GanttControlRendering.DrawTiles. Render copies controller state and the region's row ids, row
 * geometry and collapse flags into one shared static ComputeTileGeometryArgs. ComputeTileGeometry
 * then maps IS coordinates to RS and adds lanes, bars, labels, criticality and history strips,
 * links and nubs to the TileGeometry of every tile each shape collides with. Lane shading is
 * computed at most once per profile per request. Geometry objects and buffers come from pools in
 * the args and go back after drawing, so each request must run init, compute, draw and return in
 * that order, and calls to Render must not overlap.
 */
using Controls;
using Zenbera.Shared;
using Controls;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using static Zenbera.Views.TiledRenderControl;
using static Zenbera.Cs.DataProcessing;
namespace Zenbera.Views;

public static partial class GanttControlGeometry
{
    /// <summary>
    /// The single args instance used by every Render call; its pools and scratch lists persist
    /// between requests so their allocations are reused.
    /// </summary>
    private static readonly ComputeTileGeometryArgs computeArgs = new();

    /// <summary>
    /// Supplies the per-request state that Render copies into the args before computing geometry.
    /// </summary>
    public interface IGanttGeometryController
    {
        /// <summary>
        /// Null means no row is highlighted; it is compared with each region row's rowId.
        /// </summary>
        int? HighlightedRowId { get; }
        /// <summary>
        /// An empty interval means no current interval is drawn.
        /// </summary>
        CoordinateInterval CurrentInterval { get; }
        /// <summary>
        /// NaN means no current instant is drawn.
        /// </summary>
        double CurrentInstant { get; }
        DateTime BaseDate { get; }
        /// <summary>
        /// Indexed by a row's laneShadingProfileIdx; a null array or an out-of-range index falls
        /// back to the empty profile.
        /// </summary>
        LaneShadingProfile[] LaneShadingProfiles { get; }

        /// <summary>
        /// Called with the region's row ids; the result is read by index alongside those ids and
        /// the collapse flags, so entry i must describe the row with id i of the list.
        /// </summary>
        IReadOnlyList<RowGeometry> GetRowGeometry(IReadOnlyList<int> rowIds);
    }

    public interface IGanttGeometryRowsManager
    {
        /// <summary>
        /// Used to clamp lane indices to 0..NumVisibleRows-1; with zero rows the region is empty.
        /// </summary>
        int NumVisibleRows { get; }
        /// <summary>
        /// Called with the region's top and bottom lanes, already clamped to valid rows, and
        /// appends into the caller's list.
        /// </summary>
        void AddVisibleRowIdsToBuffer(List<int> buffer, int minOrderIndex, int maxOrderIndex);
        /// <summary>
        /// Queried once for each region row id, in the same order, to fill the collapse flags.
        /// </summary>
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
        // Taken from the static field, so every request reuses the same pools and scratch lists.
        var args = computeArgs;
        // Runs before anything else: every requested tile needs a TileGeometry, even when there
        // are no tile rows, because DrawTiles receives the list regardless.
        args.InitTileGeometryForRequest(request);

        // With no tile rows nothing is computed, but drawing and returning to pools still run.
        if (request.TileRows.Count > 0)
        {
            var numRows = rowsManager.NumVisibleRows;

            // The extent of OUR content. This does not include area reserved for
            // highlight, selection and focus in the Gantt Control's WPF layer.
            var realTopLaneIS = Math.Max(0, (int)Math.Floor(request.TileRows[0].Tiles[0].Tile.ExtentIS.Top));
            // Example: tile rows covering IS y 3.5 to 12.2 with 10 visible rows give lanes 3 and
            // min(9, 12) = 9.
            var realBotLaneIS = Math.Min(numRows - 1, (int)Math.Floor(request.TileRows[^1].Tiles[0].Tile.ExtentIS.Bottom));

            // This includes space needed, for highlighted rows, selected rows and
            // focused rows to highlight or render a border. Since this is because of
            // WPF layer stuff, we need to overdraw into our canvas to draw highlight etc
            // in the right position.
            var lanesInOneExtent = (int)Math.Ceiling(request.ViewportIS.Height);
            // Example: a viewport 8.3 lanes tall gives 9 extra lanes; top lane 3 becomes max(0,
            // -6) = 0 and bottom lane 9 becomes min(9, 18) = 9.
            var topLaneIS = Math.Max(0, realTopLaneIS - lanesInOneExtent);
            var bottomLaneIS = Math.Min(numRows - 1, realBotLaneIS + lanesInOneExtent);

            args.BaseDate = controller.BaseDate;
            args.HighlightedRowId = controller.HighlightedRowId;
            args.CurrentInterval = controller.CurrentInterval;
            args.CurrentInstant = controller.CurrentInstant;
            args.LaneShadingProfiles = controller.LaneShadingProfiles;
            // TopLaneIS and BottomLaneIS bound the lanes given to tiles, while the Region values
            // bound the wider set of rows fetched, whose bars can still be link ends.
            args.TopLaneIS = realTopLaneIS;
            args.BottomLaneIS = realBotLaneIS;
            args.RegionTopLaneIS = topLaneIS;
            args.RegionBottomLaneIS = bottomLaneIS;

            // The buffer is reused across requests, so it is emptied before the rows manager
            // appends to it.
            args.RegionRowIds.Clear();
            // With zero rows, bottomLaneIS is -1 and the region stays empty.
            if (topLaneIS <= bottomLaneIS)
                rowsManager.AddVisibleRowIdsToBuffer(args.RegionRowIds, topLaneIS, bottomLaneIS);
            // Called even when the id list is empty.
            var rowGeom = controller.GetRowGeometry(args.RegionRowIds);
            args.RegionRowGeometry.Clear();
            // Copied into the args list, which ComputeTileGeometry reads by the same index as
            // RegionRowIds.
            args.RegionRowGeometry.AddRange(rowGeom);

            // One flag per region row id, in the same order, so index i of all three region lists
            // refers to one row.
            var rowsAreCollapsed = args.RegionRowsAreCollapsed;
            rowsAreCollapsed.Clear();
            foreach (var id in args.RegionRowIds)
                rowsAreCollapsed.Add(rowsManager.GetIsCollapsed(id));

            // Fills the TileGeometry of each requested tile from the prepared args.
            ComputeTileGeometry(args, request);
        }

        // Drawing reads the TileGeometry lists, which hold references into pooled buffers, so it
        // must finish before those are returned.
        GanttControlRendering.DrawTiles(
            request, args.TileGeometryByTileId, dpiScale,
            showBarHistory, showExceptionLines);
        // Clears every TileGeometry, shading geometry and strip buffer and pushes them back to
        // their pools; it must come after drawing.
        args.ReturnToPools();
    }

    /// <summary>
    /// Height in RS pixels of the mark drawn below a bar end for links to culled rows.
    /// </summary>
    internal const int NubHeightRS = 4;
    internal const int NubWidthRS = 1;
    /// <summary>
    /// Nub width used when the strongest culled link at that end is Dark.
    /// </summary>
    internal const int NubThickWidthRS = 2;
    /// <summary>
    /// Used as a horizontal shift of the nub along the bar, in RS pixels.
    /// </summary>
    internal const int NubOverlapY = 6;
    internal const int LinkFinishLineThreshold = 3;
    /// <summary>
    /// Fraction of a lane left empty above and below a bar; with a 20-pixel lane this is 4 pixels.
    /// </summary>
    internal const double BarMarginYIS = 0.2d;
    /// <summary>
    /// Equals 0.6 of a lane; with a 20-pixel lane the bar is 12 pixels tall.
    /// </summary>
    internal const double BarHeightIS = 1 - 2 * BarMarginYIS;
    internal const int ArrowheadApproachMargin = 3;
    /// <summary>
    /// Equals 6; a link turns at least this far plus an arrowhead width beyond the bar end it
    /// points at.
    /// </summary>
    public const int MinArrowApproachWidth = ArrowheadApproachMargin * 2;
    internal const int ArrowheadWidth = 6;
    internal const int ArrowHeadHeight = 7;
    internal const int ArrowHeadCenterYOffset = ArrowHeadHeight;
    internal const int HighlightThickness = 2;

    /// <summary>
    /// Normal marks links between two region bars, IncomingExternal an external predecessor, and
    /// OutgoingExternal a link with no successor row.
    /// </summary>
    public enum ArrowheadType : byte { Normal, IncomingExternal, OutgoingExternal }

    /// <summary>
    /// Chosen from the row's BarShade; any shade other than Dark or Medium maps to Light.
    /// </summary>
    public enum LabelShade : byte { Light, Medium, Dark }

    /// <summary>
    /// Shading for one lane shading profile over the request's render extent, shared by every lane
    /// that uses that profile and recycled through a pool.
    /// </summary>
    public class LaneShadingGeometry
    {
        /// <summary>
        /// -1 marks the empty profile and a cleared instance.
        /// </summary>
        public int ProfileId = -1;
        /// <summary>
        /// Shaded intervals in IS minutes, in increasing order, with adjacent ones merged and any
        /// narrower than one render pixel dropped.
        /// </summary>
        public readonly List<CoordinateInterval> ShadedIntervalsXIS = new();
        /// <summary>
        /// The X coordinate of the first tile column, so the column start indices can be matched to
        /// tiles.
        /// </summary>
        public int? FirstColumnTileXCoordinate = null;
        /// <summary>
        /// Entry k is the index of the first shaded interval whose finish passes the left edge of
        /// column k; columns that no interval reaches point at the last interval, or -1 when none
        /// were kept.
        /// </summary>
        public readonly List<int> ShadedIntervalsColumnStartIdxs = new();
        /// <summary>
        /// Runs of exceptional days, or large intervals in the coarse mode, kept in increasing
        /// order.
        /// </summary>
        public readonly List<CoordinateInterval> DemarcatedIntervalsXIS = new();
        /// <summary>
        /// Default colours that Clear restores, so a pooled instance matches a new one.
        /// </summary>
        public int BackgroundColor = unchecked((int)0xFFFBFBFB);
        public int CurrentIntervalBackgroundColor = unchecked((int)0xFFF9F7EE);
        public int ActualShadedRegionColor = unchecked((int)0xFFEFEFEF);
        public int ForecastShadedRegionColor = unchecked((int)0xFFEFF1EF);
        public int CurrentIntervalForecastShadedRegionColor = unchecked((int)0xFFEBE9E0);

        /// <summary>
        /// Resets every field to its initial value before the instance goes back to the pool.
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

    /// <summary>
    /// Values computed once per request by getLaneShadingParams and shared by every profile's
    /// computation.
    /// </summary>
    internal record LaneShadingParams(
        CoordinateInterval renderExtentXIS,
        double dayWidthRS,
        int firstColumnTileXCoordinate,
        int numColumns,
        DateTime firstRenderExtentDay,
        int firstRenderExtentDayStartXIS,
        double minShadedIntervalWidthIS);

    /// <summary>
    /// Fills one LaneShadingGeometry for a profile. When a day is wider than 4 RS pixels, it walks
    /// the render extent one day at a time, with one extra day on each side, and uses the
    /// exceptional day's intervals where a day has one, or the regular intervals for its weekday.
    /// Touching intervals merge, runs narrower than one pixel are dropped, and column start indices
    /// are recorded as runs are flushed. Runs of exceptional days become demarcated intervals when
    /// wide enough or when they overlap a kept shaded run. At 4 pixels or less per day it keeps the
    /// profile's large exceptional intervals that overlap the extent. The caller's scratch list is
    /// left empty.
    /// </summary>
    internal static void computeProfileGeometry(
        LaneShadingProfile profile,
        LaneShadingParams shadingParams,
        LaneShadingGeometry shadingGeom,
        List<CoordinateInterval> culledDemarcatedIntervalsIS)
    {
        var renderX = shadingParams.renderExtentXIS;
        var dayWidthRS = shadingParams.dayWidthRS;
        var numColumns = shadingParams.numColumns;
        var firstRenderExtentDay = shadingParams.firstRenderExtentDay;
        var firstRenderExtentDayStartXIS = shadingParams.firstRenderExtentDayStartXIS;
        var minShadedIntervalWidthIS = shadingParams.minShadedIntervalWidthIS;

        var shadedIntervalsXIS = shadingGeom.ShadedIntervalsXIS;
        var demarcatedIntervalsXIS = shadingGeom.DemarcatedIntervalsXIS;

        // Set in both modes, so drawing can relate column start indices to tile columns.
        shadingGeom.FirstColumnTileXCoordinate = shadingParams.firstColumnTileXCoordinate;

        // The column boundaries are the left edge of each tile column of the render extent, then
        // its right edge, then int.MaxValue, so the list can get one more entry than there are
        // columns. Tile columns are all one width.
        double columnBoundary(int idx) => idx < numColumns
            ? renderX.Start + idx * (renderX.Width / numColumns)
            : idx == numColumns ? renderX.Finish : int.MaxValue;
        // Counts the column start entries recorded so far; the boundary it points at is the next
        // one a run's finish must pass. Example: an extent of 0 to 3000 with 3 columns has
        // boundaries 0, 1000, 2000, 3000, then int.MaxValue.
        var currentShadedIntervalsColumnStartIdxsCount = 0;
        var currentTileRight = columnBoundary(currentShadedIntervalsColumnStartIdxsCount);
        var shadedIntervalsColumnStartIdxs = shadingGeom.ShadedIntervalsColumnStartIdxs;

        // Wide days: intervals are built day by day; otherwise only large precomputed intervals
        // are used.
        if (dayWidthRS > 4d)
        { // Build regular interval shaded intervals
            // The walk starts one day before the first render day, so the weekday index begins at
            // that earlier day.
            var baseCal = firstRenderExtentDay.AddDays(-1); // So that at i = offset we are at the right day
            // DayOfWeek counts from Sunday as 0, so regularDailyShadedIntervals needs 7 entries in
            // that order, as the empty profile has.
            var idxOfRegularIntervalDay = (int)baseCal.DayOfWeek;

            // IS x values are minutes from the base date, so 1440 is one day; with a first render
            // day starting at 2880 the walk starts at 1440.
            var startOfRenderX = firstRenderExtentDayStartXIS - 1440;
            var exceptionalDaysBaseIdx = 0;
            // Exceptional days are matched by exact day start as the walk advances, so they must
            // be sorted by dayStartXIS and lie on the same 1440-minute grid.
            while (exceptionalDaysBaseIdx < profile.exceptionalDays.Length && profile.exceptionalDays[exceptionalDaysBaseIdx].dayStartXIS < startOfRenderX)
                ++exceptionalDaysBaseIdx;

            // Sentinels: no real interval starts at a finish of double.MinValue, so the first real
            // interval always opens a new run.
            var currentRegularInterval = new CoordinateInterval(double.MinValue, double.MinValue);
            var currentDemarcated = new CoordinateInterval(double.MinValue, double.MinValue);
            // Whether the open demarcated run overlaps a kept shaded run, which keeps it even when
            // it is narrow.
            var currentDemarcatedHasShaded = false;

            // Extends the open run when the interval starts exactly at the run's finish; otherwise
            // it flushes the run if wide enough and opens a new one. Example: 0-60 then 60-120
            // merge into 0-120, and a following 200-260 flushes 0-120.
            void workShadedInterval(CoordinateInterval interval)
            {
                if (interval.Start == currentRegularInterval.Finish)
                    currentRegularInterval = new CoordinateInterval(currentRegularInterval.Start, interval.Finish);
                else
                {
                    // Runs narrower than one render pixel are dropped, but they still replace the
                    // open run below.
                    if (currentRegularInterval.Width >= minShadedIntervalWidthIS)
                    {
                        // Runs that end before the extent start record no column entry, since the
                        // first boundary is the extent's left edge.
                        var limit = currentRegularInterval.Finish;
                        // Each column boundary that this interval's finish passes records the
                        // interval's index as that column's start.
                        while (limit > currentTileRight)
                        {
                            shadedIntervalsColumnStartIdxs.Add(shadedIntervalsXIS.Count);
                            ++currentShadedIntervalsColumnStartIdxsCount;
                            currentTileRight = columnBoundary(currentShadedIntervalsColumnStartIdxsCount);
                        }

                        shadedIntervalsXIS.Add(currentRegularInterval);

                        // A kept shaded run overlapping the open demarcated run keeps that run
                        // when it is later closed.
                        currentDemarcatedHasShaded |= currentDemarcated.IntersectsWithOpen(currentRegularInterval);
                        // Narrow demarcated runs parked earlier are reinstated if this kept shaded
                        // run overlaps them.
                        foreach (var culled in culledDemarcatedIntervalsIS)
                        {
                            if (culled.IntersectsWithOpen(currentRegularInterval))
                            {
                                // Walks back past entries finishing after the culled run's start,
                                // so the insertion keeps the list ordered.
                                var idx = demarcatedIntervalsXIS.Count - 1;
                                while (idx >= 0 &&
                                       demarcatedIntervalsXIS[idx].Finish > culled.Start)
                                    idx--;
                                demarcatedIntervalsXIS.Insert(idx + 1, culled);
                            }
                        }
                    }

                    // Parked runs are checked only against the one run flushed after them, then
                    // dropped.
                    culledDemarcatedIntervalsIS.Clear();
                    currentRegularInterval = interval;
                }
            }

            // Compute system regular intervals
            for (var i = startOfRenderX; i < renderX.Finish + 1440; i += 1440)
            {
                // An exceptional day replaces that day's regular intervals and also extends or
                // starts a demarcated run.
                if (exceptionalDaysBaseIdx < profile.exceptionalDays.Length && profile.exceptionalDays[exceptionalDaysBaseIdx].dayStartXIS == i)
                {
                    // Work demarcated intervals
                    if (i == currentDemarcated.Finish)
                        currentDemarcated = new CoordinateInterval(currentDemarcated.Start, i + 1440);
                    else
                    {
                        // Closing a demarcated run: kept when wide enough or overlapping kept
                        // shading, otherwise parked for one more check.
                        if (currentDemarcated.Width >= minShadedIntervalWidthIS || currentDemarcatedHasShaded)
                            demarcatedIntervalsXIS.Add(currentDemarcated);
                        else
                            culledDemarcatedIntervalsIS.Add(currentDemarcated);
                        // A new demarcated run covers exactly this exceptional day.
                        currentDemarcated = new CoordinateInterval(i, i + 1440);
                        currentDemarcatedHasShaded = false;
                    }

                    // Work shaded intervals
                    foreach (var exceptionalInterval in profile.exceptionalDays[exceptionalDaysBaseIdx].shadedIntervalsXIS)
                        workShadedInterval(exceptionalInterval);
                    // Moves to the next exceptional day only after a match, which relies on their
                    // sorted order.
                    ++exceptionalDaysBaseIdx;
                }
                else
                {
                    // Regular intervals are offsets within a day, shifted here to this day's
                    // start.
                    foreach (var regularInterval in profile.regularDailyShadedIntervals[idxOfRegularIntervalDay])
                        workShadedInterval(IntervalHelpers.OffsetBy(regularInterval, i));
                }

                // The weekday advances every day, exceptional or not, so it stays aligned with the
                // calendar.
                idxOfRegularIntervalDay = (idxOfRegularIntervalDay + 1) % 7;
            }

            // Flushes the last open run after the walk: column entries, the interval, and the
            // overlap flag of the open demarcated run.
            if (currentRegularInterval.Width >= minShadedIntervalWidthIS)
            {
                var limit = currentRegularInterval.Finish;
                while (limit > currentTileRight)
                {
                    shadedIntervalsColumnStartIdxs.Add(shadedIntervalsXIS.Count);
                    ++currentShadedIntervalsColumnStartIdxsCount;
                    currentTileRight = columnBoundary(currentShadedIntervalsColumnStartIdxsCount);
                }

                shadedIntervalsXIS.Add(currentRegularInterval);
                currentDemarcatedHasShaded |= currentDemarcated.IntersectsWithOpen(currentRegularInterval);
            }

            // Closes the last demarcated run with the same rule as during the walk.
            if (currentDemarcated.Width >= minShadedIntervalWidthIS || currentDemarcatedHasShaded)
                demarcatedIntervalsXIS.Add(currentDemarcated);
        }
        else
        { // Add exceptional intervals that are visible
            // Large intervals must be sorted by start, since the loop stops at the first one
            // starting past the extent.
            foreach (var interval in profile.exceptionalLargeShadedIntervalsXIS)
            {
                if (interval.Start >= renderX.Finish) break;
                // Only intervals that reach into the extent and are at least one pixel wide are
                // kept.
                if (interval.Finish > renderX.Start && interval.Width >= minShadedIntervalWidthIS)
                {
                    while (interval.Finish > currentTileRight)
                    {
                        shadedIntervalsColumnStartIdxs.Add(shadedIntervalsXIS.Count);
                        ++currentShadedIntervalsColumnStartIdxsCount;
                        currentTileRight = columnBoundary(currentShadedIntervalsColumnStartIdxsCount);
                    }

                    shadedIntervalsXIS.Add(interval);
                    // In this mode each kept shaded interval is also drawn as a demarcated
                    // interval.
                    demarcatedIntervalsXIS.Add(interval);
                }
            }
        }

        // Example: 3 columns and a single kept interval ending inside column 0 give entries 0, 0,
        // 0; with no kept intervals the entries are -1.
        for (var i = currentShadedIntervalsColumnStartIdxsCount; i < numColumns; i++)
            shadedIntervalsColumnStartIdxs.Add(shadedIntervalsXIS.Count - 1);

        // The scratch list is shared through the args, so it is emptied for the next profile.
        culledDemarcatedIntervalsIS.Clear();
    }

    /// <summary>
    /// A profile with no shaded intervals. It paints the parts of a tile that no row covers.
    /// </summary>
    internal static readonly LaneShadingProfile EmptyLaneShadingProfile = new(
        Enumerable.Repeat(Array.Empty<CoordinateInterval>(), 7).ToArray(),
        Array.Empty<LaneShadingExceptionalDay>(),
        Array.Empty<CoordinateInterval>());

    /// <summary>
    /// The render extent runs from the leftmost to the rightmost tile column of the request, so it
    /// holds the column of every requested tile, and the columns between them that hold none. Days
    /// are counted from baseDate, as IS x values are minutes from it, and the narrowest interval
    /// kept is one render pixel wide.
    /// </summary>
    internal static LaneShadingParams getLaneShadingParams(RenderRequest request, DateTime baseDate)
    {
        // Needs at least one tile column with at least one tile.
        var firstTile = request.TileColumns[0].Tiles[0].Tile;
        var lastTile = request.TileColumns[^1].Tiles[0].Tile;
        var renderExtentXIS = new CoordinateInterval(firstTile.ExtentIS.Left, lastTile.ExtentIS.Right);
        // The calendar day containing the extent's left edge.
        var firstRenderExtentDay = baseDate.AddMinutes(renderExtentXIS.Start).Date;
        // Day width is 1440 minutes times RS pixels per minute; columns are counted from tile X
        // coordinates, both ends included. The day start is minutes from the base date to that
        // midnight: a base date at 06:00 and an extent starting at minute 100 give -360. One RS
        // pixel in IS is the narrowest kept interval.
        return new LaneShadingParams(
            renderExtentXIS,
            1440 * request.ISToRS.M11,
            firstTile.Coordinates.Item1,
            lastTile.Coordinates.Item1 - firstTile.Coordinates.Item1 + 1,
            firstRenderExtentDay,
            (int)Math.Floor((firstRenderExtentDay - baseDate).TotalMinutes),
            request.RSToIS.M11);
    }

    /// <summary>
    /// Each profile is computed once per request. An index outside the profiles gives the empty
    /// profile, under ProfileId -1.
    /// </summary>
    internal static LaneShadingGeometry getLaneShadingGeometry(
        int profileIdx,
        LaneShadingProfile[] profiles,
        LaneShadingParams shadingParams,
        Dictionary<int, LaneShadingGeometry> geometryByProfileIdx,
        Stack<LaneShadingGeometry> pool,
        List<CoordinateInterval> culledDemarcatedIntervalsIS)
    {
        // A null profile array or an index outside it maps to -1, the empty profile.
        if (profiles == null || profileIdx < 0 || profileIdx >= profiles.Length)
            profileIdx = -1;
        // Lanes sharing a profile reuse the geometry already computed for this request.
        if (geometryByProfileIdx.TryGetValue(profileIdx, out var shadingGeom))
            return shadingGeom;
        // Pooled instances were cleared when returned, so they match a new one.
        shadingGeom = pool.Count == 0 ? new LaneShadingGeometry() : pool.Pop();
        computeProfileGeometry(profileIdx < 0 ? EmptyLaneShadingProfile : profiles[profileIdx], shadingParams, shadingGeom, culledDemarcatedIntervalsIS);
        // Set after computing, since computeProfileGeometry does not set it.
        shadingGeom.ProfileId = profileIdx;
        // Registering the instance here is what lets ReturnToPools clear and reclaim it.
        geometryByProfileIdx.Add(profileIdx, shadingGeom);
        return shadingGeom;
    }

    /// <summary>
    /// Lanes are sorted by Y. The parts of the tile above the first lane and below the last get
    /// blank lanes, so that every pixel row is painted and the lane list is never empty.
    /// </summary>
    internal static void fillLaneGaps(List<LaneGeometry> lanes, int tileHeight, LaneShadingGeometry blankShading)
    {
        // A tile crossed by no row lane gets one blank lane over its full height.
        if (lanes.Count == 0)
        {
            lanes.Add(new LaneGeometry(0, tileHeight, blankShading));
            return;
        }
        // Only the areas above the first lane and below the last are filled; gaps between lanes
        // are left as they are.
        if (lanes[0].StartYTS > 0)
            lanes.Insert(0, new LaneGeometry(0, lanes[0].StartYTS, blankShading));
        if (lanes[^1].FinishYTS < tileHeight)
            lanes.Add(new LaneGeometry(lanes[^1].FinishYTS, tileHeight, blankShading));
    }

    /// <summary>
    /// Y range in tile pixels with an exclusive finish, as fillLaneGaps joins lanes end to start.
    /// </summary>
    public readonly record struct LaneGeometry(
        int StartYTS,
        int FinishYTS,
        LaneShadingGeometry ShadingGeometry);

    /// <summary>
    /// Merged criticality runs of one row's forecast bar in RS; every strip of that row refers to
    /// the same instance.
    /// </summary>
    public class CriticalityGeometryBuffers
    {
        /// <summary>
        /// Filled in input order, and searched by binary search per tile column, so the row's
        /// critical intervals must come sorted.
        /// </summary>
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

    /// <summary>
    /// Merges the row's forecast critical intervals into runs at least 3 RS pixels wide and sorts
    /// each run into the critical or near-critical buffer; a run is near-critical only if all its
    /// parts are. A run is emitted as soon as it is wide enough, or when the next interval starts
    /// at least the minimum width after it. Example with a minimum of 3: critical 0-1 and
    /// near-critical 2-3 give one critical run 0-3, and a near-critical 10-20 then forms its own
    /// run. Each tile column crossing the bar gets index ranges into the buffers, and each of its
    /// tiles crossing the bar's Y gets a strip.
    /// </summary>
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
        // Transforming a vector ignores the offset, so this is 3 pixels in IS, rounded up; at 2.5
        // minutes per pixel it is 8.
        var minIntervalSize = (int)Math.Ceiling(RSToIS.Transform(new Vector(minIntervalSizeRS, 0)).X);

        var startingIdx = 0;
        // -1 in intervalFinish marks that no run is open.
        var intervalStart = -1;
        var intervalFinish = -1;
        var userColorsIdx = false;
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
                // A gap of at least the minimum width closes the open run and starts a new one at
                // this interval.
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
                    // The run takes this interval's finish, not the larger of the two finishes.
                    intervalFinish = currentInterval.Finish;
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
                        // A run that has reached the minimum width is emitted at once, and the
                        // next interval opens a new one.
                        intervalStart = intervalFinish = -1;
                        userColorsIdx = false;
                    }
                }
            }

            ++startingIdx;
        }

        // Emits a run still open after the last interval, even if it is narrower than the minimum.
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
        // Clipping per tile column: the searches find the first run finishing after the column's
        // left edge and the last starting before its right edge.
        foreach (var tileCol in request.TileColumns)
        {
            if (tileCol.IntervalXRS.IntersectsWith(barIntervalXRS))
            {
                var criticalIntervalsXRS = CollectionsMarshal.AsSpan(buffers.CriticalIntervalsXRS);
                var minIdx = IndexOfBinarySearch(criticalIntervalsXRS, interval => interval.Finish > tileCol.IntervalXRS.Start);
                var maxIdx = LastIndexOfBinarySearch(criticalIntervalsXRS, interval => interval.Start < tileCol.IntervalXRS.Finish);
                // A negative search result counts as no match, giving an empty range for that
                // buffer.
                var limits = minIdx < 0 || maxIdx < 0 ? IntCoordinateInterval.Empty : new IntCoordinateInterval(minIdx, maxIdx);
                var nearCriticalIntervalsXRS = CollectionsMarshal.AsSpan(buffers.NearCriticalIntervalsXRS);
                var nearMinIdx = IndexOfBinarySearch(nearCriticalIntervalsXRS, interval => interval.Finish > tileCol.IntervalXRS.Start);
                var nearMaxIdx = LastIndexOfBinarySearch(nearCriticalIntervalsXRS, interval => interval.Start < tileCol.IntervalXRS.Finish);
                var nearLimits = nearMinIdx < 0 || nearMaxIdx < 0 ? IntCoordinateInterval.Empty : new IntCoordinateInterval(nearMinIdx, nearMaxIdx);

                // Strips go only to tiles of this column whose Y range crosses the bar.
                if (!limits.IsEmpty || !nearLimits.IsEmpty)
                    foreach (var tile in tileCol.Tiles)
                        if (tile.Tile.ExtentRS.IntervalY.IntersectsWith(barIntervalYRS))
                        {
                            var strip = new CriticalityStrip(
                                barIntervalYRS, buffers, limits, nearLimits, isSummaryGhost);
                            tileGeometryByTileId[tile.Tile.Resources.Id].CriticalityStrips.Add(strip);
                        }
            }
        }
    }

    /// <summary>
    /// Refers to a row's shared buffers plus inclusive index ranges into each one, so a tile reads
    /// only the runs that may reach it.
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
    /// Refers to one row's pooled history buffers with inclusive index ranges covering each whole
    /// buffer, so an empty buffer has the range 0 to -1.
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

    /// <summary>
    /// isDown is always true where nubs are built here; maxLinkStyle is the strongest style among
    /// the end's culled links.
    /// </summary>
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

    /// <summary>
    /// Display list for one tile: filled by ComputeTileGeometry, read by DrawTiles, cleared by
    /// ReturnToPools. Coordinates are RS except Lanes, which are in tile pixels.
    /// </summary>
    public class TileGeometry
    {
        /// <summary>
        /// RS pixel columns with an inclusive finish; empty when there is no current interval.
        /// </summary>
        public IntInterval CurrentInterval = IntInterval.Empty;
        /// <summary>
        /// RS x of the current instant, or null when none.
        /// </summary>
        public int? CurrentInstant = null;

        public List<LaneGeometry> Lanes = new();
        public List<CriticalityStrip> CriticalityStrips = new();
        public List<ActivityHistoryStrip> HistoryStrips = new();
        public List<IntInterval> HighlightedRows = new();
        /// <summary>
        /// Each rect is paired with the row's isPhantom flag; ActualDiamonds uses the same pairing.
        /// </summary>
        public List<(IntRect, bool)> ActualRects = new();
        public List<SummaryGeometry> ActualSummaryRects = new();
        public List<ActivityForecastGeometry> ForecastRects = new();
        public List<SummaryGeometry> ForecastSummaryRects = new();
        public List<(IntRect, bool)> ActualDiamonds = new();
        public List<MilestoneForecastGeometry> ForecastDiamonds = new();
        public List<IntRect> FutureActualStarts = new();
        public List<IntRect> FutureActualFinishes = new();
        /// <summary>
        /// Label position, text and shade.
        /// </summary>
        public List<(IntPoint, string, LabelShade)> LabelStrings = new();
        public List<Nub> Nubs = new();
        public List<(IntPoint, IntPoint)> NubOffsetLines = new();
        /// <summary>
        /// Link lists exist per style and kind, and are reached only through the style accessors
        /// below.
        /// </summary>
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
        /// Any style other than Dark, Light or Dotted selects the InactiveDotted list; the other
        /// accessors follow the same rule.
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
        /// Every list must be emptied here, since pooled instances are reused for later tiles; a
        /// list added to this class needs a line here too.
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

    /// <summary>
    /// Shared state of one request: controller values, the region's rows, scratch collections, and
    /// pools with active lists that ReturnToPools uses to reclaim everything.
    /// </summary>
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
        /// <summary>
        /// RegionRowIds, RegionRowGeometry and RegionRowsAreCollapsed are parallel: index i of each
        /// is the row in lane RegionTopLaneIS + i.
        /// </summary>
        public readonly List<int> RegionRowIds = new();
        public readonly List<RowGeometry> RegionRowGeometry = new();
        public readonly List<bool> RegionRowsAreCollapsed = new();
        /// <summary>
        /// Union of each region row's actual and forecast rects; rows without a bar are absent, and
        /// links to them count as culled.
        /// </summary>
        public readonly Dictionary<int, IntRect> RegionBarExtentsRS = new();
        /// <summary>
        /// Scratch list passed to each collision query and read right after it.
        /// </summary>
        public readonly List<GridRenderTile> CollidedTiles = new();
        /// <summary>
        /// Keyed by row id; only whether a key is present is read, to offset nubs and to decide
        /// which ends get them.
        /// </summary>
        public readonly Dictionary<int, int> VisibleIncomingStartLinksCounters = new();
        public readonly Dictionary<int, int> VisibleIncomingFinishLinksCounters = new();
        public readonly Dictionary<int, int> CulledOutgoingStartLinksCounters = new();
        public readonly Dictionary<int, int> CulledOutgoingFinishLinksCounters = new();
        /// <summary>
        /// Scratch for computeProfileGeometry, emptied after each profile.
        /// </summary>
        public readonly List<CoordinateInterval> CulledDemarcatedIntervalsIS = new();

        /// <summary>
        /// TileGeometryByTileId is indexed directly by tile resource id, with null where a tile is
        /// not in the request.
        /// </summary>
        public readonly Stack<TileGeometry> TileGeometryPool = new();
        public readonly List<TileGeometry> TileGeometryByTileId = new();

        public readonly Stack<LaneShadingGeometry> LaneShadingGeometryPool = new();
        public readonly Dictionary<int, LaneShadingGeometry> LaneShadingGeometryByProfileIdx = new();

        public readonly Stack<CriticalityGeometryBuffers> CriticalityGeometryBuffersPool = new();
        /// <summary>
        /// Buffers handed out during a request are recorded here so ReturnToPools can clear and
        /// reclaim them.
        /// </summary>
        public readonly List<CriticalityGeometryBuffers> ActiveCriticalityGeometryBuffers = new();

        public readonly Stack<List<ActivityTimelineInterval>> ActivityTimelineIntervalBufferPool = new();
        public readonly List<List<ActivityTimelineInterval>> ActiveActivityTimelineIntervalBuffers = new();

        public readonly Stack<List<ActivityTimelineInstant>> ActivityTimelineInstantBufferPool = new();
        public readonly List<List<ActivityTimelineInstant>> ActiveActivityTimelineInstantBuffers = new();

        /// <summary>
        /// Only tiles in TileRows get a geometry; the list grows with nulls up to the largest id.
        /// Example: ids 0 and 5 give a list of 6 with entries 1 to 4 null.
        /// </summary>
        public void InitTileGeometryForRequest(RenderRequest request)
        {
            foreach (var row in request.TileRows)
                foreach (var tile in row.Tiles)
                {
                    var tileId = tile.Tile.Resources.Id;
                    for (var i = TileGeometryByTileId.Count; i <= tileId; i++)
                        TileGeometryByTileId.Add(null);
                    TileGeometryByTileId[tileId] = TileGeometryPool.Count == 0
                        ? new TileGeometry()
                        : TileGeometryPool.Pop();
                }
        }

        /// <summary>
        /// Clears each object before pushing it back, then empties the active lists, so nothing
        /// from this request carries over.
        /// </summary>
        public void ReturnToPools()
        {
            // Null entries are id gaps with no geometry.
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

    /// <summary>
    /// historyArrowWidthIS widens the kept range of instants; minShadedIntervalWidthIS is the
    /// largest gap over which history intervals merge.
    /// </summary>
    internal readonly record struct HistoryStipsParams(
        RenderRequest request,
        IntRect barExtentRS,
        bool isSummaryGhost,
        double historyArrowWidthIS,
        double minShadedIntervalWidthIS);

    /// <summary>
    /// One slot per merge level, all four set to empty.
    /// </summary>
    internal static void clearHistoryIntervalRanges(Span<IntCoordinateInterval> historyIntervalCurrentRanges)
    {
        historyIntervalCurrentRanges[0] = IntCoordinateInterval.Empty;
        historyIntervalCurrentRanges[1] = IntCoordinateInterval.Empty;
        historyIntervalCurrentRanges[2] = IntCoordinateInterval.Empty;
        historyIntervalCurrentRanges[3] = IntCoordinateInterval.Empty;
    }

    /// <summary>
    /// Maps a merge level to a criticality: 0 and 1 give NonCritical, 2 Recovery, 3 Critical, and
    /// any other level throws. Level 0 always gets the ActivityActual type; other levels keep the
    /// type their run began with.
    /// </summary>
    internal static ActivityTimelineInterval createHistoryInterval(
        IntCoordinateInterval interval,
        ActivityEventType mergeState,
        int level)
    {
        var relCriticality = level switch
        {
            0 => ActivityEventCriticality.NonCritical,
            1 => ActivityEventCriticality.NonCritical,
            2 => ActivityEventCriticality.Recovery,
            3 => ActivityEventCriticality.Critical,
            var _ => throw new ArgumentOutOfRangeException()
        };
        var type = level == 0 ? ActivityEventType.ActivityActual : mergeState;
        return ActivityTimelineInterval.Create(
            interval.Start, interval.Finish, type, relCriticality);
    }

    /// <summary>
    /// Turns the region's row geometry into the display lists of the request's tiles, in RS (lanes
    /// in TS). The region row at index i sits in lane RegionTopLaneIS + i, and a lane is one IS
    /// unit tall. Bars are computed first, so that links can find both of their ends; rows outside
    /// the region are culled, and links to them are shown as nubs on the bar end they leave.
    /// </summary>
    internal static void ComputeTileGeometry(ComputeTileGeometryArgs args, RenderRequest request)
    {
        var ISToRS = request.ISToRS;
        var tileGeometryByTileId = args.TileGeometryByTileId;
        // Lanes and bars are whole pixels. Example: an M22 of 20 gives a lane of 20, a margin of 4
        // and a bar height of 12.
        var laneHeightRS = (int)Math.Round(ISToRS.M22);
        var barMarginRS = (int)Math.Round(BarMarginYIS * laneHeightRS);
        var barHeightRS = (int)Math.Round(BarHeightIS * laneHeightRS);
        // Maps IS x to RS with the request's scale and offset: an M11 of 0.05 and an OffsetX of
        // -100 put minute 3000 at pixel 50.
        int xRS(double xIS) => (int)Math.Round(ISToRS.M11 * xIS + ISToRS.OffsetX);
        int laneTopRS(int laneIS) => (int)Math.Round(ISToRS.M22 * laneIS + ISToRS.OffsetY);
        // Adds a shape to every tile its RS rect collides with.
        void addToRect(IntRect rectRS, Action<TileGeometry> add)
        {
            request.GetCollidingTilesRectRS(rectRS, args.CollidedTiles);
            foreach (var tile in args.CollidedTiles)
                add(tileGeometryByTileId[tile.Tile.Resources.Id]);
        }
        // Like addToRect, but the collision test uses a one-pixel-thick horizontal line.
        void addHorizontalLine(IntPoint p1, IntPoint p2, Action<TileGeometry, (IntPoint, IntPoint)> add)
        {
            request.GetCollidingTilesHorizontalLineRS((p1, p2), 1, args.CollidedTiles);
            foreach (var tile in args.CollidedTiles)
                add(tileGeometryByTileId[tile.Tile.Resources.Id], (p1, p2));
        }

        var shadingParams = getLaneShadingParams(request, args.BaseDate);
        // Each profile is computed at most once per request through the cache in the args.
        LaneShadingGeometry shadingFor(int profileIdx) => getLaneShadingGeometry(
            profileIdx, args.LaneShadingProfiles, shadingParams,
            args.LaneShadingGeometryByProfileIdx, args.LaneShadingGeometryPool, args.CulledDemarcatedIntervalsIS);

        // The finish is made inclusive. Example: minutes 1000 to 1060 at 0.05 pixels per minute
        // give pixels 50 to 52.
        var currentIntervalRS = args.CurrentInterval.IsEmpty
            ? IntInterval.Empty
            : new IntInterval(xRS(args.CurrentInterval.Start), xRS(args.CurrentInterval.Finish) - 1);
        // NaN means no current instant.
        var currentInstantRS = double.IsNaN(args.CurrentInstant) ? (int?)null : xRS(args.CurrentInstant);
        var regionRows = args.RegionRowGeometry;

        // Lanes of the rows crossing each tile; the rest of the tile gets blank lanes.
        foreach (var tileRow in request.TileRows)
            foreach (var gridTile in tileRow.Tiles)
            {
                var tile = gridTile.Tile;
                var geom = tileGeometryByTileId[tile.Resources.Id];
                // Every tile receives the same current interval and instant.
                geom.CurrentInterval = currentIntervalRS;
                geom.CurrentInstant = currentInstantRS;
                // Lanes are limited to the real content lanes, so extra region rows above and
                // below get no lanes.
                var firstLane = Math.Max(args.TopLaneIS, (int)Math.Floor(tile.ExtentIS.Top));
                var lastLane = Math.Min(args.BottomLaneIS, (int)Math.Floor(tile.ExtentIS.Bottom));
                for (var lane = firstLane; lane <= lastLane; lane++)
                {
                    var i = lane - args.RegionTopLaneIS;
                    // Lanes with no region row are skipped and end up in fillLaneGaps or as gaps.
                    if (i < 0 || i >= regionRows.Count) continue;
                    // RSToTSOffset converts the RS lane top into this tile's pixel rows.
                    var startYTS = laneTopRS(lane) + tile.RSToTSOffset.Y;
                    geom.Lanes.Add(new LaneGeometry(startYTS, startYTS + laneHeightRS, shadingFor(regionRows[i].laneShadingProfileIdx)));
                }
                // The blank lanes use the empty profile, cached under -1.
                fillLaneGaps(geom.Lanes, tile.TileHeight, shadingFor(-1));
            }

        // These maps are reused across requests, so they are emptied before bars fill them again.
        args.RegionBarExtentsRS.Clear();
        args.VisibleIncomingStartLinksCounters.Clear();
        args.VisibleIncomingFinishLinksCounters.Clear();
        args.CulledOutgoingStartLinksCounters.Clear();
        args.CulledOutgoingFinishLinksCounters.Clear();

        // Bars, labels, criticality and history.
        for (var i = 0; i < regionRows.Count; i++)
        {
            var row = regionRows[i];
            var topRS = laneTopRS(args.RegionTopLaneIS + i);
            // Highlighting runs before the lane-only check, so lane-only rows can be highlighted
            // too; it covers every tile crossing the lane's Y band.
            if (row.rowId == args.HighlightedRowId)
            {
                var highlightYRS = new IntInterval(topRS, topRS + laneHeightRS - 1);
                request.GetCollidingTilesHorizontalRegionRS(highlightYRS, args.CollidedTiles);
                foreach (var tile in args.CollidedTiles)
                    tileGeometryByTileId[tile.Tile.Resources.Id].HighlightedRows.Add(highlightYRS);
            }
            // Lane-only rows get no bar, so they stay out of RegionBarExtentsRS and links to them
            // count as culled.
            if (row.rowType == RowType.LaneOnly) continue;

            var isGhost = row.rowType == RowType.Inactive;
            // A collapsed summary row rolls up the rows folded under it, so it is closed at both
            // ends in the roll-up colour, as a double bounder is.
            var isDoubleBounder = row.isDoubleBounder || args.RegionRowsAreCollapsed[i];
            // Bars start one margin below the lane top: a lane top of 40 with a margin of 4 gives
            // 44.
            var barTopRS = topRS + barMarginRS;
            // Example: a diamond at x 100 with a bar height of 12 becomes a 12-by-12 rect at x 94;
            // a bar is always at least one pixel wide.
            IntRect barRect(IntCoordinateInterval xIS)
            {
                var left = xRS(xIS.Start);
                // A diamond is as wide as it is high, centred on its instant.
                return row.barType == BarType.LeftDiamond
                    ? new IntRect(left - barHeightRS / 2, barTopRS, barHeightRS, barHeightRS)
                    : new IntRect(left, barTopRS, Math.Max(1, xRS(xIS.Finish) - left), barHeightRS);
            }

            // Grows to cover both the actual and the forecast rect.
            IntRect? extentRS = null;
            if (!row.actualXIS.IsEmpty)
            {
                var rect = barRect(row.actualXIS);
                extentRS = rect;
                // Any bar type other than Bar or LeftDiamond is drawn as a summary.
                switch (row.barType)
                {
                    case BarType.Bar:
                        addToRect(rect, geom => geom.ActualRects.Add((rect, row.isPhantom)));
                        break;
                    case BarType.LeftDiamond:
                        addToRect(rect, geom => geom.ActualDiamonds.Add((rect, row.isPhantom)));
                        break;
                    default:
                        addToRect(rect, geom => geom.ActualSummaryRects.Add(new SummaryGeometry(rect, isDoubleBounder, isGhost)));
                        break;
                }
            }

            if (!row.forecastXIS.IsEmpty)
            {
                var rect = barRect(row.forecastXIS);
                extentRS = extentRS?.ExpandToCover(rect) ?? rect;
                switch (row.barType)
                {
                    case BarType.Bar:
                        addToRect(rect, geom => geom.ForecastRects.Add(new ActivityForecastGeometry(rect, row.shade, row.isPhantom, row.isDrivingTarget, row.isSplit)));
                        break;
                    case BarType.LeftDiamond:
                        addToRect(rect, geom => geom.ForecastDiamonds.Add(new MilestoneForecastGeometry(rect, row.shade, row.isPhantom, row.isDrivingTarget)));
                        break;
                    default:
                        addToRect(rect, geom => geom.ForecastSummaryRects.Add(new SummaryGeometry(rect, isDoubleBounder, isGhost)));
                        break;
                }

                // Criticality belongs to the forecast bar only and is clipped to its rect.
                if (row.forecastCriticalIntervals is { Count: > 0 })
                {
                    var buffers = args.CriticalityGeometryBuffersPool.Count == 0 ? new CriticalityGeometryBuffers() : args.CriticalityGeometryBuffersPool.Pop();
                    // Recorded as active so ReturnToPools reclaims it after drawing.
                    args.ActiveCriticalityGeometryBuffers.Add(buffers);
                    computeForecastCriticalityStrips(
                        row.forecastCriticalIntervals, buffers,
                        new ForecastCriticalityStipsParams(request, rect, isGhost),
                        tileGeometryByTileId);
                }
            }

            // Rows with neither bar skip markers, labels and history and get no extent.
            if (extentRS is not IntRect extent) continue;
            args.RegionBarExtentsRS[row.rowId] = extent;

            // Future actual dates are marked by a 2-pixel line a little taller than the bar.
            if (row.futureActualStartXIS is int futureStart)
            {
                // A 2-pixel-wide marker starting at the start x, reaching 2 pixels above and below
                // the bar.
                var marker = new IntRect(xRS(futureStart), barTopRS - 2, 2, barHeightRS + 4);
                addToRect(marker, geom => geom.FutureActualStarts.Add(marker));
            }
            if (row.futureActualFinishXIS is int futureFinish)
            {
                // Ends at the finish x, so the marker lies just inside it.
                var marker = new IntRect(xRS(futureFinish) - 2, barTopRS - 2, 2, barHeightRS + 4);
                addToRect(marker, geom => geom.FutureActualFinishes.Add(marker));
            }

            if (!string.IsNullOrEmpty(row.label))
            {
                // The label starts one arrowhead width past the bar's right edge, beside any
                // arrowhead there.
                var labelPosRS = new IntPoint(extent.Right + ArrowheadWidth, barTopRS);
                var shade = row.shade switch { BarShade.Dark => LabelShade.Dark, BarShade.Medium => LabelShade.Medium, _ => LabelShade.Light };
                // Room for a label of about 50 characters.
                addToRect(new IntRect(labelPosRS.X, labelPosRS.Y, 400, barHeightRS), geom => geom.LabelStrings.Add((labelPosRS, row.label, shade)));
            }

            // History arrow width and merge gap are converted from RS pixels to IS.
            if (row.historyIntervals is { Length: > 0 } || row.historyInstants is { Length: > 0 })
                computeHistoryStrips(row, args, new HistoryStipsParams(
                    request, extent, isGhost,
                    ArrowheadWidth * request.RSToIS.M11,
                    request.RSToIS.M11));
        }

        // Links between bars of the region, and the counters of links whose other end is culled.
        for (var i = 0; i < regionRows.Count; i++)
        {
            var row = regionRows[i];
            // Only rows with links and a bar can start links.
            if (row.links is null || !args.RegionBarExtentsRS.TryGetValue(row.rowId, out var extent)) continue;
            // Links leave and arrive at the vertical middle of a bar.
            var y1 = extent.Top + extent.Height / 2;

            // The external predecessor's arrowhead sits just left of the bar's start, always in
            // Light style.
            if (row.hasExternalPredecessor)
            {
                var topLeft = new IntPoint(extent.Left - ArrowheadWidth, y1 - ArrowHeadHeight / 2);
                addToRect(new IntRect(topLeft.X, topLeft.Y, ArrowheadWidth, ArrowHeadHeight),
                    geom => geom.RightArrowheads(LinkStyle.Light).Add((topLeft, ArrowheadType.IncomingExternal)));
            }

            foreach (var link in row.links)
            {
                // A link leaves from the bar's right edge when it starts at the finish, and from
                // its left edge otherwise.
                var fromXRS = link.fromFinish ? extent.Right : extent.Left;
                // A link with no successor row is drawn as an outgoing arrowhead only.
                if (link.successorRowId is not int successorRowId)
                {
                    // A successor outside the schedule: an arrowhead pointing away from the bar end.
                    var topLeft = new IntPoint(link.fromFinish ? fromXRS + 1 : fromXRS - 1 - ArrowheadWidth, y1 - ArrowHeadHeight / 2);
                    addToRect(new IntRect(topLeft.X, topLeft.Y, ArrowheadWidth, ArrowHeadHeight),
                        geom => geom.RightArrowheads(link.style).Add((topLeft, ArrowheadType.OutgoingExternal)));
                    continue;
                }

                // A successor in another lane or without a bar is culled; the count marks this end
                // for a nub.
                if (!args.RegionBarExtentsRS.TryGetValue(successorRowId, out var toExtent))
                {
                    var culled = link.fromFinish ? args.CulledOutgoingFinishLinksCounters : args.CulledOutgoingStartLinksCounters;
                    culled[row.rowId] = culled.GetValueOrDefault(row.rowId) + 1;
                    continue;
                }

                // Links arriving at a bar end move that end's nub, if any, along the bar.
                var incoming = link.toFinish ? args.VisibleIncomingFinishLinksCounters : args.VisibleIncomingStartLinksCounters;
                incoming[successorRowId] = incoming.GetValueOrDefault(successorRowId) + 1;

                // The link leaves along its own row, turns at xv to the successor's row, and
                // approaches the bar end from outside the bar, ending in an arrowhead.
                var y2 = toExtent.Top + toExtent.Height / 2;
                var toXRS = link.toFinish ? toExtent.Right : toExtent.Left;
                // The turn lies at least an arrowhead plus an approach width outside the target
                // end. Example: from a finish at 200 to a start at 180 gives min(200, 168) = 168,
                // so the link runs back left.
                var xv = link.toFinish
                    ? Math.Max(fromXRS, toXRS + ArrowheadWidth + MinArrowApproachWidth)
                    : Math.Min(fromXRS, toXRS - ArrowheadWidth - MinArrowApproachWidth);
                // Finish-to-start links with room turn 3 pixels past the source. Example: 200 to
                // 230 has 30 pixels, so the turn is at 203.
                if (link.fromFinish && !link.toFinish && toXRS - fromXRS >= ArrowheadWidth + MinArrowApproachWidth)
                    xv = fromXRS + ArrowheadApproachMargin;
                var p1 = new IntPoint(fromXRS, y1);
                var corner1 = new IntPoint(xv, y1);
                var corner2 = new IntPoint(xv, y2);
                // Nothing is drawn when the link turns right at the bar end.
                if (p1.X != xv)
                    addHorizontalLine(p1, corner1, (geom, line) => geom.HorizontalLines(link.style).Add(line));
                // No vertical segment when both bars share a lane.
                if (y1 != y2)
                {
                    request.GetCollidingTilesVerticalLineRS((corner1, corner2), 1, args.CollidedTiles);
                    foreach (var tile in args.CollidedTiles)
                        tileGeometryByTileId[tile.Tile.Resources.Id].VerticalLines(link.style).Add((corner1, corner2));
                }

                // Finish-side heads point left at the bar's right edge, and the tail runs from the
                // turn to the head's far side.
                if (link.toFinish)
                {
                    // The head takes the ArrowheadWidth columns from the bar's end outward, so its
                    // tip touches the bar, as the start-side head's does.
                    var topRight = new IntPoint(toXRS + ArrowheadWidth - 1, y2 - ArrowHeadHeight / 2);
                    var tailEnd = new IntPoint(topRight.X, y2);
                    addHorizontalLine(corner2, tailEnd, (geom, line) => geom.ArrowTailLinesLeft(link.style).Add(line));
                    addToRect(new IntRect(toXRS, topRight.Y, ArrowheadWidth + 1, ArrowHeadHeight),
                        geom => geom.LeftArrowheads(link.style).Add((topRight, ArrowheadType.Normal)));
                }
                else
                {
                    // Start-side heads end at the bar's left edge, and the tail stops at their
                    // left side.
                    var topLeft = new IntPoint(toXRS - ArrowheadWidth, y2 - ArrowHeadHeight / 2);
                    var tailEnd = new IntPoint(toXRS - ArrowheadWidth, y2);
                    addHorizontalLine(corner2, tailEnd, (geom, line) => geom.ArrowTailLinesRight(link.style).Add(line));
                    addToRect(new IntRect(topLeft.X, topLeft.Y, ArrowheadWidth + 1, ArrowHeadHeight),
                        geom => geom.RightArrowheads(link.style).Add((topLeft, ArrowheadType.Normal)));
                }
            }
        }

        // Nubs: a short mark below a bar end for its links to culled rows. Where links from the
        // region also arrive at that end, the nub moves NubOverlapY pixels along the bar and a
        // dotted line joins it to the end.
        for (var i = 0; i < regionRows.Count; i++)
        {
            var row = regionRows[i];
            if (!args.RegionBarExtentsRS.TryGetValue(row.rowId, out var extent)) continue;
            // Nubs are considered for both ends of the bar.
            foreach (var atFinish in stackalloc[] { false, true })
            {
                var culled = atFinish ? args.CulledOutgoingFinishLinksCounters : args.CulledOutgoingStartLinksCounters;
                // Only ends with at least one culled link get a nub; such rows always have links,
                // since the counter was set while walking them.
                if (!culled.ContainsKey(row.rowId)) continue;
                // Styles are ranked by enum order, starting from InactiveDotted, and only links to
                // culled rows count.
                var maxLinkStyle = LinkStyle.InactiveDotted;
                foreach (var link in row.links)
                    if (link.fromFinish == atFinish && link.successorRowId is int id && !args.RegionBarExtentsRS.ContainsKey(id) && link.style > maxLinkStyle)
                        maxLinkStyle = link.style;
                var incoming = atFinish ? args.VisibleIncomingFinishLinksCounters : args.VisibleIncomingStartLinksCounters;
                var isOffset = incoming.ContainsKey(row.rowId);
                // A Dark culled link makes the nub 2 pixels wide instead of 1.
                var width = maxLinkStyle == LinkStyle.Dark ? NubThickWidthRS : NubWidthRS;
                // At the finish the nub's right edge is the bar's right edge; at the start its
                // left edge is the bar's left edge.
                var endX = atFinish ? extent.Right - width : extent.Left;
                // The shift points into the bar, away from arriving arrowheads.
                var nubX = isOffset ? endX + (atFinish ? -NubOverlapY : NubOverlapY) : endX;
                var nub = new Nub(
                    new IntRect(nubX, extent.Bottom, width, NubHeightRS),
                    isForecast: atFinish ? !row.forecastXIS.IsEmpty : row.actualXIS.IsEmpty,
                    row.shade, isDown: true, maxLinkStyle, isOffset);
                addToRect(nub.rect, geom => geom.Nubs.Add(nub));
                if (isOffset)
                {
                    // The dotted line runs along the bar's bottom from its end to the shifted nub.
                    var line = (new IntPoint(endX, extent.Bottom), new IntPoint(nubX, extent.Bottom));
                    addToRect(new IntRect(Math.Min(endX, nubX), extent.Bottom, NubOverlapY + 1, 2), geom => geom.NubOffsetLines.Add(line));
                }
            }
        }
    }

    /// <summary>
    /// The bar's history as one strip above it. Intervals are merged per level (0 actual, 1
    /// non-critical, 2 recovery, 3 critical): one that starts less than minShadedIntervalWidthIS
    /// after the open run of its level ends joins that run, and keeps the event type the run began
    /// with. Instants are kept within historyArrowWidthIS of the render extent.
    /// </summary>
    internal static void computeHistoryStrips(RowGeometry row, ComputeTileGeometryArgs args, HistoryStipsParams stripParams)
    {
        var request = stripParams.request;
        // Both buffers are recorded as active so ReturnToPools reclaims them after drawing.
        var intervalsBuffer = args.ActivityTimelineIntervalBufferPool.Count == 0 ? new List<ActivityTimelineInterval>() : args.ActivityTimelineIntervalBufferPool.Pop();
        args.ActiveActivityTimelineIntervalBuffers.Add(intervalsBuffer);
        var instantsBuffer = args.ActivityTimelineInstantBufferPool.Count == 0 ? new List<ActivityTimelineInstant>() : args.ActivityTimelineInstantBufferPool.Pop();
        args.ActiveActivityTimelineInstantBuffers.Add(instantsBuffer);

        // One open run and its first event type per level; a type is read only after its level's
        // range has been set.
        Span<IntCoordinateInterval> ranges = stackalloc IntCoordinateInterval[4];
        Span<ActivityEventType> mergeStates = stackalloc ActivityEventType[4];
        clearHistoryIntervalRanges(ranges);
        foreach (var interval in row.historyIntervals ?? Array.Empty<ActivityTimelineInterval>())
        {
            // Actual events are level 0; others are ranked by criticality, with any other
            // criticality at level 1.
            var level = interval.EventType == ActivityEventType.ActivityActual ? 0 : interval.Criticality switch
            {
                ActivityEventCriticality.Critical => 3,
                ActivityEventCriticality.Recovery => 2,
                _ => 1
            };
            var range = ranges[level];
            // The gap may be negative when intervals overlap. Example with a gap limit of 2.5: run
            // 100-140 and 142-160 merge into 100-160.
            if (!range.IsEmpty && interval.Start - range.Finish < stripParams.minShadedIntervalWidthIS)
            {
                // Max keeps the run's finish when the new interval lies inside it.
                ranges[level] = range.WithFinish(Math.Max(range.Finish, interval.Finish));
                continue;
            }
            // A run that is superseded is flushed first, so the buffer is in flush order, not
            // start order.
            if (!range.IsEmpty)
                intervalsBuffer.Add(createHistoryInterval(range, mergeStates[level], level));
            ranges[level] = new IntCoordinateInterval(interval.Start, interval.Finish);
            mergeStates[level] = interval.EventType;
        }
        // Runs still open are flushed in level order.
        for (var level = 0; level < 4; level++)
            if (!ranges[level].IsEmpty)
                intervalsBuffer.Add(createHistoryInterval(ranges[level], mergeStates[level], level));

        // Instants up to one arrow width outside the requested columns are kept.
        var extentXIS = new CoordinateInterval(
            request.TileColumns[0].Tiles[0].Tile.ExtentIS.Left - stripParams.historyArrowWidthIS,
            request.TileColumns[^1].Tiles[0].Tile.ExtentIS.Right + stripParams.historyArrowWidthIS);
        foreach (var instant in row.historyInstants ?? Array.Empty<ActivityTimelineInstant>())
            if (extentXIS.ContainsClosed(instant.Instant))
                instantsBuffer.Add(instant);

        // Index ranges cover the whole buffers, giving 0 to -1 when a buffer is empty.
        var strip = new ActivityHistoryStrip(
            stripParams.barExtentRS.IntervalY,
            intervalsBuffer, new IntCoordinateInterval(0, intervalsBuffer.Count - 1),
            instantsBuffer, new IntCoordinateInterval(0, instantsBuffer.Count - 1),
            stripParams.isSummaryGhost);
        // The strip goes to every tile crossing the bar's Y band in every column, with no X
        // clipping.
        request.GetCollidingTilesHorizontalRegionRS(stripParams.barExtentRS.IntervalY, args.CollidedTiles);
        foreach (var tile in args.CollidedTiles)
            args.TileGeometryByTileId[tile.Tile.Resources.Id].HistoryStrips.Add(strip);
    }
}
