/*
 * Draws a network of vertices and edges into a WPF WriteableBitmap by having System.Drawing (GDI+)
 * paint straight into the bitmap's locked back buffer. Render stores the newest request under a
 * lock, and consumeQueuedRendering drains it on the calling thread. Each round sorts the visible
 * edges into one list per pen style, copies the vertices, and then paints in a fixed order:
 * background, selection marks, edges, vertex shapes, then labels. The WriteableBitmap is reused
 * while the requested size stays the same, and it is handed to publishSource only when a new one
 * is allocated. Capsule and diamond outlines are built once around the origin and placed at each
 * vertex with a translation.
 */
using Zenbera.Shared;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using GdiColor = System.Drawing.Color;
using GdiRectangle = System.Drawing.Rectangle;
using GdiRectangleF = System.Drawing.RectangleF;
using GdiPoint = System.Drawing.Point;
using GdiPointF = System.Drawing.PointF;
using GdiSize = System.Drawing.Size;
using GdiSizeF = System.Drawing.SizeF;
using GdiBitmap = System.Drawing.Bitmap;
using GdiGraphics = System.Drawing.Graphics;
using GdiPen = System.Drawing.Pen;
using GdiBrush = System.Drawing.Brush;
using GdiSolidBrush = System.Drawing.SolidBrush;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;
using GdiDrawing2DPath = System.Drawing.Drawing2D.GraphicsPath;
using GdiDrawing2DMatrix = System.Drawing.Drawing2D.Matrix;
using GdiDrawing2DCompositingQuality = System.Drawing.Drawing2D.CompositingQuality;
using GdiDrawing2DSmoothingMode = System.Drawing.Drawing2D.SmoothingMode;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Zenbera.Views {
    /// <summary>
    /// Provides functionality to render pert networks using the <c>System.Drawing</c>
    /// library.
    /// </summary>
    internal class TreeRenderer {
        /// <summary>
        /// Called with the WriteableBitmap each time a new one is allocated; repaints into an
        /// existing bitmap are not published again.
        /// </summary>
        private readonly Action<BitmapSource> publishSource;
        private readonly Dispatcher dispatcher;
        private readonly double scaleX;
        private readonly double scaleY;
        private readonly double marginX;
        private readonly double marginY;
        /// <summary>
        /// Holds at most one pending request (inputs, size, tree-to-bitmap matrix, near-critical
        /// bound); a null inputs value marks it empty, and a newer request overwrites an older one
        /// that has not been drawn yet.
        /// </summary>
        private (NetworkRenderInputs?, Size, Matrix, double) queuedRendering;
        private Task? renderTask;
        /// <summary>
        /// Size of the last request drawn, compared with each new size to decide whether wb must be
        /// reallocated.
        /// </summary>
        private Size? currentSize;
        /// <summary>
        /// Reused from round to round and reallocated only when the requested size changes.
        /// </summary>
        private WriteableBitmap wb;
        /// <summary>
        /// Both ids are read from the inputs on every round by copyDataToBuffers and index
        /// rendering.VertexData in render.
        /// </summary>
        private int? selectedVertexId;
        private int? highlightedVertexId;
        /// <summary>
        /// These outlines are centred on the origin and built once by initRenderResources, so they
        /// do not follow later changes to the radius fields. They are drawn after a
        /// TranslateTransform to the vertex centre.
        /// </summary>
        private GdiDrawing2DPath vCapsulePath;
        private GdiDrawing2DPath vCapsuleHighlightPath;
        private GdiDrawing2DPath vCapsuleAddedPath;
        private GdiDrawing2DPath vCapsuleLargeHolePath;
        private GdiDrawing2DPath vCapsuleSmallHolePath;
        private GdiDrawing2DPath vCapsuleTopHalfPath;
        private GdiDrawing2DPath vCapsuleBottomHalfPath;
        private GdiDrawing2DPath diamondPath;
        private GdiDrawing2DPath diamondHighlightPath;
        private GdiDrawing2DPath diamondAddedPath;
        private GdiDrawing2DPath diamondLargeHolePath;
        private GdiDrawing2DPath diamondSmallHolePath;
        /// <summary>
        /// A 3-pixel-high band through the capsule's centre, used for the middle-slice colour of
        /// capsule colour sets.
        /// </summary>
        private GdiRectangleF midSliceRect;
        /// <summary>
        /// Maps an ARGB int to its brush so that each colour gets only one brush per renderer.
        /// </summary>
        private readonly Dictionary<int, GdiBrush> brushCache = new();
        /// <summary>
        /// Guards queuedRendering and renderTask; the drawing itself runs outside the lock.
        /// </summary>
        private object renderLock = new();

        /// <summary>
        /// One list per pen style, refilled on every round by copyDataToBuffers; the order in which
        /// render walks them decides which styles lie on top.
        /// </summary>
        private readonly List<EdgeStaticData> xrayEdges = new();
        private readonly List<EdgeStaticData> addedEdges = new();
        private readonly List<EdgeStaticData> veryLightEdges = new();
        private readonly List<EdgeStaticData> lightEdges = new();
        private readonly List<EdgeStaticData> mediumEdges = new();
        private readonly List<EdgeStaticData> medDottedEdges = new();
        private readonly List<EdgeStaticData> darkEdges = new();
        private readonly List<EdgeStaticData> darkDottedEdges = new();
        private readonly List<EdgeStaticData> mediumHighlightedEdges = new();
        private readonly List<EdgeStaticData> medDottedHighlightedEdges = new();
        private readonly List<EdgeStaticData> darkHighlightedEdges = new();
        private readonly List<EdgeStaticData> darkDottedHighlightedEdges = new();
        /// <summary>
        /// Vertices other than VertexStyle.Extra, with the labelled subset kept separately so the
        /// label pass does not scan every vertex.
        /// </summary>
        private readonly List<StableVertexData> vertices = new();
        private readonly List<StableVertexData> verticesWithVisibleLabels = new();
        /// <summary>
        /// Flat int list of colour sets: a vertex's colorSetId points at a type entry, followed by
        /// one or two ARGB colour entries.
        /// </summary>
        private readonly List<int> colorSets = new();

        private readonly GdiPen veryThinPen = new(GdiColor.FromArgb(230, 230, 230), 1);
        private readonly GdiPen thinPen = new(GdiColor.FromArgb(218, 218, 218), 2);
        private readonly GdiPen medPen = new(GdiColor.FromArgb(255, 207, 76), 2);
        private readonly GdiPen thickPen = new(GdiColor.FromArgb(0, 0, 0), 4);
        /// <summary>
        /// GDI+ scales DashPattern entries by the pen width, so this 4-pixel pen draws 2-pixel
        /// dashes with 2-pixel gaps, and the 2-pixel dotted pens draw 1-pixel dashes.
        /// </summary>
        private readonly GdiPen thickDottedPen = new(GdiColor.FromArgb(0, 0, 0), 4) { DashPattern = new float[] { 0.5f, 0.5f } };
        private readonly GdiPen medDottedPen = new(GdiColor.FromArgb(255, 207, 76), 2) { DashPattern = new float[] { 0.5f, 0.5f } };
        /// <summary>
        /// With width 2, the pattern {2, 2} gives 4-pixel dashes and 4-pixel gaps.
        /// </summary>
        private readonly GdiPen xrayPen = new(GdiColor.DarkRed, 2) { DashPattern = new float[] { 2, 2 } };
        private readonly GdiPen addedPen = new(GdiColor.FromArgb(0, 145, 0), 2);
        private readonly GdiPen addedDottedPen = new(GdiColor.FromArgb(0, 145, 0), 2) { DashPattern = new float[] { 2, 1 } };
        private readonly GdiPen medHighlightPen = new(GdiColor.FromArgb(248, 228, 148), 2);
        private readonly GdiPen medDottedHighlightPen = new(GdiColor.FromArgb(248, 228, 148), 2) { DashPattern = new float[] { 0.5f, 0.5f } };
        private readonly GdiPen darkHighlightPen = new(GdiColor.FromArgb(248, 228, 148), 4);
        private readonly GdiPen darkDottedHighlightPen = new(GdiColor.FromArgb(248, 228, 148), 4) { DashPattern = new float[] { 0.5f, 0.5f } };
        private readonly GdiBrush selectedVertexBrush = new GdiSolidBrush(GdiColor.FromArgb(255, 248, 230, 160));
        private readonly GdiPen highlightedVertexPen = new(GdiColor.FromArgb(255, 243, 194, 99), 4);
        /// <summary>
        /// Same colour as backgroundColor, so the holes look punched through to the canvas.
        /// </summary>
        private readonly GdiBrush holeBrush = new GdiSolidBrush(GdiColor.FromArgb(255, 251, 251, 251));
        private readonly GdiBrush medHighlightBrush = new GdiSolidBrush(GdiColor.FromArgb(255, 207, 76));
        private readonly GdiBrush darkHighlightBrush = System.Drawing.Brushes.Black;
        private readonly GdiColor backgroundColor = GdiColor.FromArgb(255, 251, 251, 251);
        private readonly System.Drawing.Font actLabelFont = new("Segoe UI", 8, System.Drawing.FontStyle.Regular);
        private readonly GdiBrush actLabelBackgroundBrush = new GdiSolidBrush(GdiColor.FromArgb(136, 238, 238, 238));

        /// <summary>
        /// Radius of the filled selection disc drawn behind the selected vertex; the highlighted
        /// vertex ring uses this radius plus 2.
        /// </summary>
        private float highlightCircleRad = 16;
        private float circleRad = 6;
        /// <summary>
        /// Ring radius for critical and near-critical vertices: an 8-pixel disc behind a 6-pixel
        /// colour circle leaves a 2-pixel rim.
        /// </summary>
        private float highlightedCircleRad = 8;
        private float addedCircleRad = 7;
        private float largeHoleRad = 4;
        private float smallHoleRad = 2;

        /// <summary>
        /// A three-point buffer reused by drawSmoothEdge to avoid allocating on every edge; its
        /// contents hold only for the duration of one call.
        /// </summary>
        private readonly GdiPointF[] smoothEdgePointBuffer = new GdiPointF[3];

        public TreeRenderer(Action<BitmapSource> publishSource, double scaleX, double scaleY, double marginX, double marginY) {
            this.scaleX = scaleX;
            this.scaleY = scaleY;
            this.marginX = marginX;
            this.marginY = marginY;
            this.publishSource = publishSource;
            // Captures the dispatcher of the thread that constructs the renderer.
            dispatcher = Dispatcher.CurrentDispatcher;
            // Builds the shared paths once, because they depend only on the radius fields.
            initRenderResources();
        }

        /// <summary>
        /// Queues the given rendering and renders all queued renderings.
        /// </summary>
        public void Render(NetworkRenderInputs rendering, Size size, Matrix treeSpaceToBitmapSpace, double nearCriticalUpperBoundInclusive) {
            // Replaces any request still pending, so a burst of calls collapses into drawing only
            // the latest one.
            lock (renderLock) {
                queuedRendering = (rendering, size, treeSpaceToBitmapSpace, nearCriticalUpperBoundInclusive);
            }
            // Runs synchronously on the caller's thread and returns once no request is left
            // pending.
            consumeQueuedRendering();
        }

        /// <summary>
        /// Renders the queued rendering until the queue is empty.
        /// </summary>
        private void consumeQueuedRendering() {
            // Loops so that a request stored by Render during a round is drawn before returning,
            // rather than being left in the slot.
            while (true) {
                NetworkRenderInputs? rendering;
                Size size;
                Matrix treeSpaceToBitmapSpace;
                double nearCriticalUpperBoundInclusive;
                lock (renderLock) {
                    (rendering, size, treeSpaceToBitmapSpace, nearCriticalUpperBoundInclusive) = queuedRendering;
                    // Empties the slot inside the same lock that read it, so a request arriving
                    // afterwards is seen on the next pass and never lost.
                    queuedRendering = (null, default, Matrix.Identity, 0);
                    if (rendering == null) {
                        renderTask = null;
                        return;
                    }
                }
                // A null newBounds means the size is unchanged: the existing bitmap is repainted
                // and not republished.
                Size? newBounds = currentSize == size ? null : size;
                currentSize = size;
                // The back buffer stays locked from here until wbEpilogue runs in the finally
                // block.
                var (width, height, stride, buffer) = wbPrologue(newBounds);
                try {
                    // Wraps the WriteableBitmap's back buffer without copying, so GDI+ writes
                    // directly into the pixels WPF will show.
                    using var bitmap = new GdiBitmap(width, height, stride, GdiPixelFormat.Format32bppArgb, buffer);
                    using var g = GdiGraphics.FromImage(bitmap);
                    render(g, treeSpaceToBitmapSpace, rendering, width, nearCriticalUpperBoundInclusive);
                } finally {
                    // Runs even if drawing throws, so the bitmap is never left locked, and it
                    // publishes only if a new bitmap was allocated this round.
                    wbEpilogue(newBounds.HasValue);
                }
            }
        }

        /// <summary>
        /// Either creates a new <c>WriteableBitmap</c> having the given size or
        /// reuses the internal <c>WriteableBitmap</c>, and locks it for drawing.
        /// </summary>
        private (int, int, int, nint) wbPrologue(Size? newBounds) {
            // Fractional sizes round up to whole pixels, e.g. 100.4 by 50 gives a 101 by 50
            // bitmap.
            if(newBounds != null) {
                // allocate a new WriteableBitmap of the required size
                int wbWidth = (int)Math.Ceiling(newBounds.Value.Width), wbHeight = (int)Math.Ceiling(newBounds.Value.Height);
                // Pbgra32 at 96 DPI, so one bitmap pixel equals one device-independent unit.
                wb = new WriteableBitmap(wbWidth, wbHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null);
            }
            // in lock prologue: get buffer data
            wb.Lock();
            // Returns pixel width, pixel height, row stride in bytes, and the back buffer pointer,
            // which is valid only while the bitmap stays locked.
            return (wb.PixelWidth, wb.PixelHeight, wb.BackBufferStride, wb.BackBuffer);
        }

        /// <summary>
        /// Completes a rendering round using the rendered WriteableBitmap.
        /// </summary>
        private void wbEpilogue(bool publish) {
            // in lock epilogue: complete the WriteableBitmap update process
            wb.AddDirtyRect(new Int32Rect(0, 0, wb.PixelWidth, wb.PixelHeight));
            // Marks the whole bitmap dirty, because every round clears and repaints every pixel.
            wb.Unlock();
            // Repaints of a bitmap already handed out show up through the dirty rectangle, so only
            // a new instance needs to be passed on.
            if (publish) { publishSource(wb); }
        }

        /// <summary>
        /// Initialize drawing facilities that are always reused on each render round.
        /// </summary>
        private void initRenderResources() {
            // Capsules are one pixel narrower than the 6-pixel circles: a radius of 5 gives shapes
            // 10 wide.
            float vCapsuleRad = circleRad - 1;
            float largeHoleCapsuleRad = largeHoleRad - 1;
            float smallHoleCapsuleRad = smallHoleRad - 1;
            // Gives a 10 by 16 capsule centred on the origin with straight sides from y=-3 to y=3.
            // The highlight (14 by 20) and added (12 by 18) outlines each grow it evenly around
            // the centre.
            vCapsulePath = getVerticalCapsule(new GdiRectangleF(-vCapsuleRad, -8, 2 * vCapsuleRad, 16));
            vCapsuleHighlightPath = getVerticalCapsule(new GdiRectangleF(-vCapsuleRad - 2, -10, 2 * vCapsuleRad + 4, 20));
            vCapsuleAddedPath = getVerticalCapsule(new GdiRectangleF(-vCapsuleRad - 1, -9, 2 * vCapsuleRad + 2, 18));
            // Hole capsules use radii 3 and 1, giving 6 by 12 and 2 by 8 shapes.
            vCapsuleLargeHolePath = getVerticalCapsule(new GdiRectangleF(-largeHoleCapsuleRad, -6, 2 * largeHoleCapsuleRad, 12));
            vCapsuleSmallHolePath = getVerticalCapsule(new GdiRectangleF(-smallHoleCapsuleRad, -4, 2 * smallHoleCapsuleRad, 8));
            // The half paths share the full capsule's rectangle, so together they fill the same
            // outline.
            vCapsuleTopHalfPath = getVerticalCapsuleTopHalf(new GdiRectangleF(-vCapsuleRad, -8, 2 * vCapsuleRad, 16));
            vCapsuleBottomHalfPath = getVerticalCapsuleBottomHalf(new GdiRectangleF(-vCapsuleRad, -8, 2 * vCapsuleRad, 16));
            // The diamond size arguments are 14, 19, 15, 9 and 5 with the default radii.
            diamondPath = SdHelpers.GetDiamond(new GdiPointF(0, 0), 2 * circleRad + 2);
            diamondHighlightPath = SdHelpers.GetDiamond(new GdiPointF(0, 0), 2 * circleRad + 7);
            diamondAddedPath = SdHelpers.GetDiamond(new GdiPointF(0, 0), 2 * circleRad + 3);
            diamondLargeHolePath = SdHelpers.GetDiamond(new GdiPointF(0, 0), 2 * largeHoleRad + 1);
            diamondSmallHolePath = SdHelpers.GetDiamond(new GdiPointF(0, 0), 2 * smallHoleRad + 1);
            // Spans y=-1 to y=2 across the capsule's full width.
            midSliceRect = new GdiRectangleF(-vCapsuleRad, -1, 2 * vCapsuleRad, 3);
        }

        /// <summary>
        /// Tries to return a <c>GdiSolidBrush</c> from the cache or creates and
        /// caches one for the given color value.
        /// </summary>
        /// <param name="color">
        /// Color value expressing a 32-bit value consisting of a 24-but ARGB color and
        /// 8 bits of alpha data.
        /// E.g. the value <c>0xFF001DFE</c> has alpha value(byte) <c>0xFF</c> and RGB
        /// components <c>001DFE</c>.
        /// </param>
        /// <returns>A brush of for filling with the given color.</returns>
        private GdiBrush getBrushFromColorInt(int color) {
            // A colour first seen here gets one brush, which is then reused on every later round.
            if (brushCache.TryGetValue(color, out GdiBrush? cachedBrush)) { return cachedBrush; } //cache hit
            // FromArgb(int) reads the top byte as alpha and the remaining three as red, green and
            // blue.
            var newBrush = new GdiSolidBrush(GdiColor.FromArgb(color)); // cache miss
            brushCache.Add(color, newBrush);
            return newBrush;
        }

        /// <summary>
        /// Move info from renderInfo to internal buffers for faster rendering.
        /// This saves us a lot of computations and random lookups in the renderInfo's
        /// dictionaries at rendering time.
        /// </summary>
        private void copyDataToBuffers(NetworkRenderInputs rendering, double nearCriticalUpperBoundInclusive) {
            // Every bucket is refilled from scratch, so nothing carries over from the previous
            // round.
            xrayEdges.Clear();
            addedEdges.Clear();
            veryLightEdges.Clear();
            lightEdges.Clear();
            mediumEdges.Clear();
            medDottedEdges.Clear();
            darkEdges.Clear();
            darkDottedEdges.Clear();
            mediumHighlightedEdges.Clear();
            medDottedHighlightedEdges.Clear();
            darkHighlightedEdges.Clear();
            darkDottedHighlightedEdges.Clear();
            vertices.Clear();
            verticesWithVisibleLabels.Clear();
            colorSets.Clear();
            // Holds the inputs' lock until the method returns, so all the arrays below are read as
            // one consistent snapshot.
            using var _ = rendering.LockInputs();
            rendering.CopyColorSetsTo(colorSets);
            // Copied into fields because render reads them again to draw the selection marks.
            selectedVertexId = rendering.SelectedVertexId.IsNone ? (int?)null : rendering.SelectedVertexId.Item;
            highlightedVertexId = rendering.HighlightedVertexId.IsNone ? (int?)null : rendering.HighlightedVertexId.Item;
            // Networks with 2500 edges or more drop non-tree edges above the near-critical bound
            // entirely; smaller networks draw them with the faintest pen.
            bool isSmallerNetwork = rendering.EdgeStaticData.Length < 2500;
            // EdgeStaticData, EdgeVisibility, EdgeWeights and EdgeStyles are parallel arrays
            // indexed by edge.
            for (int i = 0; i < rendering.EdgeStaticData.Length; i++) {
                if(!rendering.EdgeVisibility[i]) { continue; }
                EdgeStaticData staticData = rendering.EdgeStaticData[i];
                int weight = rendering.EdgeWeights[i];
                switch(rendering.EdgeStyles[i]) {
                    case EdgeStyle.Normal: {
                            // With a bound of 5, a weight of 7 is light or very light, 3 is
                            // medium, and 0 or less is dark.
                            if (weight > nearCriticalUpperBoundInclusive) {
                                if (staticData.isTreeEdge) { lightEdges.Add(staticData); } else if (isSmallerNetwork) {
                                    veryLightEdges.Add(staticData);
                                }
                            } else if (weight > 0) { mediumEdges.Add(staticData); } else { darkEdges.Add(staticData); }
                            break;
                        }
                    case EdgeStyle.XRay: { xrayEdges.Add(staticData); break; }
                    case EdgeStyle.Added: { addedEdges.Add(staticData); break; }
                    // Here a weight at or below the bound goes to the medium dotted list and a
                    // larger one to the dark dotted list.
                    case EdgeStyle.Dotted: {
                            if (weight <= nearCriticalUpperBoundInclusive) { medDottedEdges.Add(staticData); } else { darkDottedEdges.Add(staticData); }
                            break;
                        }
                    case EdgeStyle.DottedHighlighted: {
                            if (weight <= nearCriticalUpperBoundInclusive) {
                                medDottedHighlightedEdges.Add(staticData);
                            } else { darkDottedHighlightedEdges.Add(staticData); }
                            break;
                        }
                    // Highlighted edges ignore the near-critical bound and split only on whether
                    // the weight is positive.
                    case EdgeStyle.Highlighted: {
                            if (weight > 0) {
                                mediumHighlightedEdges.Add(staticData);
                            } else { darkHighlightedEdges.Add(staticData); }
                            break;
                        }
                }
            }
            // map auxiliary edges to coresponding EdgeStaticData
            foreach (AuxEdgeData auxData in rendering.AuxEdges) {
                // Auxiliary edges have no slot in the edge arrays; their geometry is looked up in
                // SinkEdges by predNodeId.
                EdgeStaticData staticData = rendering.SinkEdges[auxData.predNodeId];
                if (auxData.isDotted) {
                    if (auxData.weight <= nearCriticalUpperBoundInclusive) { medDottedEdges.Add(staticData); } else { darkDottedEdges.Add(staticData); }
                    continue;
                }
                // Non-dotted auxiliary edges follow the same weight rules as EdgeStyle.Normal
                // edges, including the size cutoff for very light edges.
                if (auxData.weight > nearCriticalUpperBoundInclusive) {
                    if (staticData.isTreeEdge) { lightEdges.Add(staticData); } else if (isSmallerNetwork) { veryLightEdges.Add(staticData); }
                } else if (auxData.weight > 0) { mediumEdges.Add(staticData); } else { darkEdges.Add(staticData); }
            }
            foreach (VertexData vertexData in rendering.VertexData) {
                // Extra vertices are left out of both the shape pass and the label pass.
                if (vertexData.style == VertexStyle.Extra) { continue; }
                var stableVertexData = new StableVertexData(vertexData);
                vertices.Add(stableVertexData);
                // Only vertices marked to show a label with non-empty text get the extra label
                // pass.
                if (vertexData.showLabel && vertexData.label != "") { verticesWithVisibleLabels.Add(stableVertexData); }
            }
        }

        /// <summary>
        /// Paints in strict layers, and each later layer covers the earlier ones: selection disc
        /// and ring, edges in bucket order, vertex shapes, then labels.
        /// </summary>
        private void render(GdiGraphics g, Matrix treeSpaceToBitmapSpace, NetworkRenderInputs rendering, int canvasWidth, double nearCriticalUpperBoundInclusive) {
            // Must run first, because it sets the id fields and fills the buckets that the rest of
            // this method reads.
            copyDataToBuffers(rendering, nearCriticalUpperBoundInclusive);

            g.CompositingQuality = GdiDrawing2DCompositingQuality.HighQuality;
            g.SmoothingMode = GdiDrawing2DSmoothingMode.HighQuality;
            // Clearing is needed because a reused bitmap still holds the previous round's pixels.
            g.Clear(backgroundColor);

            // Drawn before the edges, so the 32-pixel selection disc stays behind everything else.
            if (selectedVertexId.HasValue) { // draw selected Vertex
                var vertexData = rendering.VertexData[selectedVertexId.Value];
                var bitmapSpaceCenter = SdHelpers.ToTruncatedPointF(treeSpaceToBitmapSpace.Transform(vertexData.center));
                var highlightRect = new GdiRectangleF(bitmapSpaceCenter.X - highlightCircleRad, bitmapSpaceCenter.Y - highlightCircleRad,
                    2 * highlightCircleRad, 2 * highlightCircleRad);
                g.FillEllipse(selectedVertexBrush, highlightRect);
            }
            if (highlightedVertexId.HasValue) { // draw highlighted vertex
                var vertexData = rendering.VertexData[highlightedVertexId.Value];
                var bitmapSpaceCenter = SdHelpers.ToTruncatedPointF(treeSpaceToBitmapSpace.Transform(vertexData.center));
                // The highlight ring uses radius 18, 2 pixels outside the selection disc, so both
                // marks stay visible when one vertex has both.
                var highlightRect = new GdiRectangleF(bitmapSpaceCenter.X - highlightCircleRad - 2, bitmapSpaceCenter.Y - highlightCircleRad - 2,
                    2 * highlightCircleRad + 4, 2 * highlightCircleRad + 4);
                g.DrawEllipse(highlightedVertexPen, highlightRect);
            }

            // draw edges
            foreach (var edge in veryLightEdges) { drawEdge(edge, treeSpaceToBitmapSpace, veryThinPen, g); }
            // Faint and normal-weight lists come first, so the highlighted, added and x-ray edges
            // drawn later lie on top of them.
            foreach (var edge in lightEdges) { drawEdge(edge, treeSpaceToBitmapSpace, thinPen, g); }
            foreach (var edge in mediumEdges) { drawEdge(edge, treeSpaceToBitmapSpace, medPen, g); }
            // Dotted, dark and dark-highlighted lists go through drawSmoothEdge, so a bent edge
            // forms one joined polyline instead of two separate segments.
            foreach (var edge in medDottedEdges) { drawSmoothEdge(edge, treeSpaceToBitmapSpace, medDottedPen, g); }
            foreach (var edge in darkEdges) { drawSmoothEdge(edge, treeSpaceToBitmapSpace, thickPen, g); }
            foreach (var edge in darkDottedEdges) { drawSmoothEdge(edge, treeSpaceToBitmapSpace, thickDottedPen, g); }
            foreach (var edge in mediumHighlightedEdges) { drawEdge(edge, treeSpaceToBitmapSpace, medHighlightPen, g); }
            foreach (var edge in medDottedHighlightedEdges) { drawSmoothEdge(edge, treeSpaceToBitmapSpace, medDottedHighlightPen, g); }
            foreach (var edge in addedEdges) { drawEdge(edge, treeSpaceToBitmapSpace, addedPen, g); }
            foreach (var edge in xrayEdges) { drawEdge(edge, treeSpaceToBitmapSpace, xrayPen, g); }
            foreach (var edge in darkHighlightedEdges) { drawSmoothEdge(edge, treeSpaceToBitmapSpace, darkHighlightPen, g); }
            foreach (var edge in darkDottedHighlightedEdges) { drawSmoothEdge(edge, treeSpaceToBitmapSpace, darkDottedHighlightPen, g); }


            // draw vertices
            float paddedCircleDiameter = 2 * highlightedCircleRad;
            float addedCircleDiameter = 2 * addedCircleRad;
            float circleDiameter = 2 * circleRad;
            float largeHoleDiameter = 2 * largeHoleRad;
            float smallHoleDiameter = 2 * smallHoleRad;
            // Vertices follow the edges, so each shape covers the ends of the edges meeting at its
            // centre.
            foreach (var vertex in vertices) {
                var center = SdHelpers.ToTruncatedPointF(treeSpaceToBitmapSpace.Transform(vertex.center));
                switch (vertex.shape) {
                    case VertexShape.Circle: {
                            // X-ray vertices are drawn as an empty outline in the background
                            // colour and never show weight highlighting or fill colours.
                            if (vertex.style == VertexStyle.XRay) {
                                // hole
                                var holeRect = new GdiRectangleF(center.X - circleRad, center.Y - circleRad, circleDiameter, circleDiameter);
                                g.FillEllipse(holeBrush, holeRect);
                                g.DrawEllipse(xrayPen, holeRect);
                            } else {
                                // critical vertex highlighting
                                if (vertex.weight <= 0) { g.FillEllipse(darkHighlightBrush, new GdiRectangleF(center.X - highlightedCircleRad, center.Y - highlightedCircleRad, paddedCircleDiameter, paddedCircleDiameter)); } else if (vertex.weight <= nearCriticalUpperBoundInclusive) {
                                    g.FillEllipse(medHighlightBrush, new GdiRectangleF(center.X - highlightedCircleRad, center.Y - highlightedCircleRad, paddedCircleDiameter, paddedCircleDiameter));
                                }
                                // The 7-pixel ring of the 2-pixel pen falls between the 6-pixel
                                // colour circle and the 8-pixel highlight disc.
                                if (vertex.isAdded) { g.DrawEllipse(addedPen, new GdiRectangleF(center.X - addedCircleRad, center.Y - addedCircleRad, addedCircleDiameter, addedCircleDiameter)); }

                                // main shape
                                var colorBrush = getBrushFromColorInt(colorSets[vertex.colorSetId + 1]);
                                g.FillEllipse(colorBrush, new GdiRectangleF(center.X - circleRad, center.Y - circleRad, circleDiameter, circleDiameter));

                                // inner holes
                                if (vertex.style == VertexStyle.LargeHole) {
                                    g.FillEllipse(holeBrush, new GdiRectangleF(center.X - largeHoleRad, center.Y - largeHoleRad, largeHoleDiameter, largeHoleDiameter));
                                } else if (vertex.style == VertexStyle.SmallHole) {
                                    g.FillEllipse(holeBrush, new GdiRectangleF(center.X - smallHoleRad, center.Y - smallHoleRad, smallHoleDiameter, smallHoleDiameter));
                                }
                            }
                            break;
                        }
                    case VertexShape.Capsule: {
                            // Since we're drawing vertical capsules, we perform a translation to the rendering origin,
                            // instead of computing many coordinate offsets.
                            g.TranslateTransform(center.X, center.Y);
                            if (vertex.style == VertexStyle.XRay) {
                                g.FillPath(holeBrush, vCapsulePath);
                                g.DrawPath(xrayPen, vCapsulePath);
                            } else {
                                // capsule color set
                                int colorSetType = colorSets[vertex.colorSetId]; // 1 Full, 2 Bottom-top, otherwise middle slice
                                var colorBrushA = getBrushFromColorInt(colorSets[vertex.colorSetId + 1]);

                                // draw highlighting
                                if (vertex.weight <= 0) {
                                    g.FillPath(darkHighlightBrush, vCapsuleHighlightPath);
                                } else if (vertex.weight <= nearCriticalUpperBoundInclusive) {
                                    g.FillPath(medHighlightBrush, vCapsuleHighlightPath);
                                }
                                if (vertex.isAdded) { g.DrawPath(addedPen, vCapsuleAddedPath); }

                                // draw colorset-dependent background
                                if (colorSetType == 1) {
                                    g.FillPath(colorBrushA, vCapsulePath);
                                } else {
                                    var colorBrushB = getBrushFromColorInt(colorSets[vertex.colorSetId + 2]);
                                    if (colorSetType == 2) {
                                        // The bottom half overlaps the top half by one pixel row,
                                        // and the top half is filled afterwards, so no gap shows
                                        // between them.
                                        g.FillPath(colorBrushA, vCapsuleBottomHalfPath);
                                        g.FillPath(colorBrushB, vCapsuleTopHalfPath);
                                    } else { // general case uses centered middle slice colour
                                        g.FillPath(colorBrushA, vCapsulePath);
                                        g.FillRectangle(colorBrushB, midSliceRect);
                                    }
                                }

                                // inner holes
                                if (vertex.style == VertexStyle.LargeHole) {
                                    g.FillPath(holeBrush, vCapsuleLargeHolePath);
                                } else if (vertex.style == VertexStyle.SmallHole) {
                                    g.FillPath(holeBrush, vCapsuleSmallHolePath);
                                }
                            }
                            // Restores the identity transform, which the labels and the other
                            // vertex cases expect.
                            g.ResetTransform();
                            break;
                        }
                    case VertexShape.Diamond: {
                            // Since we're drawing diamonds, we perform a translation to the rendering origin,
                            // instead of computing many coordinate offsets.
                            g.TranslateTransform(center.X, center.Y);
                            if (vertex.style == VertexStyle.XRay) {
                                g.FillPath(holeBrush, diamondPath);
                                g.DrawPath(xrayPen, diamondPath);
                            } else {
                                // Diamonds use one colour only, whatever the colour set type.
                                var colorBrushA = getBrushFromColorInt(colorSets[vertex.colorSetId + 1]);

                                // draw highlighting
                                if (vertex.weight <= 0) {
                                    g.FillPath(darkHighlightBrush, diamondHighlightPath);
                                } else if (vertex.weight <= nearCriticalUpperBoundInclusive) {
                                    g.FillPath(medHighlightBrush, diamondHighlightPath);
                                }
                                if (vertex.isAdded) { g.DrawPath(addedPen, diamondAddedPath); }

                                // draw background
                                g.FillPath(colorBrushA, diamondPath);

                                // inner holes
                                if (vertex.style == VertexStyle.LargeHole) {
                                    g.FillPath(holeBrush, diamondLargeHolePath);
                                } else if (vertex.style == VertexStyle.SmallHole) {
                                    g.FillPath(holeBrush, diamondSmallHolePath);
                                }
                            }
                            // Must run before the next vertex for the same reason as in the
                            // capsule case.
                            g.ResetTransform();
                            break;
                        }
                }
            }

            // draw activity labels
            foreach (var vertex in verticesWithVisibleLabels) {
                var center = SdHelpers.ToTruncatedPointF(treeSpaceToBitmapSpace.Transform(vertex.center));
                var labelSize = g.MeasureString(vertex.label, actLabelFont);
                float halfLabelTxtHeight = labelSize.Height * 0.5f;
                // Example: on an 800-pixel canvas, a vertex at x=760 with a 50-pixel label gives
                // 760+50+10=820, which is not below 800, so the label goes to the left.
                if (center.X + labelSize.Width + 10 < canvasWidth) { // enough space on the right side of end event
                    // The background starts 8 pixels right of the centre (radius 6 plus 2) and
                    // extends 6 pixels past the text, which starts 3 pixels into it.
                    g.FillRectangle(actLabelBackgroundBrush, new GdiRectangleF(center.X + circleRad + 2, center.Y - halfLabelTxtHeight - 1, labelSize.Width + 6, labelSize.Height + 2));
                    g.DrawString(vertex.label, actLabelFont, System.Drawing.Brushes.Black, new GdiPointF(center.X + circleRad + 5, center.Y - halfLabelTxtHeight + 1));
                } else { // draw the label on the left
                    // Mirrors the right side: the background ends 8 pixels left of the centre, and
                    // the text starts 3 pixels inside its left edge.
                    g.FillRectangle(actLabelBackgroundBrush, new GdiRectangleF(center.X - circleRad - 8 - labelSize.Width, center.Y - halfLabelTxtHeight - 1, labelSize.Width + 6, labelSize.Height + 2));
                    g.DrawString(vertex.label, actLabelFont, System.Drawing.Brushes.Black, new GdiPointF(center.X - circleRad - 5 - labelSize.Width, center.Y - halfLabelTxtHeight + 1));
                }
            }
        }

        /// <summary>
        /// Draws the given edge data using two segments with the bend point in the middle
        /// of the edge segments.
        /// </summary>
        private void drawEdge(EdgeStaticData edge, Matrix m, GdiPen pen, GdiGraphics g) {
            // Both ends are the centres of the connected vertices; the vertex shapes drawn later
            // cover these ends.
            var bitmapSpaceCenter1 = SdHelpers.ToTruncatedPointF(m.Transform(edge.center1));
            var bitmapSpaceCenter2 = SdHelpers.ToTruncatedPointF(m.Transform(edge.center2));
            // A bent edge is drawn as two separate segments, each with its own caps, so a dash
            // pattern restarts at the bend.
            if (edge.useMidpoint) {
                var bitmapSpaceMidpoint = SdHelpers.ToTruncatedPointF(m.Transform(edge.midpoint));
                g.DrawLine(pen, bitmapSpaceCenter1, bitmapSpaceMidpoint);
                g.DrawLine(pen, bitmapSpaceMidpoint, bitmapSpaceCenter2);
            } else { g.DrawLine(pen, bitmapSpaceCenter1, bitmapSpaceCenter2); }
        }

        /// <summary>
        /// Same as <see cref="drawEdge(EdgeStaticData, Matrix, GdiPen, GdiGraphics)"/>, but using smooth edges.
        /// </summary>
        private void drawSmoothEdge(EdgeStaticData edge, Matrix m, GdiPen pen, GdiGraphics g) {
            // The conversion matches drawEdge, so the two kinds of edges line up on the same pixel
            // positions.
            var bitmapSpaceCenter1 = SdHelpers.ToTruncatedPointF(m.Transform(edge.center1));
            var bitmapSpaceCenter2 = SdHelpers.ToTruncatedPointF(m.Transform(edge.center2));
            if (edge.useMidpoint) {
                var bitmapSpaceMidpoint = SdHelpers.ToTruncatedPointF(m.Transform(edge.midpoint));
                
                smoothEdgePointBuffer[0] = bitmapSpaceCenter1;
                smoothEdgePointBuffer[1] = bitmapSpaceMidpoint;
                smoothEdgePointBuffer[2] = bitmapSpaceCenter2;
                // A single DrawLines call joins the two segments at the midpoint and continues the
                // dash pattern through the bend.
                g.DrawLines(pen, smoothEdgePointBuffer);
            } else { g.DrawLine(pen, bitmapSpaceCenter1, bitmapSpaceCenter2); }
        }

        /// <summary>
        /// Builds an upright capsule inside rect: a top semicircle over the top width-by-width
        /// square, a bottom semicircle over the bottom one, with straight sides added when the
        /// figure is closed. The rectangle should be at least as tall as it is wide.
        /// </summary>
        private GdiDrawing2DPath getVerticalCapsule(GdiRectangleF rect) {
            float width = rect.Width;
            GdiSizeF ellSize = new(width, width);
            var path = new GdiDrawing2DPath();
            // Starts at the left end of the upper circle's middle and sweeps clockwise over its
            // top to the right end.
            path.AddArc(new GdiRectangleF(rect.Location, ellSize), 180, 180);
            // Starts at the right end of the lower circle's middle and sweeps clockwise under its
            // bottom; closing the figure then draws the left side.
            path.AddArc(new GdiRectangleF(new GdiPointF(rect.X, rect.Bottom - width), ellSize), 0, 180);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// For rect (-5,-8,10,16) this covers y=-8 to y=0: the upper semicircle, straight sides
        /// down to the middle, and a closing line across.
        /// </summary>
        private GdiDrawing2DPath getVerticalCapsuleTopHalf(GdiRectangleF rect) {
            float width = rect.Width;
            GdiSizeF ellSize = new(width, width);
            var path = new GdiDrawing2DPath();
            path.AddArc(new GdiRectangleF(rect.Location, ellSize), 180, 180);
            // Runs right to left at half height, so closing the figure returns to the arc's start
            // along the left side.
            path.AddLine(rect.Right, rect.Top + 0.5f * rect.Height, rect.Left, rect.Top + 0.5f * rect.Height);
            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// For rect (-5,-8,10,16) this covers y=-1 to y=8; the top edge is one pixel above the
        /// middle, so it overlaps the top half by one row.
        /// </summary>
        private GdiDrawing2DPath getVerticalCapsuleBottomHalf(GdiRectangleF rect) {
            float width = rect.Width;
            GdiSizeF ellSize = new(width, width);
            var path = new GdiDrawing2DPath();
            // Runs left to right so the arc that follows starts on the right side, and closing the
            // figure draws the left side.
            path.AddLine(rect.Left, rect.Top + 0.5f * rect.Height - 1, rect.Right, rect.Top + 0.5f * rect.Height - 1);
            path.AddArc(new GdiRectangleF(new GdiPointF(rect.X, rect.Bottom - width), ellSize), 0, 180);
            path.CloseFigure();
            return path;
        }
    }
}
