/*
 * Rasterises Gantt chart tiles straight into the back buffers of tile bitmaps. It writes packed
 * 32-bit colour values through pointers, and uses GDI+ only for diamonds and label text. DrawTiles
 * borrows a GanttRenderResources set from a static pool and calls DrawTile for each requested
 * tile. DrawTile paints lane shading first and then stacks the other layers on top with the
 * pointer helpers defined here. Lane shading paints one row per merged lane and copies it down
 * with memcpy, and it reuses rows already painted in the same tile for lanes of the same profile
 * through the resource set's cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Interop;
using Controls;
using Brush = System.Drawing.Brush;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using FontFamily = System.Drawing.FontFamily;
using FontStyle = System.Drawing.FontStyle;
using Pen = System.Drawing.Pen;

namespace Zenbera.Views;

public static partial class GanttControlRendering {
    /// <summary>
    /// Resource sets waiting for reuse. DrawTiles pops one, or builds a new one when the stack is
    /// empty, and pushes it back once all tiles of the request are drawn, so the fonts, brushes,
    /// pens and lane cache are not recreated on every call.
    /// </summary>
    private static readonly Stack<GanttRenderResources> renderResourcesPool = new();

    /// <summary>
    /// Colours are packed 0xAARRGGBB values held as int so they can be written directly into a
    /// 32-bit pixel. The unchecked cast is needed because any value with an alpha byte of 0xFF is
    /// larger than int.MaxValue.
    /// </summary>
    internal const int DrivingBorderColor = unchecked((int)0xFF000000);
    internal const int BackgroundColor = unchecked((int)0xFFFBFBFB);
    internal const int DisabledBackgroundColor = unchecked((int)0xFFEFEFEF);
    internal const int CurrentIntervalBackgroundColor = unchecked((int)0xFFF9F7EE);
    internal const int DisabledCurrentIntervalBackgroundColor = unchecked((int)0xFFEBE9E0);
    internal const int ActualShadedRegionColor = unchecked((int)0xFFEFEFEF);
    internal const int ForecastShadedRegionColor = unchecked((int)0xFFEFF1EF);
    internal const int CurrentIntervalForecastShadedRegionColor = unchecked((int)0xFFEBE9E0);
    internal const int DemarcatedRegionColor = unchecked((int)0xFFB5BBC9);
    internal const int NubOffsetStartColor = unchecked((int)0xFF899A8D);
    internal const int NubOffsetFinishColor = unchecked((int)0xFF899A67);
    internal const int CurrentInstantColor = unchecked((int)0xFFF8DD71);// gold
    internal const int CriticalRed = unchecked((int)0xFFFF5050);
    internal const int CriticalRedGhost = unchecked((int)0xFFEBCBCB);
    internal const int NonCriticalGray = unchecked((int)0xFFA7A7A7);
    internal const int NonCriticalGrayGhost = unchecked((int)0xFFE3E3E3);

    internal const int FutureActualColor = unchecked((int)0xFFBDC4BD);


    internal const int CriticalBlue = unchecked((int)0xFF51BAED);
    internal const int CriticalBlueGhost = unchecked((int)0xFF5CCAFF);
    internal const int NonCriticalBlack = unchecked((int)0xFF707A70);
    internal const int NonCriticalOos = unchecked((int)0xFF888888);
    internal const int NonCriticalBlackGhost = unchecked((int)0xFF829582);

    internal const int CurrentInstantGold = unchecked((int)0xFFF8DD71);
    internal const int HighlightOrange = unchecked((int)0xFFF3C68A);

    internal const int ExecutionGreen = unchecked((int)0xFF718471);

    /// <summary>
    /// Actual bar fills. The phantom variant is paler and is chosen when a bar is flagged as
    /// phantom.
    /// </summary>
    internal const int ActualPartBackground = unchecked((int)0xFFDBE3DB);
    internal const int ActualPartPhantomBackground = unchecked((int)0xFFE3EBE3);

    internal const int ActualPartSummaryBackground = unchecked((int)0xFFD7CEC1);
    internal const int ActualPartSummaryGhostBackground = unchecked((int)0xFFF5F2EE);

    /// <summary>
    /// Forecast bar fills, chosen in DrawTile by the bar's dark or light shade and its phantom
    /// flag.
    /// </summary>
    internal const int ForecastPartLightBackground = unchecked((int)0xFF90D09F);
    internal const int ForecastPartPhantomLightBackground = unchecked((int)0xFFCDEDD5);
    internal const int ForecastPartDarkBackground = unchecked((int)0xFFB70F0F);
    internal const int ForecastPartPhantomDarkBackground = unchecked((int)0xFFC08989);
    internal const int ForecastPartSummaryBackground = unchecked((int)0xFFC9AA7F);
    internal const int ForecastPartSummaryGhostBackground = unchecked((int)0xFFF5F2EE);
    internal const int ForecastPartSummaryDarkBackground = unchecked((int)0xFF745D3B);
    internal const int ForecastPartSummaryDarkGhostBackground = unchecked((int)0xFFE8E1D9);
    internal const int ForecastPartSummaryMedBackground = unchecked((int)0xFF96774D);
    internal const int ForecastPartSummaryMedGhostBackground = unchecked((int)0xFFE8E1D9);
    internal const int ForecastPartSummaryPathRollupColor = unchecked((int)0xFF362D22);
    internal const int ForecastPartSummaryPathRollupGhostColor = unchecked((int)0xFFE7DED3);
    internal const int BarNubActualColor = unchecked((int)0xFFBCC1BD);
    internal const int BarNubForecastColor = unchecked((int)0xFFACC1B1);
    internal const int InactiveDottedLinkColor = unchecked((int)0xFFBBBBBB);
    internal const int DottedLinkColor = unchecked((int)0xFF999999);
    internal const int ThinSolidLinkColor = unchecked((int)0xFF666666);
    internal const int ThickSolidLinkColor = unchecked((int)0xFF000000);
    internal const int ExternalArrowColor = unchecked((int)0xFFE09F1E);

    /// <summary>
    /// Thickness in pixels of the outline that DrawTile puts around a forecast bar that is a
    /// driving target.
    /// </summary>
    internal const int DrivingBorderWidth = 2;

    /// <summary>
    /// Length of the longest row of each arrowhead. The arrowhead helpers use it to find how far
    /// the shape reaches from its anchor corner when they clip it.
    /// </summary>
    internal const int MaxArrowheadLineLength = 6;
    internal const int MaxLargeArrowheadLineLength = 6;
    /// <summary>
    /// Row lengths of the small arrowhead from top to bottom. The seven rows grow by two pixels up
    /// to the middle row and then shrink, which gives a triangle when all rows share one edge. The
    /// large version has eight rows, two of them at full length, so it is one row taller.
    /// </summary>
    internal static int[] arrowheadLineLengths = new int[7] { 1, 3, 5, MaxArrowheadLineLength, 5, 3, 1 };
    internal static int[] largeArrowheadLineLengths = new int[8] { 1, 3, 5, MaxLargeArrowheadLineLength, MaxLargeArrowheadLineLength, 5, 3, 1 };

    /// <summary>
    /// Draws every tile of the request with one resource set. Each tile's geometry is looked up by
    /// the tile's resource Id, so tileGeometryByTileId must hold an entry at that index for every
    /// tile drawn. The lane cache is cleared for each tile, so rows cached for one tile are never
    /// copied into another.
    /// </summary>
    public static void DrawTiles(
        TiledRenderControl.RenderRequest request,
        List<GanttControlGeometry.TileGeometry> tileGeometryByTileId,
        DpiScale dpiScale,
        bool showBarHistory,
        bool showExceptionLines) {
        var renderRes = renderResourcesPool.Count == 0 ? new GanttRenderResources(dpiScale) : renderResourcesPool.Pop();
        foreach (var row in request.TileRows) {
            foreach (var gridTile in row.Tiles) {
                // Geometry is indexed by the tile's resource Id, not by its grid position in the
                // request.
                var tileGeometry = tileGeometryByTileId[gridTile.Tile.Resources.Id];
                DrawTile(gridTile, tileGeometry, request.ISToRS, showBarHistory, showExceptionLines, excel: false, renderRes);
            }
        }
        renderResourcesPool.Push(renderRes);
    }

    /// <summary>
    /// Paints the shading of one run of lanes that share a shading profile into tile rows StartYTS
    /// through FinishYTS. It either copies rows already painted for the same profile earlier in
    /// this tile, or paints the first row pixel by pixel and copies that row down. After painting a
    /// new row it records the lane's rows in shadingCache under the profile's ProfileId. Whole rows
    /// are copied, stride included, so this relies on every row of one profile looking the same
    /// within one tile.
    /// </summary>
    internal static unsafe void fillMergedLaneWithShading(
        TiledRenderControl.GridRenderTile gridTile,
        GanttControlGeometry.LaneGeometry mergedLaneGeom,
        Matrix ISToRS,
        (int tsStart, int tsFinish) currentIntervalTS,
        Dictionary<int, (int startY, int finishY)> shadingCache
        ) {
        var wbr = gridTile.Tile.Resources.WriteableBitmapRef;
        var colorDataWidth = wbr.PixelWidth;
        var colorDataRowStride = wbr.BackBufferStride;
        var tileBufferEntries = (byte*)wbr.BackBuffer.ToPointer();
        var tileXOffset = gridTile.Tile.RSToTSOffset.X;
        // The start is clamped to the last row, and the finish, made exclusive by the +1, is
        // clamped to the bitmap height, so a lane that runs off either edge is cut down to its
        // visible rows. Example: height 256 and a lane 250..300 give rows 250 up to 256, which is
        // six rows.
        var startYTS = Math.Max(0, Math.Min(wbr.PixelHeight - 1, mergedLaneGeom.StartYTS));
        var finishYTS = Math.Max(0, Math.Min(wbr.PixelHeight, mergedLaneGeom.FinishYTS + 1));
        // The row count is finishYTS - startYTS; when the lane sits wholly above or below the tile
        // nothing is drawn.
        var linesLeft = finishYTS - startYTS;
        // The second test catches a lane that starts below the tile. Its start was clamped onto
        // the last row, so without this test it would still give a positive row count.
        if (linesLeft <= 0 || mergedLaneGeom.StartYTS >= wbr.PixelHeight) { return; }
        var shadingGeom = mergedLaneGeom.ShadingGeometry;
        // Address of the lane's first visible row. Every row painted or copied below is measured
        // from here.
        var baseAddr = tileBufferEntries + (startYTS * colorDataRowStride);

        // Cache hit: rows of an earlier lane with the same profile in this tile already hold the
        // wanted pattern. Up to linesLeft of them are copied to this lane's top, and those rows
        // are then doubled downward. Example: a 3-row template and a 10-row lane copy 3 rows, then
        // 3 more (copyWidth becomes 6), then the last 4.
        if (shadingCache.TryGetValue(shadingGeom.ProfileId, out var templateStartStop)) {
            var c1 = Math.Min(templateStartStop.finishY - templateStartStop.startY, linesLeft);
            NativeMethods.memcpy(
                baseAddr,
                tileBufferEntries + (templateStartStop.startY * colorDataRowStride),
                c1 * colorDataRowStride);
            var copyWidth = c1;
            var copyY = startYTS + c1;
            // Each copy reads from the top of this lane and writes directly below the rows already
            // filled. Source and destination never overlap, because copyY - startYTS always equals
            // copyWidth, which is at least linesToCopy.
            while (copyY < finishYTS) {
                var linesToCopy = Math.Min(copyWidth, finishYTS - copyY);
                NativeMethods.memcpy(
                    tileBufferEntries + (copyY * colorDataRowStride),
                    baseAddr,
                    linesToCopy * colorDataRowStride);
                copyY += linesToCopy;
                copyWidth += linesToCopy;
            }
            return;
        }

        var backgroundColor = mergedLaneGeom.ShadingGeometry.BackgroundColor;
        var currentIntervalBackgroundColor = mergedLaneGeom.ShadingGeometry.CurrentIntervalBackgroundColor;
        var actualShadedRegionColor = mergedLaneGeom.ShadingGeometry.ActualShadedRegionColor;
        var forecastShadedRegionColor = mergedLaneGeom.ShadingGeometry.ForecastShadedRegionColor;
        var currentIntervalForecastShadedRegionColor = mergedLaneGeom.ShadingGeometry.CurrentIntervalForecastShadedRegionColor;

        // Only the X scale and offset of ISToRS are used, because shading intervals are horizontal
        // ranges. IS X becomes RS with M11 and OffsetX, and then becomes a tile pixel by adding
        // the tile's X offset.
        var scaleX = ISToRS.M11;
        var offsetX = ISToRS.OffsetX;
        var overallTileOffsetX = offsetX + tileXOffset;

        // ShadedIntervalsColumnStartIdxs holds, for each tile column from
        // FirstColumnTileXCoordinate on, the index of the first shaded interval for that column,
        // and FirstColumnTileXCoordinate must have a value here. The range runs up to and
        // including the next column's first index, or to the last interval for the final column.
        // Clamping to the width stops any part outside this tile from being drawn. Example: start
        // indices [0, 4, 9] with this tile in the second column give intervals 4 through 9.
        var intraTileX = gridTile.Tile.Coordinates.Item1 - shadingGeom.FirstColumnTileXCoordinate.Value;
        var shadingBegin = shadingGeom.ShadedIntervalsColumnStartIdxs[intraTileX];
        var shadingEnd = shadingGeom.ShadedIntervalsColumnStartIdxs.Count > (intraTileX + 1)
            ? shadingGeom.ShadedIntervalsColumnStartIdxs[intraTileX + 1]
            : shadingGeom.ShadedIntervalsXIS.Count - 1;

        var (currentIntervalBeginTS, currentIntervalEndTS) = currentIntervalTS;

        // Only the lane's first row is painted directly, in layers: background over the whole
        // width, then the current interval's columns, then shaded intervals over both.
        var lineStart = (int*)baseAddr;
        for (var pix = 0; pix < colorDataWidth; pix++) {
            lineStart[pix] = backgroundColor;
        }

        for (var pix = currentIntervalBeginTS; pix < currentIntervalEndTS; pix++) {
            lineStart[pix] = currentIntervalBackgroundColor;
        }

        // An empty interval list makes shadingEnd -1, and this guard skips the loop in that case.
        if (shadingGeom.ShadedIntervalsXIS.Count > 0) {
            for (var shadingIntervalIdx = shadingBegin; 
                shadingIntervalIdx <= shadingEnd; 
                shadingIntervalIdx++) {
                var interval = shadingGeom.ShadedIntervalsXIS[shadingIntervalIdx];
                var startX = Math.Max(0, Math.Min(wbr.PixelWidth, (int)((interval.Start * scaleX) + overallTileOffsetX)));
                var finishX = Math.Max(0, Math.Min(wbr.PixelWidth, (int)((interval.Finish * scaleX) + overallTileOffsetX)));

                // Each interval is coloured by where it lies relative to the current interval.
                // Wholly before it takes the actual shade, wholly at or after its end takes the
                // forecast shade, and an overlapping interval is split into up to three parts.
                // Example: current interval 100..120 and an interval 90..130 give 90..99 actual,
                // 100..119 current-interval forecast and 120..129 forecast.
                if (finishX <= currentIntervalBeginTS) {
                    for (var pix = startX; pix < finishX; pix++) {
                        lineStart[pix] = actualShadedRegionColor;
                    }
                } else if (startX >= currentIntervalEndTS) {
                    for (var pix = startX; pix < finishX; pix++) {
                        lineStart[pix] = forecastShadedRegionColor;
                    }
                } else {
                    for (var pix = startX; pix < currentIntervalBeginTS; pix++) {
                        lineStart[pix] = actualShadedRegionColor;
                    }
                    var onTsStart = Math.Max(startX, currentIntervalBeginTS);
                    var onTsFinish = Math.Min(finishX, currentIntervalEndTS);
                    for (var pix = onTsStart; pix < onTsFinish; pix++) {
                        lineStart[pix] = currentIntervalForecastShadedRegionColor;
                    }
                    for (var pix = currentIntervalEndTS; pix < finishX; pix++) {
                        lineStart[pix] = forecastShadedRegionColor;
                    }
                }
            }
        }

        // The painted row is copied down in blocks that double in size, always reading from the
        // top of the lane, so a lane of n rows needs about log2(n) copies. Example: an 8-row lane
        // copies 1 row, then 2, then 4.
        var copyLines = 1;
        var curY = startYTS + 1;
        while (curY < finishYTS) {
            NativeMethods.memcpy(
                tileBufferEntries + (curY * colorDataRowStride),
                baseAddr,
                copyLines * colorDataRowStride);
            curY += copyLines;
            copyLines = Math.Min(2 * copyLines, finishYTS - curY);
        }

        // Records the clamped rows as the template for this profile. Add cannot meet a duplicate
        // key here, because this point is reached only after TryGetValue missed. The range stays
        // valid until fillTileWithStripedLanes clears the cache for the next tile.
        shadingCache.Add(shadingGeom.ProfileId, (startYTS, finishYTS));
    }

    /// <summary>
    /// Paints all lane shading of one tile. Lanes are taken in list order and merged into a run
    /// while the next lane starts at the run's FinishYTS and has the same ProfileId. Each run is
    /// painted by one call to fillMergedLaneWithShading. The list must not be empty. Example: lanes
    /// 0..20 and 20..40 with profile 1 and a lane 40..60 with profile 2 become two runs, 0..40 and
    /// 40..60.
    /// </summary>
    internal static unsafe void fillTileWithStripedLanes(
        TiledRenderControl.GridRenderTile gridTile,
        List<GanttControlGeometry.LaneGeometry> lanes,
        IntInterval currentInterval,
        Matrix ISToRS,
        Dictionary<int, (int startY, int finishY)> shadingCache
        ) {
        // Merges lanes with identical shading profiles for efficiency.

        var tile = gridTile.Tile;
        var tileXOffset = gridTile.Tile.RSToTSOffset.X;
        // Converts the current interval from RS to tile pixels and clamps it to the tile width.
        // Finish is inclusive, so the +1 turns it into the exclusive end that the shading loops
        // expect.
        var intervalStartTS = Math.Max(0, Math.Min(tile.TileWidth, currentInterval.Start + tileXOffset));
        var intervalFinishTS = Math.Max(0, Math.Min(tile.TileWidth, currentInterval.Finish + tileXOffset + 1));
        var tsIntervals = (intervalStartTS, intervalFinishTS);

        // The cache holds rows of this tile's bitmap, so entries left over from a previous tile
        // must not be reused.
        shadingCache.Clear();

        var mergedLane = lanes[0];
        var startYTS = mergedLane.StartYTS;
        var finishYTS = mergedLane.FinishYTS;
        var shadingGeom = mergedLane.ShadingGeometry;
        for (var laneIndex = 1; laneIndex < lanes.Count; laneIndex++) {
            var laneGeom = lanes[laneIndex];
            if (laneGeom.StartYTS == finishYTS &&
                 laneGeom.ShadingGeometry.ProfileId == shadingGeom.ProfileId) {
                finishYTS = laneGeom.FinishYTS;
            } else {
                var mergedLaneGeom = new GanttControlGeometry.LaneGeometry(startYTS, finishYTS, shadingGeom);
                fillMergedLaneWithShading(gridTile, mergedLaneGeom, ISToRS, tsIntervals, shadingCache);
                startYTS = laneGeom.StartYTS;
                finishYTS = laneGeom.FinishYTS;
                shadingGeom = laneGeom.ShadingGeometry;
            }
        }

        // The run still open when the loop ends is painted here, so neither a single lane nor a
        // final merged run is skipped.
        var lastMergedLaneGeom = new GanttControlGeometry.LaneGeometry(startYTS, finishYTS, shadingGeom);
        fillMergedLaneWithShading(gridTile, lastMergedLaneGeom, ISToRS, tsIntervals, shadingCache);
    }

    /// <summary>
    /// Draws column x from startY to finishY inclusive, with the two ends given in either order.
    /// The line is made of strokes of strokeSize pixels separated by spaceSize pixels. A column
    /// outside the bitmap draws nothing, and rows are clamped to the bitmap height.
    /// </summary>
    internal static unsafe void drawDottedVerticalLine(WriteableBitmapRef wb, int startY, int finishY, int x, int color, int strokeSize, int spaceSize, int tileYOffset) {
        if (x < 0 || x >= wb.PixelWidth)
        { return; }

        if (startY > finishY) { (startY, finishY) = (finishY, startY); }

        // Calculate the visible range clamped to buffer bounds
        var drawStartY = Math.Max(0, startY);
        var drawEndY = Math.Min(wb.PixelHeight, finishY + 1);

        var strideBytes = wb.BackBufferStride;
        var period = strokeSize + spaceSize;
        // Compute the dash phase at drawStartY so the pattern is consistent across tiles.
        // The global Y coordinate is startY + tileYOffset, so we adjust accordingly.
        // The double modulo keeps the phase within [0, period) even when the offset is negative.
        // For example, with period 5 and a sum of -7, the phase is 3.
        var phase = ((tileYOffset + drawStartY) % period + period) % period;

        var curY = drawStartY;
        var rowPtr = (byte*)wb.BackBuffer.ToPointer() + curY * strideBytes + (4 * x);

        // When the clipped start falls inside a stroke, only its remaining strokeSize - phase
        // pixels are drawn. Example: stroke 2, space 2 and phase 1 draw one pixel, skip two rows,
        // then resume with full strokes.
        if (phase < strokeSize) {
            // We are mid-stroke: draw remaining stroke length
            var strokeEnd = Math.Min(curY + (strokeSize - phase), drawEndY);
            while (curY < strokeEnd) {
                *(int*)rowPtr = color;
                curY++;
                rowPtr += strideBytes;
            }
            curY += spaceSize;
            rowPtr += spaceSize * strideBytes;
        } else {
            // We are mid-space: skip remaining space
            curY += period - phase;
            rowPtr += (period - phase) * strideBytes;
        }

        // Draw complete strokes and spaces
        while (curY < drawEndY) {
            var strokeEnd = Math.Min(curY + strokeSize, drawEndY);
            while (curY < strokeEnd) {
                *(int*)rowPtr = color;
                curY++;
                rowPtr += strideBytes;
            }
            curY += spaceSize;
            rowPtr += spaceSize * strideBytes;
        }
    }

    /// <summary>
    /// Horizontal counterpart of drawDottedVerticalLine. It writes along row y, with startX and
    /// finishX inclusive and given in either order, and a row outside the bitmap draws nothing.
    /// </summary>
    internal static unsafe void drawDottedHorizontalLine(WriteableBitmapRef wb, int startX, int finishX, int y, int color, int strokeSize, int spaceSize, int tileXOffset) {
        if (y < 0 || y >= wb.PixelHeight)
        { return; }

        if (startX > finishX) { (startX, finishX) = (finishX, startX); }

        // Calculate the visible range clamped to buffer bounds
        var drawStartX = Math.Max(0, startX);
        var drawEndX = Math.Min(wb.PixelWidth, finishX + 1);

        var period = strokeSize + spaceSize;
        // Compute the dash phase at drawStartX so the pattern is consistent across tiles.
        // The global X coordinate is startX + tileXOffset, so we adjust accordingly.
        // Same phase rule as the vertical line: dashes stay aligned with the global X position, so
        // lines that cross tile edges join up seamlessly.
        var phase = ((tileXOffset + drawStartX) % period + period) % period;

        var curX = drawStartX;
        // Pointer to pixel 0 of row y. X is applied as an index, so only the clamped
        // drawStartX..drawEndX range keeps writes inside the row.
        var rowPtr = (int*)((byte*)wb.BackBuffer.ToPointer() + y * wb.BackBufferStride);

        if (phase < strokeSize) {
            // We are mid-stroke: draw remaining stroke length
            var strokeEnd = Math.Min(curX + (strokeSize - phase), drawEndX);
            while (curX < strokeEnd) {
                rowPtr[curX++] = color;
            }
            curX += spaceSize;
        } else {
            // We are mid-space: skip remaining space
            curX += period - phase;
        }

        // Draw complete strokes and spaces
        while (curX < drawEndX) {
            var strokeEnd = Math.Min(curX + strokeSize, drawEndX);
            while (curX < strokeEnd) {
                rowPtr[curX++] = color;
            }
            curX += spaceSize;
        }
    }

    /// <summary>
    /// Draws a 45-degree line going up and to the right. Each step moves one pixel right and one
    /// pixel up, for at most steps + 1 pixels, and the walk stops at the right or top edge. The
    /// start is clamped into the bitmap on each axis separately. Example: a start of (10, 50) with
    /// steps 3 sets (10,50), (11,49), (12,48) and (13,47).
    /// </summary>
    internal static unsafe void drawPositiveDiagonalLine(WriteableBitmapRef wb, int startX, int startY, int steps, int color) {
        var stopX = Math.Min(wb.PixelWidth - 1, startX + steps);
        var stopY = Math.Max(0, startY - steps);
        var currX = Math.Max(0, startX);
        var currY = Math.Min(wb.PixelHeight - 1, startY);

        var baseAddress = (byte*)wb.BackBuffer.ToPointer();
        while (currX <= stopX && currY >= stopY) {
            var lineStart = (int*)(baseAddress + (currY * wb.BackBufferStride) + (4 * currX));
            *lineStart = color;
            currX++;
            currY--;
        }
    }

    /// <summary>
    /// Down-and-right counterpart of drawPositiveDiagonalLine. Each step adds one to both X and Y,
    /// and the walk stops at the right or bottom edge.
    /// </summary>
    internal static unsafe void drawNegativeDiagonalLine(WriteableBitmapRef wb, int startX, int startY, int steps, int color) {
        var stopX = Math.Min(wb.PixelWidth - 1, startX + steps);
        var stopY = Math.Min(wb.PixelHeight - 1, startY + steps);
        var currX = Math.Max(0, startX);
        var currY = Math.Max(0, startY);

        var baseAddress = (byte*)wb.BackBuffer.ToPointer();
        while (currX <= stopX && currY <= stopY) {
            var lineStart = (int*)(baseAddress + (currY * wb.BackBufferStride) + (4 * currX));
            *lineStart = color;
            currX++;
            currY++;
        }
    }

    /// <summary>
    /// Fills 2*halfThickness+1 rows centred on centerY. Each row is a span of finishX - startX + 1
    /// pixels, with finishX inclusive, shifted one pixel left for every row away from the centre,
    /// so the tip points right. The top halfThickness rows take topHalfColor, and the centre row
    /// and the rows below it take bottomHalfColor. Example: halfThickness 2, startX 10 and finishX
    /// 12 give spans 8..10, 9..11, 10..12, 9..11, 8..10.
    /// </summary>
    internal static unsafe void drawRightChevron(WriteableBitmapRef wb, int startX, int finishX, int centerY, int halfThickness, int topHalfColor, int bottomHalfColor) {
        var pfx = (byte*)(wb.BackBuffer.ToPointer());
        var rowStride = wb.BackBufferStride;

        // Top half
        for (var yOff = halfThickness; yOff > 0; yOff--) {
            var y = centerY - yOff;
            if (y < 0 || y >= wb.PixelHeight) { continue; }
            var xStart = Math.Max(0, startX - yOff);
            var xFinish = Math.Min(wb.PixelWidth, finishX - yOff + 1);
            var pixPtr = (int*)(pfx + (y * rowStride));
            for (var x = xStart; x < xFinish; x++) {
                pixPtr[x] = topHalfColor;
            }
        }

        // Bottom half
        for (var yOff = 0; yOff <= halfThickness; yOff++) {
            var y = centerY + yOff;
            if (y < 0 || y >= wb.PixelHeight) { continue; }
            var xStart = Math.Max(0, startX - yOff);
            var xFinish = Math.Min(wb.PixelWidth, finishX - yOff + 1);
            var pixPtr = (int*)(pfx + (y * rowStride));
            for (var x = xStart; x < xFinish; x++) {
                pixPtr[x] = bottomHalfColor;
            }
        }
    }

    /// <summary>
    /// Mirror of drawRightChevron: rows shift one pixel right per step away from the centre, so the
    /// tip points left. Here finishX is exclusive, so each span is finishX - startX pixels.
    /// Example: halfThickness 1, startX 10 and finishX 13 give spans 11..13, 10..12, 11..13.
    /// </summary>
    internal static unsafe void drawLeftChevron(WriteableBitmapRef wb, int startX, int finishX, int centerY, int halfThickness, int topHalfColor, int bottomHalfColor) {
        var pfx = (byte*)(wb.BackBuffer.ToPointer());
        var rowStride = wb.BackBufferStride;

        // Top half
        for (var yOff = halfThickness; yOff > 0; yOff--) {
            var y = centerY - yOff;
            if (y < 0 || y >= wb.PixelHeight) { continue; }
            var xStart = Math.Max(0, startX + yOff);
            var xFinish = Math.Min(wb.PixelWidth, finishX + yOff);
            var pixPtr = (int*)(pfx + (y * rowStride));
            for (var x = xStart; x < xFinish; x++) {
                pixPtr[x] = topHalfColor;
            }
        }

        // Bottom half
        for (var yOff = 0; yOff <= halfThickness; yOff++) {
            var y = centerY + yOff;
            if (y < 0 || y >= wb.PixelHeight) { continue; }
            var xStart = Math.Max(0, startX + yOff);
            var xFinish = Math.Min(wb.PixelWidth, finishX + yOff);
            var pixPtr = (int*)(pfx + (y * rowStride));
            for (var x = xStart; x < xFinish; x++) {
                pixPtr[x] = bottomHalfColor;
            }
        }
    }

    /// <summary>
    /// Draws a single-colour right chevron whose centre row runs from x - thickness + 2 to x + 2,
    /// so the tip ends two pixels to the right of x. Example: x 50 and thickness 3 put the centre
    /// row at 49..52.
    /// </summary>
    internal static void drawRightArrow(WriteableBitmapRef wb, int x, int centerY, int halfThickness, int color, int thickness) {
        drawRightChevron(wb, x - thickness + 2, x + 2, centerY, halfThickness, color, color);
    }

    /// <summary>
    /// Draws a single-colour left chevron whose centre row covers x to x + thickness - 1, with the
    /// tip at x.
    /// </summary>
    internal static void drawLeftArrow(WriteableBitmapRef wb, int x, int centerY, int halfThickness, int color, int thickness) {
        drawLeftChevron(wb, x, x + thickness, centerY, halfThickness, color, color);
    }

    /// <summary>
    /// Draws a two-row dashed line at rows y and y + 1, from startX up to but not including
    /// finishX, made of 2-pixel segments and 2-pixel gaps. The pattern is anchored at the unclamped
    /// startX, so clipping at the left edge keeps it in step. Each of the two rows is written only
    /// when it lies inside the bitmap.
    /// </summary>
    internal static unsafe void drawNubOffsetLine(WriteableBitmapRef wb, int startX, int finishX, int y, int color) {
        var ptrBase = (byte*)wb.BackBuffer.ToPointer();
        var startXClamped = Math.Max(0, startX);
        var finishXClamped = Math.Min(wb.PixelWidth, finishX);
        // modStart is how far the clamped start lies into the 4-pixel period. A value of 1 means
        // the first visible pixel is the second pixel of a segment, so that pixel is drawn alone.
        // A value of 2 or 3 lands in a gap. In every case the pointer then moves to the next
        // period. Example: startX -5 gives a clamped start of 0 and modStart 1, so pixel 0 is
        // drawn and full periods begin at pixel 3.
        var modStart = (startXClamped - startX) % 4;
        var range = finishXClamped - startXClamped - (modStart != 0 ? 4 - modStart : 0);
        // steps counts whole periods in the rest of the span and odds counts the leftover pixels.
        // A leftover of 1 draws one pixel, and 2 or 3 draw a full segment, since the gap would
        // fall past the end.
        var steps = range / 4;
        var odds = range % 4;

        unchecked {
            if (y >= 0 && y < wb.PixelHeight) {
                // Row 0: 2px segments separated by 2px gaps
                var row0ptr = (int*)(ptrBase + (y * wb.BackBufferStride) + (startXClamped * 4));
                if (modStart != 0) {
                    if (modStart == 1) { *row0ptr = color; }
                    row0ptr += (4 - modStart);
                }
                for (var i = 0; i < steps; i++) {
                    *row0ptr = *(row0ptr + 1) = color;
                    row0ptr += 4;
                }
                if (odds == 1) {
                    *row0ptr = color;
                } else if (odds >= 2) {
                    *row0ptr = *(row0ptr + 1) = color;
                }
            }

            // Row 1: same pattern as row 0
            if (y >= -1 && y < wb.PixelHeight - 1) {
                // The test above keeps y + 1 inside the bitmap, so the second row can still appear
                // when y is -1.
                var row1ptr = (int*)(ptrBase + ((y + 1) * wb.BackBufferStride) + (startXClamped * 4));
                if (modStart != 0) {
                    if (modStart == 1) { *row1ptr = color; }
                    row1ptr += (4 - modStart);
                }
                for (var i = 0; i < steps; i++) {
                    *row1ptr = *(row1ptr + 1) = color;
                    row1ptr += 4;
                }
                if (odds == 1) {
                    *row1ptr = color;
                } else if (odds >= 2) {
                    *row1ptr = *(row1ptr + 1) = color;
                }
            }
        }
    }

    /// <summary>
    /// Draws the small arrowhead from its top-left corner. Row i of arrowheadLineLengths starts at
    /// topLeft.X and runs right, so the rows are left-aligned and the shape points right. offsetX,
    /// the pixels cut off at the left edge, shortens every row, and lineLength limits rows at the
    /// right edge. step starts at the number of rows cut off above the bitmap. Example: topLeft.X
    /// -2 gives offsetX 2, so the 5-pixel row draws 3 pixels at 0..2 and the 1-pixel rows draw
    /// none.
    /// </summary>
    internal static unsafe void drawRightArrowhead(WriteableBitmapRef wb, IntPoint topLeft, int color) {
        var arrowMaxX = topLeft.X + MaxArrowheadLineLength - 1;
        var startX = Math.Max(0, topLeft.X);
        var lineLength = Math.Min(wb.PixelWidth - 1, arrowMaxX) - startX + 1;
        var offsetX = startX - topLeft.X;

        var startY = Math.Max(0, topLeft.Y);
        var finishY = Math.Min(wb.PixelHeight - 1, topLeft.Y + arrowheadLineLengths.Length - 1);
        var step = startY - topLeft.Y;

        for (var y = startY; y <= finishY; y++) {
            var lineStart = (int*)(((byte*)(wb.BackBuffer.ToPointer())) + (y * wb.BackBufferStride));
            var actualLineLength = Math.Min(lineLength, (arrowheadLineLengths[step++] - offsetX));
            for (var x = startX; x < startX + actualLineLength; x++) {
                lineStart[x] = color;
            }
        }
    }

    /// <summary>
    /// Same as drawRightArrowhead but uses the eight rows of largeArrowheadLineLengths; DrawTile
    /// uses it for dark links.
    /// </summary>
    internal static unsafe void drawLargeRightArrowhead(WriteableBitmapRef wb, IntPoint topLeft, int color) {
        var arrowMaxX = topLeft.X + MaxLargeArrowheadLineLength - 1;
        var startX = Math.Max(0, topLeft.X);
        var lineLength = Math.Min(wb.PixelWidth - 1, arrowMaxX) - startX + 1;
        var offsetX = startX - topLeft.X;

        var startY = Math.Max(0, topLeft.Y);
        var finishY = Math.Min(wb.PixelHeight - 1, topLeft.Y + largeArrowheadLineLengths.Length - 1);
        var step = startY - topLeft.Y;

        for (var y = startY; y <= finishY; y++) {
            var lineStart = (int*)(((byte*)(wb.BackBuffer.ToPointer())) + (y * wb.BackBufferStride));
            var actualLineLength = Math.Min(lineLength, (largeArrowheadLineLengths[step++] - offsetX));
            for (var x = startX; x < startX + actualLineLength; x++) {
                lineStart[x] = color;
            }
        }
    }

    /// <summary>
    /// Mirror of drawRightArrowhead anchored at the top-right corner. Each row ends at topRight.X
    /// and runs left, so the shape points left. offsetX counts the pixels cut off at the right
    /// edge, and startX clamps the left side so no row reaches below X 0.
    /// </summary>
    internal static unsafe void drawLeftArrowhead(WriteableBitmapRef wb, IntPoint topRight, int color) {
        var arrowMinX = topRight.X - MaxArrowheadLineLength + 1;
        var finishX = Math.Min(wb.PixelWidth - 1, topRight.X);
        var startX = Math.Max(0, arrowMinX);
        var lineLength = finishX - startX + 1;
        var offsetX = topRight.X - finishX;

        var startY = Math.Max(0, topRight.Y);
        var finishY = Math.Min(wb.PixelHeight - 1, topRight.Y + arrowheadLineLengths.Length - 1);
        var step = startY - topRight.Y;

        for (var y = startY; y <= finishY; y++) {
            var lineStart = (int*)(((byte*)(wb.BackBuffer.ToPointer())) + (y * wb.BackBufferStride));
            var actualLineLength = Math.Min(lineLength, (arrowheadLineLengths[step++] - offsetX));
            for (var x = finishX; x > finishX - actualLineLength; x--) {
                lineStart[x] = color;
            }
        }
    }

    /// <summary>
    /// Large left arrowhead using the eight rows of largeArrowheadLineLengths; DrawTile uses it for
    /// dark links.
    /// </summary>
    internal static unsafe void drawLargeLeftArrowhead(WriteableBitmapRef wb, IntPoint topRight, int color) {
        var arrowMinX = topRight.X - MaxLargeArrowheadLineLength + 1;
        var finishX = Math.Min(wb.PixelWidth - 1, topRight.X);
        var startX = Math.Max(0, arrowMinX);
        var lineLength = finishX - startX + 1;
        var offsetX = topRight.X - finishX;

        var startY = Math.Max(0, topRight.Y);
        var finishY = Math.Min(wb.PixelHeight - 1, topRight.Y + largeArrowheadLineLengths.Length - 1);
        var step = startY - topRight.Y;

        for (var y = startY; y <= finishY; y++) {
            var lineStart = (int*)(((byte*)(wb.BackBuffer.ToPointer())) + (y * wb.BackBufferStride));
            var actualLineLength = Math.Min(lineLength, (largeArrowheadLineLengths[step++] - offsetX));
            for (var x = finishX; x > finishX - actualLineLength; x--) {
                lineStart[x] = color;
            }
        }
    }

    /// <summary>
    /// Rasterises one tile's geometry, which is in RS (lanes in TS) and is shifted by RSToTSOffset
    /// into tile pixels. The drawing order is the stacking order: lanes, exception lines,
    /// highlighted rows, the current instant, links from the lightest style to the darkest, nubs,
    /// bars, summaries, diamonds, future actual markers, criticality and history strips, labels.
    /// </summary>
    internal static unsafe void DrawTile(
        TiledRenderControl.GridRenderTile gridTile,
        GanttControlGeometry.TileGeometry geom,
        Matrix ISToRS,
        bool showBarHistory,
        bool showExceptionLines,
        bool excel,
        GanttRenderResources res) {
        var tile = gridTile.Tile;
        var wb = tile.Resources.WriteableBitmapRef;
        var g = tile.Resources.Graphics;
        var o = tile.RSToTSOffset;
        // fill takes a rectangle in RS with exclusive Right and Bottom, and passes its inclusive
        // pixel edges in tile space to DrawRectangle.
        void fill(IntRect rectRS, int color) =>
            wb.DrawRectangle(rectRS.Left + o.X, rectRS.Right - 1 + o.X, rectRS.Top + o.Y, rectRS.Bottom - 1 + o.Y, color);
        // outline draws four bands of the given thickness along the rectangle's edges. The bottom
        // and right bands are placed thickness pixels in from the far edge, so the border stays
        // within the rectangle.
        void outline(IntRect rectRS, int color, int thickness) {
            var r = rectRS + o;
            wb.DrawHorizontalLine(r.Left, r.Right - 1, r.Top, color, thickness);
            wb.DrawHorizontalLine(r.Left, r.Right - 1, r.Bottom - thickness, color, thickness);
            wb.DrawVerticalLine(r.Top, r.Bottom - 1, r.Left, color, thickness);
            wb.DrawVerticalLine(r.Top, r.Bottom - 1, r.Right - thickness, color, thickness);
        }

        // Lane shading goes first because it overwrites whole rows of each lane, stride included,
        // and would erase anything drawn before it.
        fillTileWithStripedLanes(gridTile, geom.Lanes, geom.CurrentInterval, ISToRS, res.laneShadingCache);

        // Exception lines mark the edges of the demarcated (exceptional) intervals of each lane.
        if (showExceptionLines) {
            foreach (var lane in geom.Lanes) {
                foreach (var interval in lane.ShadingGeometry.DemarcatedIntervalsXIS) {
                    foreach (var xIS in stackalloc[] { interval.Start, interval.Finish }) {
                        // Demarcated edges are in IS, so they are mapped to RS with the matrix and
                        // then shifted to tile pixels. The 1-on, 2-off pattern is phased by the
                        // tile's Y offset.
                        var x = (int)(xIS * ISToRS.M11 + ISToRS.OffsetX) + o.X;
                        drawDottedVerticalLine(wb, lane.StartYTS, lane.FinishYTS, x, DemarcatedRegionColor, 1, 2, o.Y);
                    }
                }
            }
        }

        foreach (var rowYRS in geom.HighlightedRows) {
            // Each highlighted row gets a band of HighlightThickness at its top and another band
            // ending at its inclusive Finish, both across the full tile width.
            wb.DrawHorizontalLine(0, wb.PixelWidth - 1, rowYRS.Start + o.Y, HighlightOrange, GanttControlGeometry.HighlightThickness);
            wb.DrawHorizontalLine(0, wb.PixelWidth - 1, rowYRS.Finish + 1 - GanttControlGeometry.HighlightThickness + o.Y, HighlightOrange, GanttControlGeometry.HighlightThickness);
        }

        if (geom.CurrentInstant is int currentInstant) {
            // The current instant is already in RS, and it becomes a 2-pixel line through the
            // tile's full height.
            wb.DrawVerticalLine(0, wb.PixelHeight - 1, currentInstant + o.X, CurrentInstantColor, 2);
        }

        // Styles run from lightest to darkest, so darker links end up on top where they cross
        // lighter ones. Dotted styles use 2-on, 2-off dashes phased by the tile offset and ignore
        // thickness. Only Dark links are 2 pixels thick, and only they get the large arrowheads.
        foreach (var style in stackalloc[] { LinkStyle.InactiveDotted, LinkStyle.Dotted, LinkStyle.Light, LinkStyle.Dark }) {
            var color = style switch {
                LinkStyle.InactiveDotted => InactiveDottedLinkColor,
                LinkStyle.Dotted => DottedLinkColor,
                LinkStyle.Light => ThinSolidLinkColor,
                _ => ThickSolidLinkColor,
            };
            var isDotted = style is LinkStyle.InactiveDotted or LinkStyle.Dotted;
            var thickness = style == LinkStyle.Dark ? 2 : 1;
            void horizontal(List<(IntPoint, IntPoint)> lines) {
                foreach (var (p1, p2) in lines) {
                    // A horizontal segment takes its row from p1 alone. Solid lines order the X
                    // ends with min and max, and the dotted helper orders them itself.
                    if (isDotted) drawDottedHorizontalLine(wb, p1.X + o.X, p2.X + o.X, p1.Y + o.Y, color, 2, 2, o.X);
                    else wb.DrawHorizontalLine(Math.Min(p1.X, p2.X) + o.X, Math.Max(p1.X, p2.X) + o.X, p1.Y + o.Y, color, thickness);
                }
            }
            horizontal(geom.HorizontalLines(style));
            horizontal(geom.ArrowTailLinesLeft(style));
            horizontal(geom.ArrowTailLinesRight(style));
            foreach (var (p1, p2) in geom.VerticalLines(style)) {
                if (isDotted) drawDottedVerticalLine(wb, p1.Y + o.Y, p2.Y + o.Y, p1.X + o.X, color, 2, 2, o.Y);
                else wb.DrawVerticalLine(Math.Min(p1.Y, p2.Y) + o.Y, Math.Max(p1.Y, p2.Y) + o.Y, p1.X + o.X, color, thickness);
            }
            // External arrowheads stand for links that leave the schedule and take their own colour.
            foreach (var (topLeft, type) in geom.RightArrowheads(style)) {
                var headColor = type == GanttControlGeometry.ArrowheadType.Normal ? color : ExternalArrowColor;
                if (style == LinkStyle.Dark) drawLargeRightArrowhead(wb, topLeft + o, headColor);
                else drawRightArrowhead(wb, topLeft + o, headColor);
            }
            foreach (var (topRight, type) in geom.LeftArrowheads(style)) {
                var headColor = type == GanttControlGeometry.ArrowheadType.Normal ? color : ExternalArrowColor;
                if (style == LinkStyle.Dark) drawLargeLeftArrowhead(wb, topRight + o, headColor);
                else drawLeftArrowhead(wb, topRight + o, headColor);
            }
        }

        foreach (var (p1, p2) in geom.NubOffsetLines) {
            // The segment's direction picks the colour: a segment whose p2 lies to the right of p1
            // uses the start colour, and any other uses the finish colour.
            drawNubOffsetLine(wb, Math.Min(p1.X, p2.X) + o.X, Math.Max(p1.X, p2.X) + o.X, p1.Y + o.Y, p2.X > p1.X ? NubOffsetStartColor : NubOffsetFinishColor);
        }
        foreach (var nub in geom.Nubs) {
            fill(nub.rect, nub.isForecast ? BarNubForecastColor : BarNubActualColor);
        }

        // Actual parts are filled before forecast parts, so a forecast rectangle covers an actual
        // one where the two overlap.
        foreach (var (rect, isPhantom) in geom.ActualRects) {
            fill(rect, isPhantom ? ActualPartPhantomBackground : ActualPartBackground);
        }
        foreach (var bar in geom.ForecastRects) {
            // The dark or light shade picks the colour family, and the phantom flag picks the
            // paler member. For a split bar of height 12 at Top 100, the band starts at 104 and is
            // 4 pixels tall. Math.Max keeps at least one row for bars shorter than 3 pixels.
            var color = bar.shade == BarShade.Dark
                ? (bar.isPhatom ? ForecastPartPhantomDarkBackground : ForecastPartDarkBackground)
                : (bar.isPhatom ? ForecastPartPhantomLightBackground : ForecastPartLightBackground);
            // A split bar is drawn as a band through the middle third of the bar.
            fill(bar.isSplit ? new IntRect(bar.rect.Left, bar.rect.Top + bar.rect.Height / 3, bar.rect.Width, Math.Max(1, bar.rect.Height / 3)) : bar.rect, color);
            // The outline is drawn after the fill, so the driving border sits on top of it. It
            // uses the full rect even when the bar is split.
            if (bar.isDrivingTarget) outline(bar.rect, DrivingBorderColor, DrivingBorderWidth);
        }

        foreach (var summary in geom.ActualSummaryRects) {
            fill(summary.rect, summary.isGhost ? ActualPartSummaryGhostBackground : ActualPartSummaryBackground);
        }
        foreach (var summary in geom.ForecastSummaryRects) {
            fill(summary.rect, summary.isGhost ? ForecastPartSummaryGhostBackground : ForecastPartSummaryBackground);
            // A double bounder closes both ends with a chevron in the roll-up colour.
            if (summary.isDoubleBounder) {
                // The chevrons take half the bar height as halfThickness, so they cover the bar's
                // height, and they are 3 pixels thick. The left chevron tips at the bar's left
                // edge, and the right one tips two pixels past the bar's last column.
                var r = summary.rect + o;
                var centerY = r.Top + r.Height / 2;
                var color = summary.isGhost ? ForecastPartSummaryPathRollupGhostColor : ForecastPartSummaryPathRollupColor;
                drawLeftArrow(wb, r.Left, centerY, r.Height / 2, color, 3);
                drawRightArrow(wb, r.Right - 1, centerY, r.Height / 2, color, 3);
            }
        }

        // The diamond paths are built at the origin, so each is drawn by translating Graphics and
        // then resetting it.
        void drawDiamond(IntRect rectRS, System.Drawing.Brush brush, Pen borderPen) {
            var r = rectRS + o;
            // The diamond path has a fixed size of 23, so only the centre of the rect is used and
            // every diamond is drawn at the same size.
            g.TranslateTransform(r.Left + r.Width / 2f, r.Top + r.Height / 2f);
            g.FillPath(brush, res.diamondPath);
            if (borderPen != null) g.DrawPath(borderPen, res.diamondPath);
            // ResetTransform must follow each draw because the Graphics is shared by the whole
            // tile, including the label text drawn last.
            g.ResetTransform();
        }
        foreach (var (rect, isPhantom) in geom.ActualDiamonds) {
            // Actual diamonds are filled without a border.
            drawDiamond(rect, isPhantom ? res.actualPartPhantomBackgroundBrush : res.actualPartBackgroundBrush, null);
        }
        foreach (var diamond in geom.ForecastDiamonds) {
            var isDark = diamond.shade == BarShade.Dark;
            var brush = isDark
                ? (diamond.isPhatom ? res.forecastPartPhantomDarkBackgroundBrush : res.forecastPartDarkBackgroundBrush)
                : (diamond.isPhatom ? res.forecastPartPhantomLightBackgroundBrush : res.forecastPartLightBackgroundBrush);
            // Pen choice: a driving target always gets the 2-pixel black border. Otherwise a
            // phantom gets a dashed border, black for the dark shade and green for the light one,
            // and any other diamond gets no border.
            var pen = diamond.isDrivingTarget ? res.blackDrivingBorderPen
                : diamond.isPhatom ? (isDark ? res.blackPhantomPen : res.greenPhantomPen)
                : null;
            drawDiamond(diamond.rect, brush, pen);
        }

        // Future actual markers are plain fills in one colour. They are drawn after bars and
        // diamonds, so they show over them.
        foreach (var rect in geom.FutureActualStarts) {
            fill(rect, FutureActualColor);
        }
        foreach (var rect in geom.FutureActualFinishes) {
            fill(rect, FutureActualColor);
        }

        // Criticality runs along the bottom 3 pixels of the bar.
        foreach (var strip in geom.CriticalityStrips) {
            // The strip covers rows Finish - 2 to Finish inclusive. Near-critical intervals go
            // first so critical ones cover them. Each index range is inclusive, and the IsEmpty
            // test stops the loop when a strip has no entries.
            var stripY = new IntInterval(strip.ExtentYRS.Finish - 2, strip.ExtentYRS.Finish);
            var buffers = strip.Buffers;
            for (var i = strip.NearCriticalIndices.Start; !strip.NearCriticalIndices.IsEmpty && i <= strip.NearCriticalIndices.Finish; i++) {
                var x = buffers.NearCriticalIntervalsXRS[i];
                wb.DrawRectangle(x.Start + o.X, x.Finish + o.X, stripY.Start + o.Y, stripY.Finish + o.Y, strip.IsGhost ? NonCriticalGrayGhost : NonCriticalGray);
            }
            for (var i = strip.CriticalIndices.Start; !strip.CriticalIndices.IsEmpty && i <= strip.CriticalIndices.Finish; i++) {
                var x = buffers.CriticalIntervalsXRS[i];
                wb.DrawRectangle(x.Start + o.X, x.Finish + o.X, stripY.Start + o.Y, stripY.Finish + o.Y, strip.IsGhost ? CriticalRedGhost : CriticalRed);
            }
        }

        // History runs in a 3-pixel strip just above the bar; instants are small chevrons in it,
        // pointing right for a delay and left for an acceleration.
        if (showBarHistory) {
            foreach (var strip in geom.HistoryStrips) {
                // top sits four rows above the bar's first row, so the strip covers rows Start - 4
                // to Start - 2 and leaves one clear row above the bar.
                var top = strip.ExtentYRS.Start - 4 + o.Y;
                for (var i = strip.IntervalsIndices.Start; !strip.IntervalsIndices.IsEmpty && i <= strip.IntervalsIndices.Finish; i++) {
                    var interval = strip.IntervalsBuffer[i];
                    // Colour precedence: actual execution is green whatever its criticality, then
                    // critical is blue, then out-of-sequence execution is grey, and the rest are
                    // dark. The ghost flag picks paler versions of the blue and the dark.
                    var color = interval.EventType == ActivityEventType.ActivityActual ? ExecutionGreen
                        : interval.Criticality == ActivityEventCriticality.Critical ? (strip.IsGhost ? CriticalBlueGhost : CriticalBlue)
                        : interval.EventType == ActivityEventType.OutOfSequenceExecution ? NonCriticalOos
                        : strip.IsGhost ? NonCriticalBlackGhost : NonCriticalBlack;
                    // History intervals are in IS. Math.Max keeps the sliver at least one pixel
                    // wide when the interval maps to a single column.
                    var x1 = (int)(interval.Start * ISToRS.M11 + ISToRS.OffsetX) + o.X;
                    var x2 = (int)(interval.Finish * ISToRS.M11 + ISToRS.OffsetX) + o.X;
                    wb.DrawRectangle(x1, Math.Max(x1, x2 - 1), top, top + 2, color);
                }
                for (var i = strip.InstantsIndices.Start; !strip.InstantsIndices.IsEmpty && i <= strip.InstantsIndices.Finish; i++) {
                    var instant = strip.InstantsBuffer[i];
                    var x = (int)(instant.Instant * ISToRS.M11 + ISToRS.OffsetX) + o.X;
                    // Instants ignore the ghost flag. Chevrons are centred on the strip's middle
                    // row with halfThickness 2, covering rows top - 1 to top + 3. Any other event
                    // type becomes a vertical tick from top - 2 to top + 4.
                    var color = instant.Criticality == ActivityEventCriticality.Critical ? CriticalBlue : NonCriticalBlack;
                    if (instant.EventType == ActivityEventType.Acceleration) drawLeftArrow(wb, x, top + 1, 2, color, 2);
                    else if (instant.EventType == ActivityEventType.Delay) drawRightArrow(wb, x, top + 1, 2, color, 2);
                    else wb.DrawVerticalLine(top - 2, top + 4, x, color);
                }
            }
        }

        foreach (var (posRS, text, shade) in geom.LabelStrings) {
            var brush = shade switch {
                GanttControlGeometry.LabelShade.Dark => System.Drawing.Brushes.Black,
                GanttControlGeometry.LabelShade.Medium => System.Drawing.Brushes.DimGray,
                _ => System.Drawing.Brushes.Gray,
            };
            // Labels are drawn last through GDI+, so text sits over every other layer. posRS is
            // the text's top-left corner in RS.
            g.DrawString(text, res.labelFont, brush, (posRS + o).ToPointF());
        }
    }

    /// <summary>
    /// Drawing objects for one DrawTiles call at a time, handed out by the static pool. The brushes
    /// repeat the int colour constants of the bars; for example 219, 227, 219 is
    /// ActualPartBackground. This way diamonds drawn with GDI+ match bars written as raw pixels.
    /// laneShadingCache holds, for each shading profile id, the row range already painted in the
    /// current tile.
    /// </summary>
    public class GanttRenderResources {
        public readonly Font debugFont = new(FontFamily.GenericSansSerif, 11, FontStyle.Bold);
        /// <summary>
        /// The size is given in pixels, so labels are 11 pixels high in the tile bitmap.
        /// </summary>
        public readonly Font labelFont = new(FontFamily.GenericSansSerif, 11, GraphicsUnit.Pixel);

        public readonly Pen redDebugPen = new(Color.Red, 1);

        public readonly Brush actualPartBackgroundBrush = new SolidBrush(Color.FromArgb(219, 227, 219));
        public readonly Brush actualPartPhantomBackgroundBrush = new SolidBrush(Color.FromArgb(227, 235, 227));

        public readonly Brush forecastPartLightBackgroundBrush = new SolidBrush(Color.FromArgb(255, 144, 208, 159));
        public readonly Brush forecastPartPhantomLightBackgroundBrush = new SolidBrush(Color.FromArgb(255, 205, 237, 213));
        public readonly Brush forecastPartDarkBackgroundBrush = new SolidBrush(Color.FromArgb(255, 183, 15, 15));
        public readonly Brush forecastPartPhantomDarkBackgroundBrush = new SolidBrush(Color.FromArgb(255, 192, 137, 137));

        public readonly System.Drawing.Drawing2D.GraphicsPath diamondPath = SdHelpers.GetDiamond(new PointF(0, 0), 23);
        public readonly System.Drawing.Drawing2D.GraphicsPath diamondTopHalfPath = SdHelpers.GetDiamondTopHalf(new PointF(0, 0), 23);

        /// <summary>
        /// Dashed borders of 6 on and 3 off for phantom diamonds. The green matches
        /// ForecastPartLightBackground.
        /// </summary>
        public readonly Pen greenPhantomPen = new Pen(Color.FromArgb(255, 144, 208, 159), 1) { DashStyle = System.Drawing.Drawing2D.DashStyle.Custom, DashPattern = new float[] { 6, 3 } };
        public readonly Pen blackPhantomPen = new Pen(Color.Black, 1) { DashStyle = System.Drawing.Drawing2D.DashStyle.Custom, DashPattern = new float[] { 6, 3 } };
        public readonly Pen blackDrivingBorderPen = new Pen(Color.Black, 2);

        public readonly Dictionary<int, (int startY, int finishY)> laneShadingCache = new();

        public GanttRenderResources(DpiScale scale) {
        }
    }

    public enum Themes {
        Normal,
        Excel,
    }
}
