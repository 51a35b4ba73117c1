using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using Drawing = System.Drawing;

namespace Zenbera.Views;

/// <summary>
/// A custom user control for interactively displaying images that can efficiently represent an arbitrarily large data set
/// such that it can be viewed at any zoom level with acceptable performance. Details not visible at low magnification are
/// lazily rendered on the fly when the renderFunc callback function is triggered by a high magnification zoom operation.
/// </summary>
public partial class TiledRenderControl : UserControl
{
    /// <summary>
    /// <para>Control debug label for distinguishing debug output in cases with multiple controls.</para>
    /// </summary>
    private readonly string debugLabel;

    /// <summary>
    /// <para>All concrete tiles will share this tile width.</para>
    /// </summary>
    private readonly int tileWidth;

    /// <summary>
    /// <para>All concrete tiles will share this tile height.</para>
    /// </summary>
    private readonly int tileHeight;

    /// <summary>
    /// <para>The number of horizontal and vertical pixels of distance between the boundary of the visible tile accumulation
    /// and some additional invisible tile generation. Additional rendering above and beyond what is immediately visible will
    /// improve performance when scrolling and zooming around because rendering lag caused by data access can be mitigated
    /// by anticipating a user's desire to see more of the data space when his cursor approaches the boundary of visible tiles.</para>
    /// </summary>
    private readonly int tileActivationRegionSizeX;

    /// <summary>
    /// <para>The number of horizontal and vertical pixels of distance between the boundary of the visible tile accumulation
    /// and some additional invisible tile generation. Additional rendering above and beyond what is immediately visible will
    /// improve performance when scrolling and zooming around because rendering lag caused by data access can be mitigated
    /// by anticipating a user's desire to see more of the data space when his cursor approaches the boundary of visible tiles.</para>
    /// </summary>
    private readonly int tileActivationRegionSizeY;

    /// <summary>
    /// <para>How should this <see cref="TiledRenderControl"/> enforce scene bounds on its viewport?</para>
    /// </summary>
    private readonly BoundsEnforcementMode boundsEnforcement;

    /// <summary>
    /// <para>This callback function is responsible for executing the actual render logic. In other words once the render
    /// system has figured out what it needs to render and what memory to render it into, the user can decide how that
    /// rendering should proceed via this function.</para>
    /// </summary>
    private readonly Action<RenderRequest> renderFunc;

    /// <summary>
    /// <para>A reusable canvas render transform just for matrices.</para>
    /// </summary>
    private readonly MatrixTransform tileCanvasRenderTransform;

    /// <summary>
    /// <para>The effective translation to the unbounded tile canvas (the full sized canvas that the tiles are
    /// rendered into). When this value changes, all tiles need to change their RenderOnScreenTilePosition values so they
    /// are placed at their proper location once all tiles are rendered.</para>
    /// </summary>
    private IntVector tileCanvasTranslationSS;

    /// <summary>
    /// <para>Pool of reusable/recyclable tile render resources.</para>
    /// </summary>
    private readonly Stack<TileResources> tileResourcesPool;

    /// <summary>
    /// <para>Actively generated and rendered tiles that will be used to render into the <see cref="Image"/>.</para>
    /// <para>These tiles are retained after scroll/zoom cycles.</para>
    /// <para>Insertion is in a random order for XY generation, but for enumeration each tile must be visited.</para>
    /// </summary>
    private readonly List<RenderTile> activeTiles;

    /// <summary>
    /// <para>An operational buffer used to relocate pooled references to and from <see cref="activeTiles"/>.</para>
    /// <para>The motivation for retaining this list is avoidance of memory allocation and deallocations.</para>
    /// </summary>
    private readonly List<RenderTile> activeTilesReleased;

    /// <summary>
    /// <para>An operational buffer used to relocate pooled references to and from <see cref="activeTiles"/>.</para>
    /// <para>The motivation for retaining this list is avoidance of memory allocation and deallocations.</para>
    /// </summary>
    private readonly List<RenderTile> activeTilesRetained;

    /// <summary>
    /// <para>An operational buffer used to relocate pooled references to and from <see cref="activeTiles"/>.</para>
    /// <para>The motivation for retaining this list is avoidance of memory allocation and deallocations.</para>
    /// </summary>
    private readonly List<RenderTile> activeTilesAdded;

    /// <summary>
    /// <para>An operational buffer to prepare tiles for rendering. This is cleared before each use.</para>
    /// </summary>
    private readonly List<RenderTile> tilesToRender;

    /// <summary>
    /// <para>Used to determine an ID for each new tile that is created uniquely during the lifetime of this object.
    /// The purpose of the IDs is to distinguish the resources of recyclable tiles such that their contents can be
    /// reused.</para>
    /// </summary>
    private int nextTileId;

    /// <summary>
    /// <para>Should tile information be rendered for debugging?</para>
    /// </summary>
    private bool showTileDebug = false;

    /// <summary>
    /// <para>An optional fixed X scale factor. If assigned to a non-null value, this forcibly overrides the ratio of
    /// the screen space to the image space for the X dimension. This scale factor is relative to image units and not
    /// device independent units. In other words, it represents the ratio of screen pixels to units of the underlying
    /// image space.</para>
    /// </summary>
    private double? fixedScaleX;

    /// <summary>
    /// <para>An optional fixed Y scale factor. If assigned to a non-null value, this forcibly overrides the ratio of
    /// the screen space to the image space for the Y dimension. This scale factor is relative to image units and not
    /// device independent units. In other words, it represents the ratio of screen pixels to units of the underlying
    /// image space.</para>
    /// </summary>
    private double? fixedScaleY;

    /// <summary>
    /// <para>This overrides the main visible region upon construction, allowing for initialization of the render
    /// control's viewport rectangle with a different size. This would be used by pixel-based data structures to
    /// force a view of the entire scene that might mismatch the aspect ratio of the underlying render control.</para>
    /// </summary>
    private IntRect? mainVisibleRegionSS;

    /// <summary>
    /// <para>The bounds in image space.</para>
    /// </summary>
    private Rect boundsIS;

    /// <summary>
    /// <para>The viewpport (region visible on screen) in the image space, DIPs.</para>
    /// </summary>
    private Rect viewportIS;

    /// <summary>
    /// <para>The bounds in render space.</para>
    /// </summary>
    private IntRect boundsRS;

    /// <summary>
    /// <para>The viewpport (region visible on screen) in the render space, PIs (pixel indices).</para>
    /// <para>The rect should only have its positions (left and top) edited, never size directly, because sizes must remain synced
    /// to the visible screen region. The TranslateOriginOnly function can be used to create a modified change.</para>
    /// </summary>
    private IntRect viewportRS;

    /// <summary>
    /// <para>The affine transform to convert from image space to render space.</para>
    /// </summary>
    private Matrix IStoRS;

    /// <summary>
    /// <para>The affine transform to convert from render space to image space.</para>
    /// </summary>
    private Matrix RStoIS;

    /// <summary>
    /// <para>The affine transform to convert from render space to screen space.</para>
    /// </summary>
    private Matrix RStoSS;

    /// <summary>
    /// <para>The affine transform to convert from image space to screen space.</para>
    /// </summary>
    private Matrix IStoSS;

    /// <summary>
    /// <para>The affine transform to convert from screen space to render space. Useful for performing tile canvas
    /// collision queries with device coordinates.</para>
    /// </summary>
    private Matrix SStoRS;

    /// <summary>
    /// <para>The affine transform to convert from screen space to image space.</para>
    /// </summary>
    private Matrix SStoIS;

    /// <summary>
    /// <para>List pool to avoid garbage production.</para>
    /// </summary>
    private readonly Stack<List<GridRenderTile>> gridTileListPool;

    /// <summary>
    /// <para>Intermediate datastructure for calculating row and column values.</para>
    /// </summary>
    private readonly Dictionary<int, List<GridRenderTile>> rowGrouper;

    /// <summary>
    /// <para>Intermediate datastructure for calculating row and column values.</para>
    /// </summary>
    private readonly Dictionary<int, List<GridRenderTile>> columnGrouper;

    /// <summary>
    /// <para>Answers whether there is a tile at a particular row, where bounds are in render space,
    /// PIs (pixel indices). The inner list is to be sorted by horizontal coordinate.</para>
    /// </summary>
    private readonly List<Row> tileRows;

    /// <summary>
    /// <para>Answers whether there is a tile at a particular column, where bounds are in render space,
    /// PIs (pixel indices). The inner list is to be sorted by vertical coordinate.</para>
    /// </summary>
    private readonly List<Column> tileColumns;

    /// <summary>
    /// <para>The bounds in image space.</para>
    /// </summary>
    public Rect BoundsIS => boundsIS;

    /// <summary>
    /// <para>The viewpport (region visible on screen) in the image space, DIPs.</para>
    /// </summary>
    public Rect ViewportIS => viewportIS;

    /// <summary>
    /// <para>The bounds in render space.</para>
    /// </summary>
    public IntRect BoundsRS => boundsRS;

    /// <summary>
    /// <para>The viewpport (region visible on screen) in the render space, PIs (pixel indices).</para>
    /// </summary>
    public IntRect ViewportRS => viewportRS;

    /// <summary>
    /// <para>The affine transform to convert from image space to render space.</para>
    /// </summary>
    public Matrix ISToRS => IStoRS;

    /// <summary>
    /// <para>The affine transform to convert from render space to image space.</para>
    /// </summary>
    public Matrix RSToIS => RStoIS;

    /// <summary>
    /// <para>The affine transform to convert from render space to screen space.</para>
    /// </summary>
    public Matrix RSToSS => RStoSS;

    /// <summary>
    /// <para>The affine transform to convert from image space to screen space.</para>
    /// </summary>
    public Matrix ISToSS => IStoSS;

    /// <summary>
    /// <para>The affine transform to convert from screen space to render space. Useful for performing tile canvas
    /// collision queries with device coordinates.</para>
    /// </summary>
    public Matrix SSToRS => SStoRS;

    /// <summary>
    /// <para>The affine transform to convert from screen space to image space.</para>
    /// </summary>
    public Matrix SSToIS => SStoIS;

    /// <summary>
    /// <para>Raised when the image space to screen space transform changes.</para>
    /// </summary>
    public event Action? ISToSSChanged;

    /// <summary>
    /// <para>This overrides the main visible region upon construction, allowing for initialization of the render
    /// control's viewport rectangle with a different size. This would be used by pixel-based data structures to
    /// force a view of the entire scene that might mismatch the aspect ratio of the underlying render control.</para>
    /// </summary>
    public IntRect? MainVisibleRegionSS => mainVisibleRegionSS;

    /// <summary>
    /// <para>Create a new <see cref="TiledRenderControl"/>.</para>
    /// </summary>
    /// <param name="debugLabel">Control debug label for distinguishing debug output in cases with multiple controls.</param>
    /// <param name="tileWidth">The width of the tiles in pixels.</param>
    /// <param name="tileHeight">The height of the tiles in pixels.</param>
    /// <param name="tileActivationRegionSizeX">The number of horizontal and vertical pixels of distance between the
    ///     boundary of the visible tile accumulation and some additional invisible tile generation. Additional
    ///     rendering above and beyond what is immediately visible will improve performance when scrolling and zooming
    ///     around because rendering lag caused by data access can be mitigated by anticipating a user's desire to see
    ///     more of the data space when his cursor approaches the boundary of visible tiles.</param>
    /// <param name="tileActivationRegionSizeY">The number of horizontal and vertical pixels of distance between the
    ///     boundary of the visible tile accumulation and some additional invisible tile generation. Additional
    ///     rendering above and beyond what is immediately visible will improve performance when scrolling and zooming
    ///     around because rendering lag caused by data access can be mitigated by anticipating a user's desire to see
    ///     more of the data space when his cursor approaches the boundary of visible tiles.</param>
    /// <param name="boundsEnforcementMode">How should this <see cref="TiledRenderControl"/> enforce scene bounds on its viewport?</param>
    /// <param name="renderFunc">This callback function is responsible for executing the actual render logic. In other
    ///     words once the render system has figured out what it needs to render and what memory to render it into,
    ///     the user can decide how that rendering should proceed via this function.</param>
    public TiledRenderControl(string debugLabel, int tileWidth, int tileHeight, int tileActivationRegionSizeX, int tileActivationRegionSizeY,
        BoundsEnforcementMode boundsEnforcementMode, Action<RenderRequest> renderFunc)
    {
        InitializeComponent();
        this.debugLabel = debugLabel;
        this.tileWidth = tileWidth;
        this.tileHeight = tileHeight;
        this.tileActivationRegionSizeX = tileActivationRegionSizeX;
        this.tileActivationRegionSizeY = tileActivationRegionSizeY;
        this.boundsEnforcement = boundsEnforcementMode;
        this.renderFunc = renderFunc;

        // initialize some reusable resources
        tileCanvasRenderTransform = new();
        tileResourcesPool = new();
        activeTiles = new();
        activeTilesReleased = new();
        activeTilesRetained = new();
        activeTilesAdded = new();
        tilesToRender = new();

        boundsIS = default;
        viewportIS = default;
        boundsRS = default;
        viewportRS = default;

        IStoRS = RStoIS = Matrix.Identity;
        RStoSS = IStoSS = Matrix.Identity;
        SStoRS = SStoIS = Matrix.Identity;

        gridTileListPool = new();
        rowGrouper = new();
        columnGrouper = new();
        tileRows = new();
        tileColumns = new();

        // The transform object is assigned once, and pans replace its Matrix in place.
        TileCanvas.RenderTransform = tileCanvasRenderTransform;
    }

    /// <summary>
    /// <para>Initializes the viewport and bounds (i.e. establish scene size and aspect ratio).</para>
    /// </summary>
    /// <param name="fixedScaleX">Optional forced horizontal ratio between IS and SS, relative to image unit scale.</param>
    /// <param name="fixedScaleY">Optional forced vertical ratio between IS and SS, relative to image unit scale.</param>
    public void InitializeScene(double? fixedScaleX, double? fixedScaleY, Rect boundsIS)
    {
        this.fixedScaleX = fixedScaleX;
        this.fixedScaleY = fixedScaleY;
        this.boundsIS = boundsIS;

        // Before the first layout pass, ActualWidth and ActualHeight are 0. A preset
        // mainVisibleRegionSS takes precedence over them.
        IntRect visibleRegionSS = mainVisibleRegionSS ?? new(0, 0, (int)Math.Ceiling(ActualWidth), (int)Math.Ceiling(ActualHeight));

        // Without a fixed scale, the viewport covers the whole bounds. With one, its size follows
        // from the screen size: 800 pixels at scale 2 give 400 image units.
        double viewportWidthIS = fixedScaleX == null ? boundsIS.Width : (visibleRegionSS.Width / fixedScaleX.Value);
        double viewportHeightIS = fixedScaleY == null ? boundsIS.Height : (visibleRegionSS.Height / fixedScaleY.Value);
        // The viewport starts at image origin (0, 0), not at boundsIS's top-left.
        // constrainViewport may then shift it horizontally.
        setViewportIS(new(0, 0, viewportWidthIS, viewportHeightIS));
    }

    /// <summary>
    /// <para>Update bounds in image space.</para>
    /// </summary>
    /// <param name="render">Should the current viewport be rerendered? This is an optimization to prevent multiple renders when a setter
    /// is called immediately after.</param>
    public void UpdateBounds(Rect boundsIS, bool render = true)
    {
        this.boundsIS = boundsIS;
        // With render false, the new bounds are stored but the transforms, viewportRS and tiles
        // keep the old bounds until the next viewport change.
        if (render)
            setViewportIS(viewportIS);
    }

    /// <summary>
    /// <para>Sets a persistent preferred viewport size for the control.</para>
    /// </summary>
    public void SetMainVisibleRegionSS(IntRect? mainVisibleRegionSS)
    {
        // Returning early on an equal value avoids rebuilding the transforms and re-rendering
        // every tile.
        if (this.mainVisibleRegionSS == mainVisibleRegionSS)
            return;

        this.mainVisibleRegionSS = mainVisibleRegionSS;

        // The image-space size changes only when both a region and a fixed scale are given.
        // Otherwise the old IS size is kept, and setViewportIS derives a new scale from the new
        // screen size.
        double viewportWidthIS = mainVisibleRegionSS == null || fixedScaleX == null ? viewportIS.Width : (mainVisibleRegionSS.Value.Width / fixedScaleX.Value);
        double viewportHeightIS = mainVisibleRegionSS == null || fixedScaleY == null ? viewportIS.Height : (mainVisibleRegionSS.Value.Height / fixedScaleY.Value);
        setViewportIS(new Rect(viewportIS.TopLeft, new Size(viewportWidthIS, viewportHeightIS)));
    }

    /// <summary>
    /// <para>Trigger a rerender of all required tiles.</para>
    /// </summary>
    /// <param name="requestId">An optional ID to associate with the request. This is passed back to the render func
    /// for external identification of the request.</param>
    /// <param name="tileResourceIdsPredicate">Optionally forces a rerender for tiles being rendered so long as
    /// this predicate returns true for their resource ids.</param>
    public void Render(int? requestId = null, Func<int, bool>? tileResourceIdsPredicate = null)
    {
        // Transforms and the tile grid are not recomputed here, so this redraws content for the
        // current view only. With a predicate, only tiles whose resource Id passes are redrawn.
        tilesToRender.Clear();
        if (tileResourceIdsPredicate == null)
        {
            tilesToRender.AddRange(activeTiles);
        }
        else
        {
            tilesToRender.AddRange(activeTiles.Where(tile => tileResourceIdsPredicate(tile.Resources.Id)));
        }

        render(requestId);
    }

    /// <summary>
    /// <para>Transitions the view to the new view.</para>
    /// </summary>
    public void SetViewportIS(Rect viewportIS)
    {
        setViewportIS(viewportIS);
    }

    /// <summary>
    /// <para>Transitions the view to the new view.</para>
    /// </summary>
    public void SetViewportRS(Rect viewportRS)
    {
        // This converts with the current RSToIS, before setViewportIS rebuilds the transforms.
        setViewportIS(GeometryHelpers.TransformIfRectPreserving(RSToIS, viewportRS));
    }

    /// <summary>
    /// <para>Pans the viewport with the specified RS as the new origin.</para>
    /// </summary>
    public void PanViewportRS(IntPoint viewportTopLeftRS)
    {
        // The scale and viewport size stay as they are; only the origin moves.
        panViewportRS(viewportTopLeftRS);
    }
    protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseRightButtonDown(e);
    }

    /// <summary>
    /// <para>Transitions the view to the new view.</para>
    /// </summary>
    private void setViewportIS(Rect viewportIS, bool renderOnlyAddedTiles = false)
    {
        IntRect visibleRegionSS = mainVisibleRegionSS ?? new(0, 0, (int)Math.Ceiling(ActualWidth), (int)Math.Ceiling(ActualHeight));
        // The visible width is at least 40 pixels, even before layout, so the derived X scale
        // stays positive. The height gets no such floor.
        visibleRegionSS = visibleRegionSS.SetWidthHoldLeft(Math.Max(40, visibleRegionSS.Width));

        Rect constrainedViewportIS = constrainViewport(viewportIS, boundsIS);

        // update the affine transforms
        double scaleX = fixedScaleX ?? (constrainedViewportIS.Width == 0 ? 0 : (visibleRegionSS.Width / constrainedViewportIS.Width));  
        // Without a fixed scale, the scale is screen pixels per image unit: 800 visible pixels
        // over a 200-unit-wide viewport give 4. A zero-width or zero-height viewport yields 0
        // here, and the next lines turn that into 1 so RStoIS never divides by zero.
        double scaleY = fixedScaleY ?? (constrainedViewportIS.Height == 0 ? 0 : (visibleRegionSS.Height / constrainedViewportIS.Height)); 

        // correct for divide by zero in cases where only one window edge is colapsed against the last viewport
        if (scaleX == 0) scaleX = 1;
        if (scaleY == 0) scaleY = 1;

        // WPF Matrix.Translate and Scale append, so a point is first shifted by the bounds origin
        // and then scaled. With boundsIS.X = 100 and scaleX = 4, image x = 150 maps to render x =
        // (150 - 100) * 4 = 200. The bounds' top-left always lands on render (0, 0).
        IStoRS = Matrix.Identity;
        IStoRS.Translate(-boundsIS.X, -boundsIS.Y);
        IStoRS.Scale(scaleX, scaleY);

        // The inverse applies the same steps in reverse order: 200 / 4 + 100 = 150. Swapping the
        // Scale and Translate calls here would scale the bounds offset as well.
        RStoIS = Matrix.Identity;
        RStoIS.Scale(1.0 / scaleX, 1.0 / scaleY);
        RStoIS.Translate(boundsIS.X, boundsIS.Y);

        // viewportRS is rounded to whole pixels while viewportIS keeps the unrounded constrained
        // value, so the two can differ by under a pixel after this call. A pan instead derives
        // viewportIS back from the rounded RS rectangle.
        viewportRS = IntRect.Round(GeometryHelpers.TransformIfRectPreserving(IStoRS, constrainedViewportIS));
        this.viewportIS = constrainedViewportIS;
        // This reads the ISToRS property, which returns the IStoRS built above, so it has to stay
        // after that matrix is rebuilt.
        boundsRS = IntRect.Round(GeometryHelpers.TransformIfRectPreserving(ISToRS, boundsIS));

        // RStoSS is a pure translation that puts the viewport's top-left RS pixel at the visible
        // region's top-left, so one render pixel is one screen pixel.
        RStoSS = Matrix.Identity;
        RStoSS.Translate(-viewportRS.Left, -viewportRS.Top);
        RStoSS.Translate(visibleRegionSS.Left, visibleRegionSS.Top);

        // This is captured before IStoSS is replaced, so ISToSSChanged is raised only when the
        // transform actually changes, and only after the render below.
        Matrix prevISToSS = ISToSS;
        IStoSS = IStoRS * RStoSS;

        // SStoRS is the exact inverse of RStoSS, built from the same two offsets with opposite
        // signs.
        SStoRS = Matrix.Identity;
        SStoRS.Translate(-visibleRegionSS.Left, -visibleRegionSS.Top);
        SStoRS.Translate(viewportRS.Left, viewportRS.Top);

        // WPF matrix products apply the left operand first: screen to render, then render to
        // image.
        SStoIS = SStoRS * RStoIS;

        // re-establish render context offsets for active tiles
        for (int i = 0; i < activeTiles.Count; i++)
        {
            // The scale may have changed, so every retained tile is rebuilt with fresh IS and RS
            // extents and transforms. Each tile keeps its grid coordinates and its pooled
            // resources, so its Image stays at the same canvas position.
            RenderTile tile = activeTiles[i];
            IntRect ExtentCS = tile.ExtentCS + tileCanvasTranslationSS;

            IntRect cstssRect = IntRect.Truncate(GeometryHelpers.TransformIfRectPreserving(SStoRS, ExtentCS));
            Rect cstisRect = GeometryHelpers.TransformIfRectPreserving(SStoIS, ExtentCS);

            Matrix renderOffsetMatrix = Matrix.Identity;
            renderOffsetMatrix.Translate(-cstssRect.Left, -cstssRect.Top);

            // RSToTS and RSToTSOffset move the tile's top-left RS pixel to tile pixel (0, 0). A
            // tile at RS (512, 256) gets the offset (-512, -256).
            IntVector renderOffsetIntVector = new(-cstssRect.Left, -cstssRect.Top);
            Matrix ISToTS = IStoRS * renderOffsetMatrix;

            activeTiles[i] = new(this, tileWidth, tileHeight, tile.Coordinates, cstisRect, cstssRect, ISToTS, renderOffsetMatrix, renderOffsetIntVector, tile.Resources);
        }

        // The active region is the visible region grown by the activation margin on every side,
        // then moved into tile canvas space. A visible region of 0,0,800x600 with margins of 256
        // becomes -256,-256,1312x1112. With a canvas translation of (100, 0) it starts at
        // -356,-256.
        IntRect activeRegionCS = new IntRect(visibleRegionSS.Left - tileActivationRegionSizeX, visibleRegionSS.Top - tileActivationRegionSizeY,
            visibleRegionSS.Width + 2 * tileActivationRegionSizeX, visibleRegionSS.Height + 2 * tileActivationRegionSizeY) - tileCanvasTranslationSS;

        // updateTileGrid fills activeTilesAdded, which the next lines read, so it has to run
        // first.
        updateTileGrid(activeRegionCS);

        tilesToRender.Clear();
        // Every caller in this class leaves renderOnlyAddedTiles false. So after a zoom, resize or
        // bounds change every active tile is re-rendered, because the old pixels belong to the
        // previous scale.
        tilesToRender.AddRange(renderOnlyAddedTiles ? activeTilesAdded : activeTiles);

        render(null);

        if (prevISToSS != ISToSS)
            ISToSSChanged?.Invoke();
    }

    /// <summary>
    /// <para>Pans the viewport using the specified upper left corner.</para>
    /// </summary>
    private void panViewportRS(IntPoint viewportTopLeftRS)
    {
        IntRect visibleRegionSS = mainVisibleRegionSS ?? new(0, 0, (int)Math.Ceiling(ActualWidth), (int)Math.Ceiling(ActualHeight));

        // constrain the viewport RS rectangle to the correct aspect ratio because we may manually
        // size it without confirming its aspect ratio with the control
        IntRect prospectiveViewportRS = new(viewportTopLeftRS.X, viewportTopLeftRS.Y, viewportRS.Width, viewportRS.Height);

        // constrain to bounds rectangle that defines what render space is "active"
        IntRect constrainedViewportRS = constrainViewport(prospectiveViewportRS, boundsRS);
        // The offset comes from the constrained rectangle and is taken before viewportRS is
        // overwritten, so it is the distance the view actually moved. The canvas translation then
        // shrinks by the same amount. As a result, ExtentCS + tileCanvasTranslationSS mapped
        // through the new SStoRS still equals the old ExtentRS of every retained tile. Panning 50
        // RS pixels right moves the canvas 50 screen pixels left, and no retained tile needs new
        // content.
        IntVector offsetVectorRS = constrainedViewportRS.TopLeft - viewportRS.TopLeft;
        viewportRS = constrainedViewportRS;
        // viewportIS is derived from the rounded RS rectangle, which keeps the two consistent.
        // IStoRS and RStoIS are left as they are because a pan keeps the scale, and the viewport
        // keeps its current RS size.
        viewportIS = GeometryHelpers.TransformIfRectPreserving(RSToIS, viewportRS);

        // update the RS to SS transform but retain the IS to RS transform since the viewport did not change in scale
        RStoSS = Matrix.Identity;
        // This has the same translation-only form as in setViewportIS; only the viewport origin
        // moved.
        RStoSS.Translate(-viewportRS.Left, -viewportRS.Top);
        RStoSS.Translate(visibleRegionSS.Left, visibleRegionSS.Top);

        Matrix prevISToSS = ISToSS;
        IStoSS = IStoRS * RStoSS;

        SStoRS = Matrix.Identity;
        SStoRS.Translate(-visibleRegionSS.Left, -visibleRegionSS.Top);
        SStoRS.Translate(viewportRS.Left, viewportRS.Top);

        SStoIS = SStoRS * RStoIS;

        // offset canvas and active tiles to reflect the updated tile canvas translation
        tileCanvasTranslationSS -= offsetVectorRS;
        tileCanvasTranslationSSRun.Text = tileCanvasTranslationSS.ToString();

        // Tile images keep their Canvas.Left/Top for as long as they stay in activeTiles. A pan
        // only moves this shared render transform, so its translation has to match
        // tileCanvasTranslationSS.
        Matrix tileCanvasRenderTransformMatrix = Matrix.Identity;
        tileCanvasRenderTransformMatrix.Translate(tileCanvasTranslationSS.X, tileCanvasTranslationSS.Y);
        tileCanvasRenderTransform.Matrix = tileCanvasRenderTransformMatrix;

        IntRect activeRegionCS = new IntRect(visibleRegionSS.Left - tileActivationRegionSizeX, visibleRegionSS.Top - tileActivationRegionSizeY,
            visibleRegionSS.Width + 2 * tileActivationRegionSizeX, visibleRegionSS.Height + 2 * tileActivationRegionSizeY) - tileCanvasTranslationSS;

        updateTileGrid(activeRegionCS);

        tilesToRender.Clear();
        // Only newly generated tiles are rendered. The scale is unchanged and retained tiles keep
        // their RS extent, so their pixels stay valid.
        tilesToRender.AddRange(activeTilesAdded);

        render(null);

        if (prevISToSS != ISToSS)
            ISToSSChanged?.Invoke();
    }

    /// <summary>
    /// <para>Prevent the viewport from exceeding the bounds of the scene. Result rectangle matches the dimensions of
    /// the input viewport.</para>
    /// </summary>
    private IntRect constrainViewport(IntRect viewport, IntRect bounds)
    {
        // Only the horizontal position is constrained. Top, width and height always pass through
        // unchanged.
        IntRect result = viewport;
        switch (boundsEnforcement)
        {
            // The right-edge check runs before the left-edge check. So when the viewport is wider
            // than the bounds, its left edge ends pinned to bounds.Left: with bounds 0..100, a
            // width of 150 and a left of 20, the left goes first to -50 and then to 0.
            case BoundsEnforcementMode.ViewportFullyContained:
                // enforce viewport on right edge of the scene
                if (result.Left > bounds.Right - result.Width)
                    result = result.SetTopLeft(new(bounds.Right - result.Width, result.Top));

                // enforce viewport on left edge of the scene
                if (result.Right < bounds.Left + result.Width)
                    result = result.SetTopLeft(new(result.Left + (bounds.Left + result.Width - result.Right), result.Top));
                break;
            // The viewport's horizontal centre is kept within bounds.Left..bounds.Right. The int
            // cast truncates the half width toward zero, so a width of 101 with bounds.Right 200
            // gives a clamped left of 149.
            case BoundsEnforcementMode.ViewportHalfContained:
                // enforce viewport on right edge of the scene
                if (result.Left > bounds.Right - 0.5 * result.Width)
                    result = result.SetTopLeft(new((int)(bounds.Right - 0.5 * result.Width), result.Top));

                // enforce viewport on left edge of the scene
                if (result.Right < bounds.Left + 0.5 * result.Width)
                    result = result.SetTopLeft(new((int)(result.Left + ((bounds.Left + 0.5 * result.Width) - result.Right)), result.Top));
                break;
            default:
                // Any enum value other than the two handled throws.
                throw new Exception("impossible");
        }
        return result;
    }

    /// <summary>
    /// <para>Prevent the viewport from exceeding the bounds of the scene. Result rectangle matches the dimensions of
    /// the input viewport.</para>
    /// </summary>
    private Rect constrainViewport(Rect viewport, Rect bounds)
    {
        // Same rules as the integer overload but without truncation. Rect is a struct, so setting
        // Location changes only this local copy.
        Rect result = viewport;
        switch (boundsEnforcement)
        {
            case BoundsEnforcementMode.ViewportFullyContained:
                // enforce viewport on right edge of the scene
                if (result.Left > bounds.Right - result.Width)
                    result.Location = new(bounds.Right - result.Width, result.Top);

                // enforce viewport on left edge of the scene
                if (result.Right < bounds.Left + result.Width)
                    result.Location = new(result.Left + (bounds.Left + result.Width - result.Right), result.Top);
                break;
            case BoundsEnforcementMode.ViewportHalfContained:
                // enforce viewport on right edge of the scene
                if (result.Left > bounds.Right - 0.5 * result.Width)
                    result.Location = new((bounds.Right - 0.5 * result.Width), result.Top);

                // enforce viewport on left edge of the scene
                if (result.Right < bounds.Left + 0.5 * result.Width)
                    result.Location = new(result.Left + ((bounds.Left + 0.5 * result.Width) - result.Right), result.Top);
                break;
            default:
                throw new Exception("impossible");
        }
        return result;
    }

    /// <summary>
    /// <para>Given the current active region in the coordinate space of the visible tile canvas, updates the active tiles
    /// to fill the entire region.</para>
    /// </summary>
    private void updateTileGrid(IntRect activeRegionCS)
    {
        void generateTile(int rx, int ry)
        {
            // tileRectRS holds the same rectangle as the tile's ExtentCS: grid cell (-1, 2) with
            // 256-pixel tiles starts at (-256, 512). Adding the canvas translation gives its
            // screen position, which SStoRS and SStoIS then map to render and image space.
            IntRect tileRectRS = new(rx * tileWidth, ry * tileHeight, tileWidth, tileHeight);
            IntRect tileRectCS = tileRectRS + tileCanvasTranslationSS;

            IntRect tileRectSS = IntRect.Truncate(GeometryHelpers.TransformIfRectPreserving(SStoRS, tileRectCS));
            Rect tileRectIS = GeometryHelpers.TransformIfRectPreserving(SStoIS, tileRectCS);

            Matrix renderOffsetMatrix = Matrix.Identity;
            renderOffsetMatrix.Translate(-tileRectSS.Left, -tileRectSS.Top);

            IntVector renderOffsetIntVector = new(-tileRectSS.Left, -tileRectSS.Top);
            Matrix ISToTS = IStoRS * renderOffsetMatrix;

            // Each new tile is recorded as added, so a pan can render only new tiles, and also as
            // active.
            RenderTile tile = new(this, tileWidth, tileHeight, (rx, ry), tileRectIS, tileRectSS, ISToTS,
                renderOffsetMatrix, renderOffsetIntVector, acquireTileResources());
            activeTilesAdded.Add(tile);
            activeTiles.Add(tile);

            // The image is placed at canvas-space coordinates, and the canvas render transform
            // supplies the screen offset.
            Image img = tile.Resources.Image;
            Canvas.SetLeft(img, tileRectRS.Left);
            Canvas.SetTop(img, tileRectRS.Top);
        }

        // These buffers are reused and cleared on each call. activeTilesAdded stays filled
        // afterwards for the caller to render.
        activeTilesRetained.Clear();
        activeTilesReleased.Clear();
        activeTilesAdded.Clear();

        // calculate the grid coordinate bounds of macroscopic frame buffer
        int gridMinX = int.MaxValue;
        // These sentinels become meaningful only once a tile is retained. The branch below does
        // not read them when none is.
        int gridMaxX = int.MinValue;
        int gridMinY = int.MaxValue;
        int gridMaxY = int.MinValue;

        foreach (var tile in activeTiles)
        {
            // Tiles outside the active region give their resources back to the pool. Retained
            // tiles keep their bitmaps.
            if (activeRegionCS.IntersectsWith(tile.ExtentCS))
            {
                (int tx, int ty) = tile.Coordinates;
                gridMinX = Math.Min(gridMinX, tx);
                gridMaxX = Math.Max(gridMaxX, tx);
                gridMinY = Math.Min(gridMinY, ty);
                gridMaxY = Math.Max(gridMaxY, ty);
                activeTilesRetained.Add(tile);
            }
            else
            {
                releaseTileResources(tile.Resources);
                activeTilesReleased.Add(tile);
            }
        }

        // activeTiles now holds only retained tiles, in their previous order, and new tiles are
        // appended after them.
        activeTiles.Clear();
        activeTiles.AddRange(activeTilesRetained);

        if (activeTiles.Count == 0)
        {
            // generate active region from scratch one tile at a time
            int startX = (int)Math.Floor((double)activeRegionCS.Left / tileWidth);
            int startY = (int)Math.Floor((double)activeRegionCS.Top / tileHeight);

            // Counts are measured from the snapped start, so the grid reaches past the far edge. A
            // left edge of -356 and a right edge of 956 with 256-pixel tiles give startX -2 and
            // ceil(1468 / 256) = 6 columns, spanning -512..1024.
            int numRows = (int)Math.Ceiling((activeRegionCS.Bottom - startY * tileHeight) / (double)tileHeight);
            int numCols = (int)Math.Ceiling((activeRegionCS.Right - startX * tileWidth) / (double)tileWidth);

            for (int row = 0; row < numRows; row++)
            {
                for (int col = 0; col < numCols; col++)
                {
                    generateTile(startX + col, startY + row);
                }
            }
        }
        else
        {
            // generate terrace allocation of tiles for retained grid, orienting with respect to each side of the accumulated grid;
            // these can be generated in any order
            int horizontalAllocationLeft = gridMinX * tileWidth;
            // Only the bands outside the retained rectangle gridMinX..gridMaxX by
            // gridMinY..gridMaxY are generated. No cell inside that rectangle is ever filled here.
            int horizontalAllocationRight = gridMaxX * tileWidth + tileWidth;
            int verticalAllocationTop = gridMinY * tileHeight;
            int verticalAllocationBottom = gridMaxY * tileHeight + tileHeight;

            // A count is zero or negative when the retained grid already reaches that edge of the
            // active region, and the matching loop then does nothing. With gridMinY 0, 256-pixel
            // tiles and a region top of -300, ceil(300 / 256) = 2 rows are added above, at rows -1
            // and -2.
            int horizontalAllocationTopCount = (int)Math.Ceiling((verticalAllocationTop - activeRegionCS.Top) / (double)tileHeight);
            int horizontalAllocationBottomCount = (int)Math.Ceiling((activeRegionCS.Bottom - verticalAllocationBottom) / (double)tileHeight);
            int verticalAllocationLeftCount = (int)Math.Ceiling((horizontalAllocationLeft - activeRegionCS.Left) / (double)tileWidth);
            int verticalAllocationRightCount = (int)Math.Ceiling((activeRegionCS.Right - horizontalAllocationRight) / (double)tileWidth);

            // The top and bottom bands span the retained columns plus the new left and right
            // columns, so corner cells are covered. The side bands span only the retained rows.
            int totalGridWidthCount = (gridMaxX - gridMinX + 1) + verticalAllocationLeftCount + verticalAllocationRightCount;
            int totalGridHeightCount = (gridMaxY - gridMinY + 1);

            for (int t = 0; t < horizontalAllocationTopCount; t++)
            {
                for (int l = 0; l < totalGridWidthCount; l++)
                {
                    generateTile(gridMinX - verticalAllocationLeftCount + l, gridMinY - 1 - t);
                }
            }

            for (int r = 0; r < totalGridHeightCount; r++)
            {
                for (int l = 0; l < verticalAllocationLeftCount; l++)
                {
                    generateTile(gridMinX - 1 - l, gridMinY + r);
                }

                for (int l = 0; l < verticalAllocationRightCount; l++)
                {
                    generateTile(gridMaxX + 1 + l, gridMinY + r);
                }
            }

            for (int t = 0; t < horizontalAllocationBottomCount; t++)
            {
                for (int l = 0; l < totalGridWidthCount; l++)
                {
                    generateTile(gridMinX - verticalAllocationLeftCount + l, gridMaxY + 1 + t);
                }
            }
        }
    }

    /// <summary>
    /// <para>Obtain a pooled or new allocation of tile resources.</para>
    /// </summary>
    private TileResources acquireTileResources()
    {
        TileResources resources;
        // A pooled resource keeps its Id, and its Image stays a child of TileCanvas. The canvas
        // therefore holds one Image per resource ever created.
        if (tileResourcesPool.Count > 0)
        {
            resources = tileResourcesPool.Pop();
        }
        else
        {
            // Ids come from a counter that only grows, so each resource's Id is unique for the
            // lifetime of the control. Render's predicate selects tiles by this Id.
            resources = new(nextTileId++, tileWidth, tileHeight);
            TileCanvas.Children.Add(resources.Image);
        }

        resources.Image.Visibility = Visibility.Visible;

        return resources;
    }

    /// <summary>
    /// <para>Release tile resources to the pool.</para>
    /// </summary>
    private void releaseTileResources(TileResources res)
    {
        // Released images are collapsed rather than removed from the canvas, so reuse needs only a
        // visibility change and a new position.
        res.Image.Visibility = Visibility.Collapsed;
        tileResourcesPool.Push(res);
    }

    /// <summary>
    /// <para>Performs one or more renders (or a complete window refresh) of informational and or scene data.</para>
    /// </summary>
    private void render(int? requestId)
    {
        // Nothing is locked or passed to renderFunc when there are no tiles to render.
        if (tilesToRender.Count == 0) return;

        performRendering(requestId, showTileDebug, tilesToRender, viewportIS, ISToRS, RSToIS);
    }

    /// <summary>
    /// <para>Calculate row and column assignments for each render tile and then call the user's render function.</para>
    /// </summary>
    private void performRendering(int? requestId, bool showDebug, List<TiledRenderControl.RenderTile> tiles, Rect viewportIS,
        Matrix ISToRS, Matrix RSToIS)
    {
        // set up row and column grid topologies
        organizeTilesByRowAndColumn(tiles);
        // The request holds references to tileRows and tileColumns, which the next render clears
        // and refills. renderFunc must not keep them past its return.
        RenderRequest arg = new(requestId, showDebug, tileRows, tileColumns, viewportIS, ISToRS, RSToIS);

        // lock all tiles in preparation for externally controlled rendering
        foreach (var tile in tiles)
            tile.Resources.WriteableBitmap.Lock();

        // Every tile's back buffer stays locked for the whole callback, so renderFunc can write
        // pixels during the call.
        try
        {
            renderFunc(arg);
        }
        finally
        {
            // clear dirty regions and unlock
            foreach (var tile in tiles)
            {
                // This runs even when renderFunc throws, so no bitmap is left locked. The whole
                // tile is marked dirty whatever was drawn. AddDirtyRect has to come before Unlock,
                // because WPF accepts it only on a locked bitmap.
                var resource = tile.Resources.WriteableBitmap;
                resource.AddDirtyRect(new(0, 0, resource.PixelWidth, resource.PixelHeight));
                resource.Unlock();
            }
        }
    }

    /// <summary>
    /// <para>Calculate row and column assignments for each render tile.</para>
    /// </summary>
    private void organizeTilesByRowAndColumn(List<TiledRenderControl.RenderTile> tiles)
    {
        // recycle exiting tile lists
        foreach (var tileRow in tileRows)
        {
            // Lists go back to the pool before the outer lists are cleared, so row and column
            // lists are reused instead of reallocated.
            tileRow.Tiles.Clear();
            gridTileListPool.Push(tileRow.Tiles);
        }
        tileRows.Clear();

        foreach (var tileCol in tileColumns)
        {
            tileCol.Tiles.Clear();
            gridTileListPool.Push(tileCol.Tiles);
        }
        tileColumns.Clear();

        // reset grouper values
        rowGrouper.Clear();
        columnGrouper.Clear();

        // The local functions below capture minX and minY, so both must be final before any tile
        // is added.
        int minX = int.MaxValue;
        int minY = int.MaxValue;

        void addToRow(RenderTile tile)
        {
            (int x, int y) = tile.Coordinates;
            // Row and Col are relative to the smallest coordinates among the tiles being rendered,
            // not among all active tiles. Tiles with X from -2 to 3 get Col 0 to 5.
            GridRenderTile rt = new(tile, y - minY, x - minX);
            if (rowGrouper.TryGetValue(y, out var tileList))
            {
                tileList.Add(rt);
            }
            else
            {
                var pooledTileList = gridTileListPool.Count == 0 ? new List<GridRenderTile>() : gridTileListPool.Pop();
                pooledTileList.Add(rt);
                rowGrouper[y] = pooledTileList;
            }
        }

        void addToColumn(RenderTile tile)
        {
            (int x, int y) = tile.Coordinates;
            GridRenderTile rt = new(tile, y - minY, x - minX);
            if (columnGrouper.TryGetValue(x, out var tileList))
            {
                tileList.Add(rt);
            }
            else
            {
                var pooledTileList = gridTileListPool.Count == 0 ? new List<GridRenderTile>() : gridTileListPool.Pop();
                pooledTileList.Add(rt);
                columnGrouper[x] = pooledTileList;
            }
        }

        foreach (var tile in tiles)
        {
            (int x, int y) = tile.Coordinates;
            minX = Math.Min(minX, x);
            minY = Math.Min(minY, y);
        }

        foreach (var tile in tiles)
        {
            addToRow(tile);
            addToColumn(tile);
        }

        // convert the grouping into a list of rows, each sorted in increasing order of column index
        foreach (var (_, tileList) in rowGrouper)
        {
            // Dictionary enumeration order is unspecified, hence the sorts. A list is created only
            // when a tile is added to it, so tileList[0] always exists, and its RS interval is
            // used for the whole row.
            tileList.Sort(default(RowTileComparer));
            tileRows.Add(new(tileList[0].Tile.ExtentRS.IntervalY, tileList));
        }

        // Rows are ordered top to bottom by the start of their RS interval.
        tileRows.Sort(default(RowComparer));

        // convert the grouping into a list of columns, each sorted in increasing order of row index
        foreach (var (_, tileList) in columnGrouper)
        {
            // Columns hold tiles sorted by Y coordinate, then are ordered left to right by the
            // start of their RS interval.
            tileList.Sort(default(ColumnTileComparer));
            tileColumns.Add(new(tileList[0].Tile.ExtentRS.IntervalX, tileList));
        }

        tileColumns.Sort(default(ColumnComparer));
    }

    /// <summary>
    /// <para>A render tile together with its row and column index in the grid of tiles.</para>
    /// </summary>
    public readonly record struct GridRenderTile(RenderTile Tile, int Row, int Col);

    /// <summary>
    /// <para>Describes one row in a grid of tiles.</para>
    /// </summary>
    public readonly record struct Row(IntInterval IntervalYRS, List<GridRenderTile> Tiles);

    /// <summary>
    /// <para>Describes one column in a grid of tiles.</para>
    /// </summary>
    public readonly record struct Column(IntInterval IntervalXRS, List<GridRenderTile> Tiles);

    /// <summary>
    /// <para>An encoding of the latest UI rendering state and how that state is communicated to the user's render callback
    /// function.</para>
    /// </summary>
    public struct RenderRequest
    {
        /// <summary>
        /// <para>An this identifier is used for pairing outgoing requests (that return asynchronously) with the incoming
        /// results (if applicable).</para>
        /// </summary>
        public int? RequestId { get; }

        /// <summary>
        /// <para>Is it okay to show debug information (such as when <see cref="TiledRenderControl"/>) has some special
        /// debugging mode of operation where it's sensible to show some text?</para>
        /// </summary>
        public bool ShowDebug { get; }

        /// <summary>
        /// <para>A list of tile rows in the grid.</para>
        /// </summary>
        public List<Row> TileRows { get; }

        /// <summary>
        /// <para>A list of tile columns in the grid.</para>
        /// </summary>
        public List<Column> TileColumns { get; }

        /// <summary>
        /// <para>The current view window onto image space, DIUs.</para>
        /// </summary>
        public Rect ViewportIS { get; }

        /// <summary>
        /// <para>Converts IS to RS coordinates.</para>
        /// </summary>
        public Matrix ISToRS { get; }

        /// <summary>
        /// <para>Converts RS to IS coordinates.</para>
        /// </summary>
        public Matrix RSToIS { get; }

        /// <summary>
        /// <para>Calculates the list of prospectively colliding tiles with the specified RS rectangle using the internal
        /// row grid for fast access. The <paramref name="collidingTiles"/> argument is cleared first, so it is not necessary
        /// to do so before calling this function.</para>
        /// </summary>
        /// <param name="corners">The rectangle bounds corners, in render space.</param>
        /// <param name="collidingTiles">The list of tiles that potentially influence the specified rectangle.</param>
        public void GetCollidingTilesRectRS((IntPoint, IntPoint) corners, List<GridRenderTile> collidingTiles)
        {
            collidingTiles.Clear();
            var ((xRS1, yRS1), (xRS2, yRS2)) = corners;

            // convert to canonical form
            IntInterval xIntervalRS = xRS1 < xRS2 ? new(xRS1, xRS2) : new(xRS2, xRS1);
            // The corners may come in any order, so the intervals are put into low-to-high form
            // first.
            IntInterval yIntervalRS = yRS1 < yRS2 ? new(yRS1, yRS2) : new(yRS2, yRS1);

            foreach (var row in TileRows)
            {
                if (row.IntervalYRS.IntersectsWith(yIntervalRS))
                {
                    foreach (var tile in row.Tiles)
                        if (tile.Tile.ExtentRS.IntervalX.IntersectsWith(xIntervalRS))
                            collidingTiles.Add(tile);
                }
            }
        }

        /// <summary>
        /// <para>Calculates the list of prospectively colliding tiles with the specified RS rectangle using the internal
        /// row grid for fast access. The <paramref name="collidingTiles"/> argument is cleared first, so it is not necessary
        /// to do so before calling this function.</para>
        /// </summary>
        /// <param name="rectRS">The rectangle being tested for collision.</param>
        /// <param name="collidingTiles">The list of tiles that potentially influence the specified rectangle.</param>
        public void GetCollidingTilesRectRS(IntRect rectRS, List<GridRenderTile> collidingTiles)
        {
            // This overload tests every tile of every row, without filtering by row interval.
            collidingTiles.Clear();

            foreach (var row in TileRows)
            {
                foreach (var tile in row.Tiles)
                    if (tile.Tile.ExtentRS.IntersectsWith(rectRS))
                        collidingTiles.Add(tile);
            }
        }

        /// <summary>
        /// <para>Calculates the list of prospectively colliding tiles with the specified RS horizontal line segment using
        /// the internal row grid for fast access. The <paramref name="collidingTiles"/> argument is cleared first, so it is not necessary
        /// to do so before calling this function.</para>
        /// </summary>
        /// <param name="endpointsRS">The endpoints of the RS horizontal line segment.</param>
        /// <param name="thickness">The visible line thickness (must be odd number).</param>
        /// <param name="collidingTiles">The list of tiles that potentially influence the specified line.</param>
        public void GetCollidingTilesHorizontalLineRS((IntPoint, IntPoint) endpointsRS, int thickness, List<GridRenderTile> collidingTiles)
        {
            collidingTiles.Clear();

            var (p1, p2) = endpointsRS;
            // Only p1.Y sets the band. It starts at p1.Y and extends thickness - 1 pixels down, so
            // thickness 3 at y 10 covers 10..12. p2.Y is not used.
            IntInterval yIntervalRS = new(p1.Y, p1.Y + thickness - 1);

            foreach (var row in TileRows)
            {
                if (row.IntervalYRS.IntersectsWith(yIntervalRS))
                {
                    IntInterval xIntervalRS = new(Math.Min(p1.X, p2.X), Math.Max(p1.X, p2.X));
                    foreach (var tile in row.Tiles)
                        if (tile.Tile.ExtentRS.IntervalX.IntersectsWith(xIntervalRS))
                            collidingTiles.Add(tile);
                }
            }
        }

        /// <summary>
        /// <para>Calculates the list of prospectively colliding tiles with the specified RS horizontal region using
        /// the internal row grid for fast access. This is useful when you don't want the collidingTiles list to be expanded using
        /// a collision polygon, because you want to select all tiles in the underlying balanced grid. The <paramref name="collidingTiles"/>
        /// argument is cleared first, so it is not necessary to do so before calling this function.</para>
        /// </summary>
        /// <param name="yRange">The vertical range to test against the rows' elevations.</param>
        /// <param name="collidingTiles">The list of tiles that potentially influence the specified line.</param>
        public void GetCollidingTilesHorizontalRegionRS(IntInterval yRange, List<GridRenderTile> collidingTiles)
        {
            collidingTiles.Clear();

            foreach (var row in TileRows)
            {
                // Every tile in a matching row is returned, whatever its X extent.
                if (row.IntervalYRS.IntersectsWith(yRange))
                {
                    foreach (var tile in row.Tiles)
                        collidingTiles.Add(tile);
                }
            }
        }

        /// <summary>
        /// <para>Calculates the list of prospectively colliding tiles with the specified RS vertical region using
        /// the internal column grid for fast access. This is useful when you don't want the collidingTiles list to be expanded using
        /// a collision polygon, because you want to select all tiles in the underlying balanced grid. The <paramref name="collidingTiles"/>
        /// argument is cleared first, so it is not necessary to do so before calling this function.</para>
        /// </summary>
        /// <param name="xRange">The horizontal range to test against the columns' elevations.</param>
        /// <param name="collidingTiles">The list of tiles that potentially influence the specified line.</param>
        public void GetCollidingTilesVerticalRegionRS(IntInterval xRange, List<GridRenderTile> collidingTiles)
        {
            collidingTiles.Clear();

            foreach (var column in TileColumns)
            {
                // Every tile in a matching column is returned, whatever its Y extent.
                if (column.IntervalXRS.IntersectsWith(xRange))
                {
                    foreach (var tile in column.Tiles)
                        collidingTiles.Add(tile);
                }
            }
        }

        /// <summary>
        /// <para>Calculates the list of prospectively colliding tiles with the specified RS vertical line segment using
        /// the internal column grid for fast access. The <paramref name="collidingTiles"/> argument is cleared first, so it is not necessary
        /// to do so before calling this function.</para>
        /// </summary>
        /// <param name="endpointsRS">The endpoints of the RS vertical line segment.</param>
        /// <param name="thickness">The visible line thickness (must be odd number).</param>
        /// <param name="collidingTiles">The list of tiles that potentially influence the specified line.</param>
        public void GetCollidingTilesVerticalLineRS((IntPoint, IntPoint) endpointsRS, int thickness, List<GridRenderTile> collidingTiles)
        {
            collidingTiles.Clear();

            var (p1, p2) = endpointsRS;
            // Only p1.X sets the band. It starts at p1.X and extends thickness - 1 pixels right,
            // so thickness 3 at x 10 covers 10..12. p2.X is not used.
            IntInterval xIntervalRS = new(p1.X, p1.X + thickness - 1);

            foreach (var column in TileColumns)
            {
                if (column.IntervalXRS.IntersectsWith(xIntervalRS))
                {
                    IntInterval yIntervalRS = new(Math.Min(p1.Y, p2.Y), Math.Max(p1.Y, p2.Y));
                    foreach (var tile in column.Tiles)
                        if (tile.Tile.ExtentRS.IntervalY.IntersectsWith(yIntervalRS))
                            collidingTiles.Add(tile);
                }
            }
        }
        
        public RenderRequest(int? requestId, bool showDebug, List<Row> tileRows, List<Column> tileColumns,
            Rect viewportIS, Matrix ISToRS, Matrix RSToIS)
        {
            RequestId = requestId;
            ShowDebug = showDebug;
            TileRows = tileRows;
            TileColumns = tileColumns;
            ViewportIS = viewportIS;
            this.ISToRS = ISToRS;
            this.RSToIS = RSToIS;
        }
    }

    /// <summary>
    /// <para>Encodes rendering resources for a single tile.</para>
    /// </summary>
    /// <remarks>
    /// Constructor
    /// Create a tile resources instance.
    /// </remarks>
    public class TileResources : IDisposable
    {
        /// <summary>
        /// <para>The resource id.</para>
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// <para>The image.</para>
        /// </summary>
        public Image Image { get; }

        /// <summary>
        /// <para>The writeable bitmap.</para>
        /// </summary>
        public WriteableBitmap WriteableBitmap { get; }

        /// <summary>
        /// <para>The <see cref="WriteableBitmapRef"/> is for direct pixel access.</para>
        /// </summary>
        public WriteableBitmapRef WriteableBitmapRef { get; }

        /// <summary>
        /// <para>The bitmap (derived from <see cref="WriteableBitmap"/>) for 2D drawing.</para>
        /// </summary>
        public Drawing.Bitmap Bitmap { get; }

        /// <summary>
        /// <para>The graphics (derived from <see cref="Bitmap"/>) for 2D drawing.</para>
        /// </summary>
        public Drawing.Graphics Graphics { get; }
        public TileResources(int id, int width, int height, bool createImage = true)
        {
            // Pbgra32 at 96 DPI makes one bitmap pixel equal one device-independent unit.
            WriteableBitmap writeableBitmap = new WriteableBitmap(width, height, 96.0, 96.0,
                PixelFormats.Pbgra32, null);

            // allocate direct memory view that uses multiply-add/subtract arithmetic
            // to speed up color bitmapping
            WriteableBitmapRef fbRef = new WriteableBitmapRef(writeableBitmap.PixelWidth, writeableBitmap.PixelHeight,
                writeableBitmap.BackBufferStride, writeableBitmap.BackBuffer);

            // allocate bitmap view for rapid, independent WPF rendering
            global::System.Drawing.Bitmap bitmap = new global::System.Drawing.Bitmap(writeableBitmap.PixelWidth,
                        writeableBitmap.PixelHeight, writeableBitmap.BackBufferStride,
                        global::System.Drawing.Imaging.PixelFormat.Format32bppPArgb, writeableBitmap.BackBuffer);

            // allocate graphics abstraction for GDI+.NET rendering
            global::System.Drawing.Graphics graphics = global::System.Drawing.Graphics.FromImage(bitmap);

            // WriteableBitmapRef, Bitmap and Graphics all wrap the same BackBuffer pointer and
            // stride. Drawing through any of them writes straight into the WPF bitmap, and
            // performRendering keeps it locked for that.
            Id = id;
            WriteableBitmap = writeableBitmap;
            WriteableBitmapRef = fbRef;
            Bitmap = bitmap;
            Graphics = graphics;
            
            // With createImage false, Image is null. The control always creates one. The Image
            // starts collapsed until acquireTileResources shows it.
            Image = createImage ? new()
            {
                Source = writeableBitmap,
                Visibility = Visibility.Collapsed
            } : null!;
        }

        /// <summary>
        /// <para>Releases internal resources.</para>
        /// </summary>
        public void Dispose()
        {
            // Graphics was created from Bitmap, so it is disposed first.
            Graphics.Dispose();
            Bitmap.Dispose();
        }
    }

    /// <summary>
    /// <para>Row aggregation comparider.</para>
    /// </summary>
    private readonly struct RowTileComparer : IComparer<GridRenderTile>
    {
        public int Compare([AllowNull] GridRenderTile x, [AllowNull] GridRenderTile y)
        {
            // All tiles in one row share a Y coordinate, so ordering by X puts them left to right.
            return x.Tile.Coordinates.Item1.CompareTo(y.Tile.Coordinates.Item1);
        }
    }

    /// <summary>
    /// <para>Column aggregation comparider.</para>
    /// </summary>
    private readonly struct ColumnTileComparer : IComparer<GridRenderTile>
    {
        public int Compare([AllowNull] GridRenderTile x, [AllowNull] GridRenderTile y)
        {
            // All tiles in one column share an X coordinate, so ordering by Y puts them top to
            // bottom.
            return x.Tile.Coordinates.Item2.CompareTo(y.Tile.Coordinates.Item2);
        }
    }

    /// <summary>
    /// <para>Row comparer.</para>
    /// </summary>
    private readonly struct RowComparer : IComparer<Row>
    {
        public int Compare([AllowNull] Row x, [AllowNull] Row y)
        {
            int startYRSMin = x.IntervalYRS.Start;
            return startYRSMin.CompareTo(y.IntervalYRS.Start);
        }
    }

    /// <summary>
    /// <para>Column comparer.</para>
    /// </summary>
    private readonly struct ColumnComparer : IComparer<Column>
    {
        public int Compare([AllowNull] Column x, [AllowNull] Column y)
        {
            int startXRSMin = x.IntervalXRS.Start;
            return startXRSMin.CompareTo(y.IntervalXRS.Start);
        }
    }

    /// <summary>
    /// <para>This provides abstract access to structures to stimulate rendering into a tile space. An underlying pool
    /// of resources can be used to minimize memory utilization and improved runtime efficiency of creating and
    /// destroying tile rendering resources.</para>
    /// </summary>
    public class RenderTile : IDisposable
    {
        /// <summary>
        /// <para>The <see cref="TiledRenderControl"/> that produced this tile.</para>
        /// </summary>
        private readonly TiledRenderControl control;

        /// <summary>
        /// <para>Protects non-thread-safe access to this tile's properties.</para>
        /// </summary>
        private readonly object sync = new();

        /// <summary>
        /// <para>Time that the last render cycle for this tile took (i.e. sending the pixel resources to the renderer
        /// and then cleared and refreshed).</para>
        /// </summary>
        private double lastRenderDurationMs;

        /// <summary>
        /// <para>The width of the tile in pixels.</para>
        /// </summary>
        public int TileWidth { get; }

        /// <summary>
        /// <para>The height of the tile in pixels.</para>
        /// </summary>
        public int TileHeight { get; }

        /// <summary>
        /// <para>The coordinates of this tile, in tiles, not pixels.</para>
        /// </summary>
        public (int X, int Y) Coordinates { get; }

        /// <summary>
        /// <para>This tile's position in the visible rendering canvas, specified in image space (IS).</para>
        /// </summary>
        public Rect ExtentIS { get; }

        /// <summary>
        /// <para>This tile's position in the visible rendering canvas, specified in render space (RS),
        /// or PIs (pixel indices).</para>
        /// </summary>
        public IntRect ExtentRS { get; }

        /// <summary>
        /// <para>This tile's position in the unbounded tile canvas, or the full sized canvas that all tiles are
        /// rendered in before being cropped and combined into the TiledRenderControl's externally visible canvas.</para>
        /// </summary>
        public IntRect ExtentCS => new(Coordinates.X * TileWidth, Coordinates.Y * TileHeight, TileWidth, TileHeight);

        /// <summary>
        /// <para>The affine transform to convert from image space to this tile's renderspace (TS), or pixel indices.</para>
        /// </summary>
        public Matrix ISToTS { get; }

        /// <summary>
        /// <para>The affine transform to convert from render space to this tile's local render space (TS), or pixel indices.</para>
        /// </summary>
        public Matrix RSToTS { get; }

        /// <summary>
        /// <para>The integer offset to convert from render space to this tile's local render space (TS).</para>
        /// </summary>
        public IntVector RSToTSOffset { get; }

        /// <summary>
        /// <para>The tile resources used for rendering.</para>
        /// </summary>
        public TileResources Resources { get; }
        public RenderTile(TiledRenderControl control, int tileWidth, int tileHeight, (int X, int Y) coordinates,
            Rect extentIS, IntRect extentRS, Matrix ISToTS, Matrix RSToTS, IntVector RSToTSOffset, TileResources resources)
        {
            this.control = control;
            TileWidth = tileWidth;
            TileHeight = tileHeight;
            Coordinates = coordinates;
            ExtentIS = extentIS;
            ExtentRS = extentRS;
            this.ISToTS = ISToTS;
            this.RSToTS = RSToTS;
            this.RSToTSOffset = RSToTSOffset;
            Resources = resources;
        }

        /// <summary>
        /// <para>Get the time that the last render cycle for this tile took (i.e. sending the pixel resources to the renderer
        /// and then cleared and refreshed).</para>
        /// </summary>
        public double GetLastRenderDuration()
        {
            // lastRenderDurationMs is guarded by sync, so it can be set and read from threads
            // other than the UI thread.
            lock (sync)
            {
                return lastRenderDurationMs;
            }
        }

        /// <summary>
        /// <para>Set the time that the last render cycle for this tile took (i.e. sending the pixel resources to the renderer
        /// and then cleared and refreshed).</para>
        /// </summary>
        public void SetLastRenderDuration(double durationMs)
        {
            lock (sync)
            {
                lastRenderDurationMs = durationMs;
            }
        }

        /// <summary>
        /// <para>This tile can be disposed by returning it to the parent <see cref="TiledRenderControl"/>.</para>
        /// </summary>
        public void Dispose()
        {
            control?.releaseTileResources(Resources);
        }
    }
}
