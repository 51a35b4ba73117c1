/*
 * Shows a Gantt chart: a row table (Table) on the left, and on the right a timescale above a tiled
 * bitmap chart that share the table's vertical position. StartNewSession binds a session
 * repository and resets the table and scene. AddRows and Refresh then read the X bounds, viewport
 * and row order into the tile control, timescale and horizontal scroll bar. The tile control calls
 * render for each batch of tiles; render rebuilds per-tile geometry from the repository's row
 * geometry, and drawTile paints it. Mouse handlers drag-pan, Ctrl+wheel zoom and hit-test arrows
 * against the geometry kept from the last render, and report viewport changes and arrow clicks
 * through the bound commands and HoverArrowId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Controls;
using Zenbera.Shared;
using Brush = System.Drawing.Brush;
using Color = System.Drawing.Color;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using DpiScale = System.Windows.DpiScale;
using FontFamily = System.Drawing.FontFamily;
using Matrix = System.Windows.Media.Matrix;
using Pen = System.Drawing.Pen;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;

namespace Zenbera.Views {
	public partial class GanttControl2 : UserControl {
		/// <summary>
		/// Registers Controller; a change goes through onControllerChanged, which rejects a null
		/// value and then tells the new controller which control it drives.
		/// </summary>
		public static readonly DependencyProperty controllerProperty = DependencyProperty.Register(
			"Controller", typeof(GanttController2), typeof(GanttControl2),
			new FrameworkPropertyMetadata(null, onControllerChanged)
		);
		/// <summary>
		/// The wheel, zoom and mouse-move handlers all return at once while this is null, so the
		/// chart only reacts to input once a controller is bound.
		/// </summary>
		public GanttController2? Controller {
			get => (GanttController2?)this.GetValue(GanttControl2.controllerProperty);
			set => this.SetValue(GanttControl2.controllerProperty, value);
		}
		/// <summary>
		/// Throws InvalidOperationException when the new value is null, so the binding can't be
		/// cleared. Otherwise it hands off to the instance handler, which only sets the new
		/// controller's Control to this control.
		/// </summary>
		private static void onControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			if (args.NewValue == null) {
				throw new InvalidOperationException("can't bind a null Controller");
			}
			((GanttControl2)sender).onControllerChanged((args.OldValue as GanttController2)!);
		}

		/// <summary>
		/// Executed with an ArrowClickedArgs when a right or middle button is pressed and then
		/// released over the same arrow; a left click on an arrow selects the row under the pointer
		/// instead.
		/// </summary>
		public static readonly DependencyProperty arrowClickedCommandProperty = DependencyProperty.Register(
			"ArrowClickedCommand", typeof(ICommand), typeof(GanttControl2),
			new FrameworkPropertyMetadata(
				(PropertyChangedCallback?)null
			)
		);
		public ICommand? ArrowClickedCommand {
			get => (ICommand?)this.GetValue(GanttControl2.arrowClickedCommandProperty);
			set => this.SetValue(GanttControl2.arrowClickedCommandProperty, value);
		}

		/// <summary>
		/// Defaults to false. While false, OnMouseMove only serves drags (no hover hit-testing),
		/// and a press on an arrow already marked as hovered returns without starting a click or a
		/// drag.
		/// </summary>
		public static readonly DependencyProperty allowArrowInteractionProperty = DependencyProperty.Register(
			"AllowArrowInteraction", typeof(bool), typeof(GanttControl2),
			new FrameworkPropertyMetadata(
				false
			)
		);
		public bool AllowArrowInteraction {
			get => (bool)this.GetValue(GanttControl2.allowArrowInteractionProperty);
			set => this.SetValue(GanttControl2.allowArrowInteractionProperty, value);
		}

		/// <summary>
		/// Two-way hover state. An outside change re-renders every tile through
		/// onHoverArrowIdChanged; OnMouseMove writes it with handleHoverArrowChange cleared, so its
		/// own change doesn't trigger that full render on top of its partial one.
		/// </summary>
		public static readonly DependencyProperty hoverArrowIdProperty = DependencyProperty.Register(
			"HoverArrowId", typeof(int?), typeof(GanttControl2), new FrameworkPropertyMetadata(
					null, onHoverArrowIdChanged
			)
		);
		public int? HoverArrowId {
			get => (int?)this.GetValue(GanttControl2.hoverArrowIdProperty);
			set => this.SetValue(GanttControl2.hoverArrowIdProperty, value);
		}
		private static void onHoverArrowIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			((GanttControl2)sender).onHoverArrowIdChanged();
		}

		/// <summary>
		/// Shows the reset button when true and collapses it when false.
		/// </summary>
		public static readonly DependencyProperty isViewportResetEnabledProperty = DependencyProperty.Register(
			"IsViewportResetEnabled", typeof(bool), typeof(GanttControl2),
			new FrameworkPropertyMetadata(
				false, isViewportResetEnabledChanged
			)
		);
		public bool IsViewportResetEnabled {
			get => (bool)this.GetValue(GanttControl2.isViewportResetEnabledProperty);
			set => this.SetValue(GanttControl2.isViewportResetEnabledProperty, value);
		}
		private static void isViewportResetEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			((GanttControl2)sender).ViewportResetButton.Visibility = (bool)args.NewValue ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Executed with the IS X interval of the viewport after a zoom, at the end of a drag and
		/// when the left button is released on the horizontal scroll bar.
		/// </summary>
		public static readonly DependencyProperty viewportXAdjustedCommandProperty = DependencyProperty.Register(
			"ViewportXAdjustedCommand", typeof(ICommand), typeof(GanttControl2),
			new FrameworkPropertyMetadata(
				(PropertyChangedCallback?)null
			)
		);
		public ICommand? ViewportXAdjustedCommand {
			get => (ICommand?)this.GetValue(GanttControl2.viewportXAdjustedCommandProperty);
			set => this.SetValue(GanttControl2.viewportXAdjustedCommandProperty, value);
		}

		/// <summary>
		/// Executed with the viewport's IS top after the table scrolls vertically (outside a drag)
		/// and at the end of a drag.
		/// </summary>
		public static readonly DependencyProperty viewportTopYAdjustedCommandProperty = DependencyProperty.Register(
			"ViewportTopYAdjustedCommand", typeof(ICommand), typeof(GanttControl2),
			new FrameworkPropertyMetadata(
				(PropertyChangedCallback?)null
			)
		);
		public ICommand? ViewportTopYAdjustedCommand {
			get => (ICommand?)this.GetValue(GanttControl2.viewportTopYAdjustedCommandProperty);
			set => this.SetValue(GanttControl2.viewportTopYAdjustedCommandProperty, value);
		}

		/// <summary>
		/// Executed with null by the reset button, which then calls Refresh to read the new
		/// viewport back from the repository. It is invoked without a null check, so it must be
		/// bound whenever the reset button can be clicked.
		/// </summary>
		public static readonly DependencyProperty viewportResetCommandProperty = DependencyProperty.Register(
			"ViewportResetCommand", typeof(ICommand), typeof(GanttControl2),
			new FrameworkPropertyMetadata(
				(PropertyChangedCallback?)null
			)
		);
		public ICommand? ViewportResetCommand {
			get => (ICommand?)this.GetValue(GanttControl2.viewportResetCommandProperty);
			set => this.SetValue(GanttControl2.viewportResetCommandProperty, value);
		}

		/// <summary>
		/// Null until StartNewSession runs. AddRows throws while it is null, and Refresh, the size,
		/// scroll, zoom, mouse-move and render handlers return early.
		/// </summary>
		public GanttControl2SessionParams? SessionParams { get; private set; }

		/// <summary>
		/// Pixel size of each tile the tile control renders; the tile control also gets TileWidth /
		/// 8 (50 pixels) as its horizontal tile activation region.
		/// </summary>
		public const int TileWidth = 400;
		public const int TileHeight = 400;
		/// <summary>
		/// Pixel height of one row. It is the tile control's top margin, leaving room for the
		/// timescale above the chart, the Y scale passed to InitializeScene, and the distance one
		/// mouse-wheel notch scrolls.
		/// </summary>
		public const double ScaleY = 40;
		private readonly DpiScale dpiScale;
		private readonly TiledRenderControl tileControl;
		private readonly TimescaleControl timescaleControl;
		/// <summary>
		/// Ids of the rows added as Path rows. render puts their arrow backgrounds into
		/// ArrowBackgroundRects, which drawTile paints early. The list is emptied by
		/// StartNewSession and ClearRows.
		/// </summary>
		private readonly List<int> pathInfoRowIdsBuffer = new();
		private StreamGeometry tileControlClipRect;
		private StreamGeometry timescaleTileControlClipRect;
		/// <summary>
		/// Cleared only while OnMouseMove writes HoverArrowId, so onHoverArrowIdChanged ignores the
		/// control's own change.
		/// </summary>
		private bool handleHoverArrowChange = true;
		/// <summary>
		/// Tile ids to repaint on a partial render; its Contains is passed to the tile control as
		/// the filter, and it is emptied after each use.
		/// </summary>
		private HashSet<int> tilesToRedraw = new();
		/// <summary>
		/// Ids of the visible rows that render reads from the repository, in visible order.
		/// </summary>
		private readonly List<int> regionRowIdsBuffer = new();
		/// <summary>
		/// Per row id, the RS rectangle covering all of that row's bars and marks in the current
		/// render; links use it to place the arrowhead tip at the target's bars.
		/// </summary>
		private readonly Dictionary<int, IntRect> regionBarExtentsRS = new();

		/// <summary>
		/// Shared result list of the three collision helpers. It is overwritten on each call, so a
		/// caller must finish iterating before calling another helper.
		/// </summary>
		private readonly List<TileGeometry> collidedGeoms = new();
		/// <summary>
		/// Scratch list the render request fills with colliding tiles; each helper empties it again
		/// before returning.
		/// </summary>
		private readonly List<TiledRenderControl.GridRenderTile> collidedTiles = new();
		/// <summary>
		/// Geometry of every tile rendered so far, keyed by tile id. Entries outlive a render, so
		/// hover and click hit tests search the last drawn arrows.
		/// </summary>
		private readonly Dictionary<int, TileGeometry> tileGeometryByTileId = new();
		/// <summary>
		/// render takes a TileGeometry from here when it is not empty, otherwise it makes a new
		/// one.
		/// </summary>
		private readonly Stack<TileGeometry> tileGeometryPool = new();
		private readonly List<int> idBuf = new();
		private readonly HashSet<int> idSet = new();

		/// <summary>
		/// Shading geometries from earlier renders, reused by getLaneShadingGeometry.
		/// </summary>
		private readonly Stack<GanttControlGeometry.LaneShadingGeometry> laneShadingGeometryPool = new();
		/// <summary>
		/// Shading geometry per lane shading profile for the current render; at the start of each
		/// render its values go back to the pool and it is emptied.
		/// </summary>
		private readonly Dictionary<int, GanttControlGeometry.LaneShadingGeometry> laneShadingGeometryByProfileId = new();

		/// <summary>
		/// Rows built by AddRows before one AddRange call, emptied afterwards for reuse.
		/// </summary>
		private readonly List<SuperListBoxItem> itemsBuffer = new();
		/// <summary>
		/// Four table columns with ids 0 to 3, in the same order as columnKinds.
		/// </summary>
		private readonly SuperGridBoxColumn[] columnsBuffer;
		/// <summary>
		/// Column kinds in column order, passed to the data source with columnIds.
		/// </summary>
		private readonly GanttColumnKind[] columnKinds;
		/// <summary>
		/// Maps each column kind to its index in columnKinds, which is also its column id in
		/// columnsBuffer; Start, for example, maps to 2.
		/// </summary>
		private readonly Dictionary<GanttColumnKind, int> columnIds = new();
		/// <summary>
		/// Scratch list handed to getLaneShadingGeometry on each call.
		/// </summary>
		private readonly List<CoordinateInterval> culledDemarcatedIntervalsIS = new();

		/// <summary>
		/// Cleared while a drag sets the table's top Y, so Table_ViewportTopYChanged neither pans
		/// the tile control a second time nor executes ViewportTopYAdjustedCommand mid-drag.
		/// </summary>
		private bool processVerticalScrollBarValueChanged;
		/// <summary>
		/// Cleared while updateHorizontalScrollBar writes the scroll bar, so those writes don't
		/// come back through HorizontalScrollBar_ValueChanged as a viewport change.
		/// </summary>
		private bool processHorizontalScrollBarValueChanged;
		private const double MarginPercent = 1.1;
		/// <summary>
		/// Pointer position in SS where the current drag is anchored; null when no drag is running.
		/// </summary>
		private IntPoint? dragAnchorSS;
		/// <summary>
		/// Viewport top-left in RS at the anchor. It is set together with dragAnchorSS when a left
		/// press captures the mouse, and both are cleared by OnLostMouseCapture.
		/// </summary>
		private IntPoint? dragInitialViewportTopLeftRS;
		/// <summary>
		/// The control's own record of the hovered arrow, read by drawTile for highlights and by
		/// the button handlers.
		/// </summary>
		private int? hoveredArrowId;
		/// <summary>
		/// Arrow under the pointer when a button went down on it; it stays set until a button-up
		/// resolves it, and while it is set further presses are ignored.
		/// </summary>
		private int? mouseDownArrowId;
		/// <summary>
		/// Button that set mouseDownArrowId; only the release of the same button can complete that
		/// click.
		/// </summary>
		private MouseButton downMouseButton;

		/// <summary>
		/// Shifts drawing 2 pixels right and down; drawTile applies it to an arrow that is both
		/// pressed and hovered, then restores identityTransform.
		/// </summary>
		private readonly System.Drawing.Drawing2D.Matrix arrowClickTranslation;
		private readonly System.Drawing.Drawing2D.Matrix identityTransform;

		/// <summary>
		/// Opacity step of an arrow; render picks Medium for dimmed arrows and Full for the rest,
		/// and drawTile maps each step to a brush and pen.
		/// </summary>
		public enum ArrowOpactity {
			Full = 0,
			Medium = 1,
			Low = 2
		}

		/// <summary>
		/// Line list a link goes into: DarkSolid links map to SolidPrimary, Solid links to
		/// SolidSecondary, and all other link styles to Broken.
		/// </summary>
		public enum LineStyle {
			SolidPrimary = 0,
			SolidSecondary = 1,
			Broken = 2
		}

		/// <summary>
		/// One horizontal arrow in RS, with its shaft from x1 to x2 at height y and its head at x2.
		/// It is also the hit-test shape for hover and clicks.
		/// </summary>
		private readonly struct ArrowGeometry {
			public ArrowGeometry(
					int arrowId, int x1, int x2, int y, IntInterval styleInterval, Zenbera.Shared.ArrowStyle style,
					bool pointsRight, ArrowOpactity opacity
			) {
				this.arrowId = arrowId;
				this.x1 = x1;
				this.x2 = x2;
				this.y = y;
				this.styleInterval = styleInterval;
				this.style = style;
				this.pointsRight = pointsRight;
				this.opacity = opacity;
			}
			private readonly int arrowId;
			private readonly int x1;
			private readonly int x2;
			private readonly int y;
			private readonly IntInterval styleInterval;
			private readonly Zenbera.Shared.ArrowStyle style;
			private readonly bool pointsRight;
			private readonly ArrowOpactity opacity;
			public int ArrowId => this.arrowId;
			/// <summary>
			/// The 12 by 13 head box spans y-7 to y+6 and ends at x2 when pointing right, or starts
			/// there when pointing left. For x2 = 100, y = 50 pointing right it is (88, 43, 12,
			/// 13).
			/// </summary>
			public IntRect ArrowHeadRS
				=> this.pointsRight
						? new IntRect(this.x2 - 12, this.y - 7, 12, 13)
						: new IntRect(this.x2, this.y - 7, 12, 13);
			public IntPoint LineStartRS => new IntPoint(this.x1, this.y);
			public IntPoint LineFinishRS => new IntPoint(this.x2, this.y);
			public Zenbera.Shared.ArrowStyle Style => this.style;
			public IntInterval StyleIntervalRS => this.styleInterval;
			public bool PointsRight => this.pointsRight;
			public ArrowOpactity Opacity => this.opacity;
			/// <summary>
			/// A 2-pixel strip from y-1 over the shaft, grown to take in the head box; render adds
			/// the arrow to every tile this box touches. For x1 = 20, x2 = 100, y = 50 the strip is
			/// (20, 49, 80, 2), and the head widens it to rows 43 to 56.
			/// </summary>
			public IntRect BoundingBoxRS
				=> this.pointsRight
						? new IntRect(this.x1, this.y - 1, this.x2 - this.x1, height: 2).ExpandToCover(this.ArrowHeadRS)
						: new IntRect(this.x2, this.y - 1, this.x1 - this.x2, height: 2).ExpandToCover(this.ArrowHeadRS);

			/// <summary>
			/// Returns how far pRS is from the arrow, taken as the smaller of its distance to the
			/// head box and to the shaft, so a point near either one counts.
			/// </summary>
			public int DistanceTo(IntPoint pRS) {
				int distanceToArrowhead = this.ArrowHeadRS.MaxSingleCoordDistanceTo(pRS);
				// For the shaft, the X part is how far pRS lies outside the span between x1 and x2
				// (negative inside), and the Y part is how far it lies beyond 5 pixels from y. For
				// x1 = 20, x2 = 100, y = 50, the point (60, 53) gives 0 and (60, 58) gives 3.
				int distanceToBody = this.pointsRight
						? Math.Max(Math.Max(this.x1 - pRS.X, pRS.X - this.x2), Math.Max(0, Math.Abs(pRS.Y - this.y) - 5))
						: Math.Max(Math.Max(this.x2 - pRS.X, pRS.X - this.x1), Math.Max(0, Math.Abs(pRS.Y - this.y) - 5));
				return Math.Min(distanceToArrowhead, distanceToBody);
			}
		}

		/// <summary>
		/// Everything one tile draws, in RS except Lanes, which are in tile space. render clears
		/// and refills it for each tile of a request, and it stays in tileGeometryByTileId for hit
		/// tests until that tile is rendered again.
		/// </summary>
		private class TileGeometry {
			public IntRect? ExtentRS;
			public int? PreviousInstant;
			public int? CurrentInstant;

			/// <summary>
			/// Returns the list for the given style; any value outside the three named styles
			/// throws InvalidEnumArgumentException.
			/// </summary>
			public List<(IntPoint, IntPoint)> HorizontalLines(LineStyle style) => style switch {
					LineStyle.SolidPrimary   => this.PrimaryHorizontalLines,
					LineStyle.SolidSecondary => this.SecondaryHorizontalLines,
					LineStyle.Broken         => this.BrokenHorizontalLines,
					_ => throw new InvalidEnumArgumentException(),
			};

			public List<(IntPoint, IntPoint)> VerticalLines(LineStyle style) => style switch {
					LineStyle.SolidPrimary   => this.PrimaryVerticalLines,
					LineStyle.SolidSecondary => this.SecondaryVerticalLines,
					LineStyle.Broken         => this.BrokenVerticalLines,
					_ => throw new InvalidEnumArgumentException(),
			};

			/// <summary>
			/// Empties every list and nulls the extent and instants, so a pooled or reused object
			/// carries nothing from an earlier render.
			/// </summary>
			public void Clear() {
				this.ExtentRS = null;
				this.PreviousInstant = null;
				this.CurrentInstant = null;
				this.Lanes.Clear();
				this.DebugTexts.Clear();
				this.Labels.Clear();
				this.Rects.Clear();
				this.ArrowBackgroundRects.Clear();
				this.ArrowDottedBackgroundRects.Clear();
				this.ActualDiamonds.Clear();
				this.ActualAnchors.Clear();
				this.ForecastDiamonds.Clear();
				this.ForecastAnchors.Clear();
				this.Arrows.Clear();
				this.PrimaryHorizontalLines.Clear();
				this.PrimaryVerticalLines.Clear();
				this.SecondaryHorizontalLines.Clear();
				this.SecondaryVerticalLines.Clear();
				this.BrokenHorizontalLines.Clear();
				this.BrokenVerticalLines.Clear();
				this.HorizontalEllipses.Clear();
				this.VerticalEllipses.Clear();
				this.DownRightArrowHeads.Clear();
				this.DownLeftArrowHeads.Clear();
				this.UpRightArrowHeads.Clear();
				this.UpLeftArrowHeads.Clear();
			}

			/// <summary>
			/// Lane bands in tile space, sorted by StartYTS with gaps filled, ready for
			/// fillTileWithStripedLanes.
			/// </summary>
			public List<GanttControlGeometry.LaneGeometry> Lanes = new();
			public readonly List<(IntPoint posRS, string text)> DebugTexts = new();
			public readonly List<(IntPoint posRS, string text)> Labels = new();
			public List<(IntRect rect, int color)> Rects = new();
			/// <summary>
			/// Arrow backgrounds of path rows; drawTile paints them right after the lane stripes,
			/// under labels and links.
			/// </summary>
			public List<(IntRect rect, int color)> ArrowBackgroundRects = new();
			/// <summary>
			/// Dotted outlines of blue and purple arrow backgrounds; drawTile draws their top,
			/// right and bottom edges.
			/// </summary>
			public List<(IntRect rect, int color)> ArrowDottedBackgroundRects = new();
			/// <summary>
			/// Left diamonds of actual parts with their fill colour; forecast diamonds and both
			/// anchor lists draw with fixed brushes.
			/// </summary>
			public List<(Point posRS, int color)> ActualDiamonds = new();
			public List<Point> ActualAnchors = new();
			public List<Point> ForecastDiamonds = new();
			public List<Point> ForecastAnchors = new();
			public List<ArrowGeometry> Arrows = new();
			public List<(IntPoint, IntPoint)> PrimaryHorizontalLines = new();
			public List<(IntPoint, IntPoint)> PrimaryVerticalLines = new();
			public List<(IntPoint, IntPoint)> SecondaryHorizontalLines = new();
			public List<(IntPoint, IntPoint)> SecondaryVerticalLines = new();
			public List<(IntPoint, IntPoint)> BrokenHorizontalLines = new();
			public List<(IntPoint, IntPoint)> BrokenVerticalLines = new();
			public List<IntPoint> HorizontalEllipses = new();
			public List<IntPoint> VerticalEllipses = new();
			/// <summary>
			/// Arrowhead tips of links. The flag is true for SolidPrimary links: drawTile paints
			/// unflagged heads in the secondary colour before the primary lines, and flagged heads
			/// in ArrowheadColor after them.
			/// </summary>
			public List<(IntPoint p, bool cut)> DownRightArrowHeads = new();
			public List<(IntPoint p, bool cut)> DownLeftArrowHeads = new();
			public List<(IntPoint p, bool cut)> UpRightArrowHeads = new();
			public List<(IntPoint p, bool cut)> UpLeftArrowHeads = new();
		}

		/// <summary>
		/// Arrowheads are drawn as text glyphs: 20-pixel glyphs for the head and 31-pixel ones for
		/// the hover highlight behind it.
		/// </summary>
		private readonly Font arrowheadFont = new(new FontFamily("Arial"), 20, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
		private readonly Font arrowheadHighlightFont = new(new FontFamily("Arial"), 31, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel);
		private readonly Font labelFont = new(new FontFamily("Arial"), 11);
		private readonly Font debugFont = new(System.Drawing.FontFamily.GenericSansSerif, 11, System.Drawing.FontStyle.Bold);
		private readonly Pen redDebugPen = new(System.Drawing.Color.Red);
		/// <summary>
		/// Diamond and anchor shapes built around the origin with size 23; drawTile moves the
		/// Graphics origin to each point before filling them.
		/// </summary>
		private readonly GraphicsPath diamondPath = SdHelpers.GetDiamond(new PointF(0, 0), 23);
		private readonly GraphicsPath anchorPath = SdHelpers.GetConstraintMarker(new PointF(0, 0), 23);

		/// <summary>
		/// The fixed forecast brush fills forecast diamonds; actual diamonds take their colour from
		/// render through getSolidBrush.
		/// </summary>
		private readonly Brush actualPartBackgroundBrush = new SolidBrush(Color.FromArgb(255, 202, 202, 202));
		private readonly Brush forecastPartBackgroundBrush = new SolidBrush(Color.FromArgb(255, 225, 225, 225));
		private readonly Brush forecastAnchorBrush = new SolidBrush(Color.FromArgb(255, 161, 225, 225));
		private readonly Brush actualAnchorBrush = new SolidBrush(Color.FromArgb(255, 161, 225, 225));
		/// <summary>
		/// Brushes and pens per arrow style at three steps: full, alpha 164, and alpha LowOpacity.
		/// drawTile's switch picks the pair for each arrow's style and opacity.
		/// </summary>
		private readonly Brush redArrowBrush = new SolidBrush(Color.FromArgb(255, 80, 80));
		private readonly Brush redArrowMediumDimBrush = new SolidBrush(Color.FromArgb(164, 255, 80, 80));
		private readonly Brush redArrowVeryDimBrush = new SolidBrush(Color.FromArgb(LowOpacity, 255, 80, 80));
		private readonly Brush blueArrowBrush = new SolidBrush(Color.FromArgb(81, 186, 237));
		private readonly Brush blueArrowMediumDimBrush = new SolidBrush(Color.FromArgb(164, 81, 186, 237));
		private readonly Brush blueArrowVeryDimBrush = new SolidBrush(Color.FromArgb(LowOpacity, 81, 186, 237));
		private readonly Brush grayArrowBrush = new SolidBrush(Color.FromArgb(176, 176, 176));
		private readonly Brush grayArrowMediumDimBrush = new SolidBrush(Color.FromArgb(164, 176, 176, 176));
		private readonly Brush grayArrowVeryDimBrush = new SolidBrush(Color.FromArgb(LowOpacity, 176, 176, 176));
		private readonly Brush goldArrowBrush = new SolidBrush(Color.FromArgb(218, 165, 32));
		private readonly Brush goldArrowMediumDimBrush = new SolidBrush(Color.FromArgb(164, 218, 165, 32));
		private readonly Brush goldArrowVeryDimBrush = new SolidBrush(Color.FromArgb(LowOpacity, 218, 165, 32));
		private readonly Brush purpleArrowBrush = new SolidBrush(Color.FromArgb(147, 112, 219));
		private readonly Brush purpleArrowMediumDimBrush = new SolidBrush(Color.FromArgb(164, 147, 112, 219));
		private readonly Brush purpleArrowVeryDimBrush = new SolidBrush(Color.FromArgb(LowOpacity, 147, 112, 219));
		/// <summary>
		/// Pale brush and 6-pixel pen drawn under the hovered arrow, its glyph and shaft.
		/// </summary>
		private readonly Brush highlightArrowBrush = new SolidBrush(Color.FromArgb(255, 248, 236, 190));
		private readonly Pen highlightArrowPen = new(Color.FromArgb(255, 248, 236, 190), 6);
		/// <summary>
		/// Inactive arrows use one brush and a dashed pen at every opacity.
		/// </summary>
		private readonly Brush inactiveArrowBrush = new SolidBrush(Color.FromArgb(102, 0, 0, 0));
		private readonly Pen redArrowPen = new(Color.FromArgb(255, 80, 80), 2);
		private readonly Pen redArrowMediumDimPen = new(Color.FromArgb(164, 255, 80, 80), 2);
		private readonly Pen redArrowVeryDimPen = new(Color.FromArgb(LowOpacity, 255, 80, 80), 2);
		private readonly Pen blueArrowPen = new(Color.FromArgb(81, 186, 237), 2);
		private readonly Pen blueArrowMediumDimPen = new(Color.FromArgb(164, 81, 186, 237), 2);
		private readonly Pen blueArrowVeryDimPen = new(Color.FromArgb(LowOpacity, 81, 186, 237), 2);
		private readonly Pen grayArrowPen = new(Color.FromArgb(176, 176, 176), 2);
		private readonly Pen grayArrowMediumDimPen = new(Color.FromArgb(164, 176, 176, 176), 2);
		private readonly Pen grayArrowVeryDimPen = new(Color.FromArgb(LowOpacity, 176, 176, 176), 2);
		private readonly Pen goldArrowPen = new(Color.FromArgb(218, 165, 32), 2);
		private readonly Pen goldArrowMediumDimPen = new(Color.FromArgb(164, 218, 165, 32), 2);
		private readonly Pen goldArrowVeryDimPen = new(Color.FromArgb(LowOpacity, 218, 165, 32), 2);
		private readonly Pen purpleArrowPen = new(Color.FromArgb(165, 138, 219), 2);
		private readonly Pen purpleArrowMediumDimPen = new(Color.FromArgb(175, 165, 138, 219), 2);
		private readonly Pen purpleArrowVeryDimPen = new(Color.FromArgb(LowOpacity, 165, 138, 219), 2);
		private readonly Pen inactiveArrowPen = new(Color.FromArgb(85, 0, 0, 0), 2) { DashStyle = DashStyle.Dash };
		/// <summary>
		/// Pens for the part of a styled arrow's shaft outside its style interval; the dim pen is
		/// used for arrows below Full opacity.
		/// </summary>
		private readonly Pen unstyledGrayPen = new(Color.FromArgb(0xDD, 0xDD, 0xDD), 2);
		private readonly Pen unstyledGrayDimPen = new(Color.FromArgb(164, 0xDD, 0xDD, 0xDD), 2);
		/// <summary>
		/// Dashed 1-on, 2-off pen for the previous-instant line.
		/// </summary>
		private readonly Pen prevInstantPen = new(Color.FromArgb(0xF8, 0xDD, 0x71), 2) { DashStyle = DashStyle.Custom, DashPattern = new[] { 1f, 2f } };
		/// <summary>
		/// Dotted pen for the ellipses drawn where a link's target row isn't shown.
		/// </summary>
		private readonly Pen ellipsisPen = new(Color.FromArgb(170, 170, 170), 2) { DashStyle = DashStyle.Dot };

		/// <summary>
		/// Alpha of the most transparent arrow brushes and pens.
		/// </summary>
		private const int LowOpacity = 0x60;

		/// <summary>
		/// Colours kept as packed ARGB ints, the form getSolidBrush turns into brushes and the
		/// bitmap line and arrowhead helpers take directly. The transparent actual-part colours
		/// have alpha 0x44.
		/// </summary>
		private const int CurrentInstantGold = -467599;
		private const int ActualPartTransparentBackground = unchecked((int)0x44CACACA);
		private const int ActualPartTransparentAlternateBackground = unchecked((int)0x44CAD9CA);
		private const int ActualPartBackground = unchecked((int)0xFFCACACA);
		private const int ActualPartAlternateBackground = unchecked((int)0xFFCAD9CA);
		private const int ForecastPartBackground = unchecked((int)0xFFE1E1E1);
		private const int ForecastPartAlternateBackground = unchecked((int)0xFFDFE9DF);
		private const int RedArrowBackground = -1712418;
		private const int GoldArrowBackground = -1711138;
		private const int GrayArrowBackground = -2039584;
		private const int ArrowPrimaryLineColor = unchecked((int)0xFF4A4A4A);
		private const int ArrowSecondaryLineColor = unchecked((int)0xFFB3B3B3);
		private const int ArrowDottedLineColor = unchecked((int)0xFFA6A6A6);
		private const int ArrowheadColor = -10855846;
		private const int SecondaryArrowheadColor = -4802890;
		private const int BlueArrowDottedBorder = unchecked((int)0xFF51BAED);
		private const int PurpleArrowDottedBorder = unchecked((int)0xFFA58ADB);
		private const int ActualShadedRegionColor = unchecked((int)0xFFF4F6F4);
		private const int ForecastShadedRegionColor = unchecked((int)0xFFF4F6F4);
		/// <summary>
		/// Row count passed to the bitmap arrowhead helpers for every link arrowhead.
		/// </summary>
		private const int ArrowheadNumRows = 4;

		/// <summary>
		/// Builds the child controls, the table columns and the event wiring; a session still has
		/// to be started before anything is drawn.
		/// </summary>
		public GanttControl2() {
			this.InitializeComponent();

			// The tile control calls render for each batch of tiles it needs. Its top margin of
			// ScaleY leaves room for the timescale above the chart, and ClipToBounds keeps tiles
			// inside its area.
			this.tileControl = new TiledRenderControl(
					"gantt",
					TileWidth, TileHeight,
					tileActivationRegionSizeX: TileWidth / 8,
					tileActivationRegionSizeY: 0,
					BoundsEnforcementMode.ViewportFullyContained,
					this.render
			) {
				Margin = new Thickness(0, ScaleY, 0, 0),
				ClipToBounds = true,
			};
			this.timescaleControl = new TimescaleControl() {
				AllowHours = true,
				FadeLabelsOutsideRange = false,
			};
			// Both inserts go to index 0, so the tile control ends first and the timescale second,
			// ahead of the grid's XAML children. Later children draw on top, so the timescale lies
			// over the tile control and both lie under the XAML children, the reset button among
			// them.
			this.StubGrid.Children.Insert(0, this.timescaleControl);
			this.StubGrid.Children.Insert(0, this.tileControl);
			this.dpiScale = VisualTreeHelper.GetDpi(this);
			this.tileGeometryByTileId = new();
			this.tileGeometryPool = new();
			this.itemsBuffer = new();
			// Columns with ids 0 to 3, matching the positions of columnKinds.
			this.columnsBuffer = new SuperGridBoxColumn[] {
					new(0, "ID"    , null, null, 1, 100.0),
					new(1, "Name"  , null, null, 2, 216.0),
					new(2, "Start" , null, null, 3, 122.0),
					new(3, "Finish", null, null, 3, 122.0),
			};

			this.columnKinds = new[] {
					GanttColumnKind.Id,
					GanttColumnKind.Title,
					GanttColumnKind.Start,
					GanttColumnKind.Finish,
			};
			this.columnIds = new(); 
			// Fills columnIds, so each kind maps to its column's index.
			for (int c = 0; c < this.columnKinds.Length; c++) {
				this.columnIds.Add(this.columnKinds[c], c);
			}

			// Both scroll reactions start enabled; the code only turns them off for the span of
			// its own updates.
			this.processVerticalScrollBarValueChanged = true;
			this.processHorizontalScrollBarValueChanged = true;
			this.Background = System.Windows.Media.Brushes.Transparent;

			// Offset applied to a pressed arrow that is still hovered.
			this.arrowClickTranslation = new();
			this.arrowClickTranslation.Translate(2f, 2f);
			this.identityTransform = new();

			// Selection changes in the table go to the controller; size changes of the tile
			// control reset its visible region.
			this.Table.Rows.SelectionChanged += this.Rows_SelectionChanged;
			this.tileControl.SizeChanged += this.TileControl_SizeChanged;
		}

		/// <summary>
		/// Passes the new selected id (null when nothing is selected) and the interaction source to
		/// the controller; nothing happens while no controller is bound.
		/// </summary>
		private void Rows_SelectionChanged(int? arg1, SuperListBoxInteractionSource arg2) {
			this.Controller?.SignalSelectionChanged(arg1, arg2);
		}

		/// <summary>
		/// Resets the table and scene for a new repository. It must run before AddRows. The data
		/// source is set before the columns are re-added, and the scene starts with empty bounds
		/// until rows bring real ones.
		/// </summary>
		public void StartNewSession(GanttControl2SessionParams session) {
			this.Table.Rows.Clear();
			this.pathInfoRowIdsBuffer.Clear();
			this.Table.ClearColumns();
			this.Table.DataSource = new SuperGridBoxDataSource(session.repository, this.columnKinds, this.columnIds);
			this.Table.AddColumns(this.columnsBuffer);
			this.SessionParams = session;
			// The visible region is the tile control's whole area in SS, truncated to whole
			// pixels.
			this.tileControl.SetMainVisibleRegionSS(
					new IntRect(0, 0, (int)this.tileControl.ActualWidth, (int)this.tileControl.ActualHeight)
			);
			this.tileControl.InitializeScene(null, ScaleY, new Rect(0, 0, 0, 0));
			this.updateHorizontalScrollBar(this.tileControl.BoundsRS, this.tileControl.ViewportRS);
		}

		/// <summary>
		/// Adds rows to the table in input order, then reads the X bounds and viewport from the
		/// repository into the tile control, timescale and table. An empty collection changes
		/// nothing, not even the bounds.
		/// </summary>
		public void AddRows(IReadOnlyCollection<GanttControl2RowParams> rows) {
			GanttControl2SessionParams sessionParams = this.SessionParams
					?? throw new InvalidOperationException("start session first");
			if (rows.Count > 0) {
				int? idToSelect = null;
				// Row types map to the table's item kind and expansion: Path 0 collapsed, Activity
				// 1 expanded, Elision 4 when initial and 3 otherwise, Empty 5. An Elision row's
				// dataContext must be an Elision, and any other row type throws.
				foreach (GanttControl2RowParams row in rows) {
					(int kind, bool expanded) = row.rowType switch {
							GanttControl2RowType.Path       => (0, false), // Path
							GanttControl2RowType.Activity   => (1, true), // Activity
							GanttControl2RowType.Elision    => (((Zenbera.Shared.Elision)row.dataContext).isInitialElision
									? 4 // Initial
									: 3 // Final
									 , false),
							GanttControl2RowType.Empty      => (5, false),
							_ => throw new InvalidEnumArgumentException("rowType"),
					};
					this.itemsBuffer.Add(
						new(row.rowId, row.dataContext, row.parentRowId, kind, expanded, false, false, false, false)
					);
					// When several rows are marked selected, the last one in input order is
					// selected.
					if (row.isSelected) {
						idToSelect = row.rowId;
					}
					if (row.rowType == GanttControl2RowType.Path) {
						this.pathInfoRowIdsBuffer.Add(row.rowId);
					}
				}
				// Adds the whole batch in one call, then empties the buffer for the next call.
				this.Table.Rows.AddRange(this.itemsBuffer);
				this.itemsBuffer.Clear();

				if (idToSelect.HasValue) {
					this.Table.Rows.Select(idToSelect, SuperListBoxSelectionOffsetMode.ScrollIntoView, backFocusSelf: false);
				}

				// IS X is minutes after baseDate, so xBounds 0 to 1440 spans one day from
				// baseDate. The Y bounds always cover the table's full content height.
				CoordinateInterval xBounds = sessionParams.repository.GetXBounds();
				CoordinateInterval viewportX = sessionParams.repository.GetViewportX();
				double viewportTopY = sessionParams.repository.GetViewportTopY();
				// With no X bounds the scene gets zero width and the viewport, timescale and table
				// top are left as they are.
				if (xBounds.IsEmpty) {
					this.tileControl.UpdateBounds(new Rect(0, 0, 0, this.Table.Rows.ContentHeight), false);
				} else {
					this.tileControl.UpdateBounds(new Rect(xBounds.Start, 0, xBounds.Width, this.Table.Rows.ContentHeight), false);
					// Only the viewport's X and top come from the repository; its IS height stays
					// as the tile control has it.
					this.tileControl.SetViewportIS(new Rect(viewportX.Start, viewportTopY, viewportX.Width, this.tileControl.ViewportIS.Height));
					(DateTime Start, DateTime Finish) chartRange = (
							sessionParams.baseDate.AddMinutes(xBounds.Start),
							sessionParams.baseDate.AddMinutes(xBounds.Finish)
					);
					// The timescale gets the visible time span and the whole chart span, both as
					// baseDate plus minutes.
					this.timescaleControl.Range = new TimescaleRange(
						sessionParams.baseDate.AddMinutes(viewportX.Start),
						sessionParams.baseDate.AddMinutes(viewportX.Finish),
						chartRange
					);
					// The table follows the tile control's RS top, which the tile control may have
					// clamped, so the two stay in line.
					this.Table.Rows.SetViewportTopY(this.tileControl.ViewportRS.Top, ensureFullRowIsVisible: true);
				}
				// Runs whether or not bounds were found, so the scroll bar always matches the tile
				// control.
				this.updateHorizontalScrollBar(this.tileControl.BoundsRS, this.tileControl.ViewportRS);
			}
		}
		public bool HasRow(int rowId) => this.Table.Rows.HasId(rowId);
		/// <summary>
		/// Id of the row at the table's current top Y, or null when none is there.
		/// </summary>
		public int? GetTopRowId() => this.Table.Rows.GetIdAtYRS(this.Table.Rows.ViewportTopY);
		public int? GetVisibleIndexById(int id) => this.Table.Rows.GetVisibleIndex(id);
		public int GetIdByVisibleIndex(int visibleIndex) => this.Table.Rows.GetIdByVisibleIndex(visibleIndex);
		/// <summary>
		/// Converts the table's (start, finish) Y pair into a CoordinateInterval.
		/// </summary>
		public CoordinateInterval GetRowExtentY(int id) { var (start, finish) = this.Table.Rows.GetRowExtentY(id); return new(start, finish); }
		/// <summary>
		/// With force true the table is asked to keep a whole row visible at the top.
		/// </summary>
		public void SetViewportTopY(double topY, bool force) => this.Table.Rows.SetViewportTopY(topY, ensureFullRowIsVisible: force);
		public bool IsRowVisible(int id) => this.Table.Rows.GetIsVisible(id);
		public void SelectRow(int? rowId) {
			this.Table.Rows.Select(rowId, SuperListBoxSelectionOffsetMode.ScrollIntoView, backFocusSelf: false);
		}
		public void UpdateCollapsedRows(HashSet<int> collapsedRowIds) {
			// Collapses the given rows and refreshes the table.
			this.Table.Rows.Collapse(collapsedRowIds, refresh: true);
		}

		/// <summary>
		/// Re-reads bounds and viewport from the repository without adding rows, and does nothing
		/// before a session exists. It matches the tail of AddRows, except that with empty X bounds
		/// it passes true as UpdateBounds' second argument where AddRows passes false.
		/// </summary>
		public void Refresh() {
			if (!this.SessionParams.HasValue) return;
			GanttControl2SessionParams session = this.SessionParams.Value;
			this.Table.Refresh();
			CoordinateInterval xBounds = session.repository.GetXBounds();
			CoordinateInterval viewportX = session.repository.GetViewportX();
			double viewportTopY = session.repository.GetViewportTopY();
			if (xBounds.IsEmpty) {
				this.tileControl.UpdateBounds(new Rect(0, 0, 0, this.Table.Rows.ContentHeight), true);
			} else {
				this.tileControl.UpdateBounds(new Rect(xBounds.Start, 0, xBounds.Width, this.Table.Rows.ContentHeight), false);
				this.tileControl.SetViewportIS(new Rect(viewportX.Start, viewportTopY, viewportX.Width, this.tileControl.ViewportIS.Height));
				(DateTime Start, DateTime Finish) chartRange = (
						session.baseDate.AddMinutes(xBounds.Start),
						session.baseDate.AddMinutes(xBounds.Finish)
				);
				this.timescaleControl.Range = new TimescaleRange(
					session.baseDate.AddMinutes(viewportX.Start),
					session.baseDate.AddMinutes(viewportX.Finish),
					chartRange
				);
				this.Table.Rows.SetViewportTopY(this.tileControl.ViewportRS.Top, ensureFullRowIsVisible: true);
			}
			this.updateHorizontalScrollBar(this.tileControl.BoundsRS, this.tileControl.ViewportRS);
		}

		/// <summary>
		/// Empties the table and the path-row list but keeps the session, columns and tile
		/// geometry.
		/// </summary>
		public void ClearRows() {
			this.Table.Rows.Clear();
			this.pathInfoRowIdsBuffer.Clear();
		}

		public void CollectAllCollapsedRowIds(ICollection<int> coll) {
			// Adds the ids of all collapsed rows to coll.
			this.Table.Rows.CollectAllCollapsedRowIds(coll);
		}

		/// <summary>
		/// Lets the controller reach this control; the previous controller is not used here.
		/// </summary>
		private void onControllerChanged(GanttController2 previousController) {
			this.Controller.Control = this;
		}

		/// <summary>
		/// Keeps the tile control's visible region equal to its new size, truncated to whole
		/// pixels, then re-syncs the scroll bar; before a session exists it does nothing.
		/// </summary>
		private void TileControl_SizeChanged(object sender, SizeChangedEventArgs e) {
			if (!this.SessionParams.HasValue) return;
			this.tileControl.SetMainVisibleRegionSS(
					new IntRect(0, 0, (int)this.tileControl.ActualWidth, (int)this.tileControl.ActualHeight)
			);
			this.updateHorizontalScrollBar(
				boundsRS: this.tileControl.BoundsRS,
				viewportRS: this.tileControl.ViewportRS
			);
		}

		/// <summary>
		/// The scroll bar's value is the viewport's RS left edge, rounded to a whole pixel. The
		/// timescale is then panned to the matching IS left as baseDate plus that many minutes.
		/// </summary>
		private void HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			if (this.processHorizontalScrollBarValueChanged && this.SessionParams.HasValue) {
				this.tileControl.SetViewportRS(new Rect(Math.Round(e.NewValue), this.tileControl.ViewportRS.Top,
						this.tileControl.ViewportRS.Width, this.tileControl.ViewportRS.Height
				));
				double viewportLeft = this.tileControl.ViewportIS.Left;
				this.timescaleControl.PanViewportLeft(
					this.SessionParams.Value.baseDate.AddMinutes(viewportLeft)
				);
			}
		}

		/// <summary>
		/// The table's top Y, truncated, is used as the RS top directly, since table rows and chart
		/// rows are both ScaleY pixels tall. The controller then gets the viewport's IS top.
		/// </summary>
		private void Table_ViewportTopYChanged(double viewportTopY) {
			if (this.processVerticalScrollBarValueChanged) {
				this.tileControl.PanViewportRS(
						new IntPoint(this.tileControl.ViewportRS.Left, (int)viewportTopY)
				);
				this.ViewportTopYAdjustedCommand?.Execute(this.tileControl.ViewportIS.Top);
			}
		}

		/// <summary>
		/// Redraws every tile, since links and ellipses depend on which rows are visible. It then
		/// tries the DataContext's ArrowsAnalysisTableRowExpandedCollapsedCommand through dynamic;
		/// any exception, including a missing property, is swallowed.
		/// </summary>
		private void Table_ItemsExpandedOrCollapsedByUser(SuperListBoxItemExpandedOrCollapsedByUserArgs args) {
			this.tileControl.Render();
			try {
				dynamic? dataContext = this.DataContext;
				((ICommand)dataContext.ArrowsAnalysisTableRowExpandedCollapsedCommand).Execute(args);
			} catch { }
		}

		private void ViewportResetButton_Click(object sender, RoutedEventArgs e) {
			this.ViewportResetCommand.Execute(null);
			// Re-reads bounds and viewport from the repository after the command has reset them.
			this.Refresh();
		}

		/// <summary>
		/// With Ctrl held, each notch zooms by 24% of the current IS width around the pointer:
		/// wheel up narrows, wheel down widens. Otherwise each event scrolls one row, whatever the
		/// size of Delta.
		/// </summary>
		protected override void OnMouseWheel(MouseWheelEventArgs e) {
			base.OnMouseWheel(e);
			if (this.Controller == null) return;

			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) {
				// For an IS width of 1000, the step is 240: wheel up asks for 760 and wheel down
				// for 1240.
				double zoomISDelta = this.tileControl.ViewportIS.Width * 0.24;
				this.zoomViewport(e.GetPosition(this.tileControl), e.Delta > 0 ? -zoomISDelta : zoomISDelta);
			} else {
				double newTopY = this.Table.ViewportTopY + (e.Delta < 0 ? +GanttControl2.ScaleY : -GanttControl2.ScaleY);
				this.Table.SetViewportTopY(newTopY);
			}
		}

		/// <summary>
		/// Zooms horizontally so the IS X under the anchor stays at the same place on screen,
		/// keeping the top and height; it needs a controller and a session.
		/// </summary>
		private void zoomViewport(Point anchorPosSS, double viewportISWidthDelta) {
			if (this.Controller == null || !this.SessionParams.HasValue) return;

			// Construct the pixel-aligned replacement interval for this.tileControl.ViewportIS.
			Rect viewportIS = this.tileControl.ViewportIS;
			var viewportRect = this.tileControl.ViewportRS;
			// Constrain the anchor position to the pixels at which we actually painted the
			// chart in the last render pass.
			Point anchorPosRS = this.tileControl.SSToRS.Transform(anchorPosSS);
			// Pointer positions left or right of the painted viewport are clamped to its edge, so
			// zooming from outside the chart pivots on that edge.
			double anchorPosRS_constrained = anchorPosRS.X < viewportRect.Left
					? viewportRect.Left
					: anchorPosRS.X > viewportRect.Right ? viewportRect.Right : anchorPosRS.X;
			double anchorPosXIS = this.tileControl.RSToIS.Transform(new Point(anchorPosRS_constrained, anchorPosRS.Y)).X;
			// The new width is limited to the IS bounds width and to at least 720. Math.Max is
			// applied last, so 720 wins when the bounds are narrower.
			double targetZoomISWidth = Math.Max(720d, Math.Min(this.tileControl.BoundsIS.Width, viewportIS.Width + viewportISWidthDelta));
			// Keeps the anchor's fraction of the width. For viewport 0 to 1000, anchor 400 and
			// width 760, the left is 400 - 0.76 * 400 = 96; the new span 96 to 856 puts 400 at 40%
			// again.
			double targetZoomISLeft = anchorPosXIS - (targetZoomISWidth / viewportIS.Width) * (anchorPosXIS - viewportIS.Left);
			Rect targetZoomViewportIS = new Rect(
					new Point(targetZoomISLeft, viewportIS.Top),
					new Size(targetZoomISWidth, viewportIS.Height)
			);

			// Set the horizontal viewport. We can literally just use what we just computed.
			var timescaleRange = new TimescaleRange(
				this.SessionParams.Value.baseDate.AddMinutes(targetZoomViewportIS.Left),
				this.SessionParams.Value.baseDate.AddMinutes(targetZoomViewportIS.Right)
			);
			// The timescale takes the computed range, while the command below reads the viewport
			// back from the tile control, which may have adjusted it.
			this.tileControl.SetViewportIS(targetZoomViewportIS);
			this.timescaleControl.Range = timescaleRange;
			this.updateHorizontalScrollBar(boundsRS: this.tileControl.BoundsRS, viewportRS: this.tileControl.ViewportRS);
			this.ViewportXAdjustedCommand?.Execute(this.tileControl.ViewportIS.GetIntervalX());
		}

		/// <summary>
		/// Re-renders every tile for an outside change of HoverArrowId; the control's own changes
		/// skip this because handleHoverArrowChange is false while it writes.
		/// </summary>
		private void onHoverArrowIdChanged() {
			if (this.handleHoverArrowChange) {
				this.hoveredArrowId = this.HoverArrowId;
				this.tileControl.Render();
			}
		}

		/// <summary>
		/// Works in RS pixels: Value is the viewport's left edge, so Maximum is the bounds' right
		/// less the viewport width. For bounds 0 to 5000 and a width of 800, the range is 0 to
		/// 4200.
		/// </summary>
		private void updateHorizontalScrollBar(IntRect boundsRS, IntRect viewportRS) {
			this.processHorizontalScrollBarValueChanged = false;
			this.HorizontalScrollBar.ViewportSize = viewportRS.Width;
			this.HorizontalScrollBar.Minimum = boundsRS.Left;
			this.HorizontalScrollBar.Maximum = boundsRS.Right - viewportRS.Width;
			this.HorizontalScrollBar.Value = viewportRS.Left;
			// Shows the bar only while it is enabled.
			this.HorizontalScrollBar.Visibility = this.HorizontalScrollBar.IsEnabled
					? Visibility.Visible
					: Visibility.Collapsed;
			this.processHorizontalScrollBarValueChanged = true;
		}

		/// <summary>
		/// Pans while a drag is running; otherwise it hit-tests arrows for hover. It returns
		/// without a controller or session, over the reset button, and when no drag is running and
		/// arrow interaction is off.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			if (this.Controller == null || !this.SessionParams.HasValue
					|| (!this.dragInitialViewportTopLeftRS.HasValue && !this.AllowArrowInteraction)
					|| this.ViewportResetButton.IsMouseOver) {
				return;
			}
			Point ptSS = e.GetPosition(this.tileControl);
			var pSS = IntPoint.Truncate(ptSS);
			var pRS = IntPoint.Truncate(this.tileControl.SSToRS.Transform(ptSS));
			if (this.dragInitialViewportTopLeftRS.HasValue) {
				// Moving the pointer right scrolls the view left: the target is the start viewport
				// minus the pointer's movement. Moving 50 pixels left from a start at X 0 asks for
				// X 50.
				var deltaSS = pSS - this.dragAnchorSS!.Value;
				var targetViewportTopLeftRS = this.dragInitialViewportTopLeftRS!.Value - deltaSS;
				// targetViewport.x RS->IS, scroll view, and everything else, but carefully in
				// the case of this.Table, because it's designed to be moddy about its Y position.
				this.processVerticalScrollBarValueChanged = false;
				// The table is set first, since it may adjust its own top. The tile control then
				// follows the table's actual top rather than the raw target, which keeps them in
				// line.
				this.Table.SetViewportTopY(targetViewportTopLeftRS.Y);
				this.processVerticalScrollBarValueChanged = true;
				this.tileControl.PanViewportRS(new IntPoint(targetViewportTopLeftRS.X, (int)Math.Round(this.Table.ViewportTopY)));
				Rect viewportRect_1 = this.tileControl.ViewportIS;
				double viewportLeft = viewportRect_1.Left;
				IntPoint p = this.tileControl.ViewportRS.TopLeft;
				this.timescaleControl.PanViewportLeft(
						this.SessionParams.Value.baseDate.AddMinutes(viewportLeft)
				);
				// When the tile control clamps an axis, the anchor and start position on that axis
				// move to where the pointer and viewport are now. For example, with target X 50
				// clamped to 30, moving back right starts scrolling at once rather than after 20
				// dead pixels.
				if (p.X != targetViewportTopLeftRS.X) {
					this.dragAnchorSS = new IntPoint(pSS.X, this.dragAnchorSS!.Value.Y);
					this.dragInitialViewportTopLeftRS = new IntPoint(p.X, this.dragInitialViewportTopLeftRS!.Value.Y);
				}
				if (p.Y != targetViewportTopLeftRS.Y) {
					this.dragAnchorSS = new IntPoint(this.dragAnchorSS!.Value.X, pSS.Y);
					this.dragInitialViewportTopLeftRS = new IntPoint(this.dragInitialViewportTopLeftRS!.Value.X, p.Y);
				}
				this.updateHorizontalScrollBar(viewportRS: this.tileControl.ViewportRS, boundsRS: this.tileControl.BoundsRS);
			} else {
				int? arrowIdToBeConsideredHovered = null;
				int bestDist = int.MaxValue;
				// Only tiles whose extent lies within 5 pixels of the pointer are searched, and
				// among them the nearest arrow by DistanceTo wins; one arrow found in several
				// tiles gives the same distance each time.
				foreach (var kv in this.tileGeometryByTileId) { // kv.Key is tileId; value is geom
					if (kv.Value.ExtentRS != null
							&& kv.Value.ExtentRS.Value.MaxSingleCoordDistanceTo(pRS) < 5) {
						foreach (var arrow in kv.Value.Arrows) {
							int d = arrow.DistanceTo(pRS);
							if (d < bestDist) {
								bestDist = d;
								arrowIdToBeConsideredHovered = arrow.ArrowId;
							}
						}
					}
				}
				// An arrow counts as hovered only at a distance below 2, which with DistanceTo's
				// 5-pixel band means within about 6 pixels of the shaft vertically.
				int? arrowIdToBeConsideredHovered_final = bestDist >= 2
						? null
						: arrowIdToBeConsideredHovered;
				// Work happens only when the hovered arrow changes: the cursor changes, and only
				// the tiles holding the old or new arrow are repainted.
				if (this.hoveredArrowId != arrowIdToBeConsideredHovered_final) {
					this.Cursor = arrowIdToBeConsideredHovered_final == null ? Cursors.Arrow : Cursors.Hand;
					foreach (var kv in this.tileGeometryByTileId) {
						foreach (var arrow in kv.Value.Arrows) {
							if (arrow.ArrowId == this.hoveredArrowId || arrow.ArrowId == arrowIdToBeConsideredHovered_final) {
								this.tilesToRedraw.Add(kv.Key);
							}
						}
					}
					this.hoveredArrowId = arrowIdToBeConsideredHovered_final;
					this.handleHoverArrowChange = false;
					// Published with the guard cleared, so onHoverArrowIdChanged skips its full
					// render.
					this.HoverArrowId = arrowIdToBeConsideredHovered_final;
					this.handleHoverArrowChange = true;
					this.tileControl.Render(1, this.tilesToRedraw.Contains);
				}
				// Emptied in every case, so the next partial render starts from no tiles.
				this.tilesToRedraw.Clear();
			}
		}

		/// <summary>
		/// Drops the hover and re-renders every tile when the pointer leaves while an arrow was
		/// hovered.
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e) {
			base.OnMouseLeave(e);
			if (this.hoveredArrowId != null) {
				this.hoveredArrowId = null;
				this.tileControl.Render();
			}
		}

		/// <summary>
		/// A press on a hovered arrow starts a click, and a left press anywhere else starts a drag.
		/// Arrow presses are ignored when arrow interaction is off or another arrow press is still
		/// open.
		/// </summary>
		private void onMouseButtonDown(MouseButtonEventArgs e) {
			if (this.hoveredArrowId != null) {
				if (!this.AllowArrowInteraction || this.mouseDownArrowId != null) return;
				this.mouseDownArrowId = this.hoveredArrowId;
				this.downMouseButton = e.ChangedButton;
				// Repaints only the tiles holding the pressed arrow, so drawTile shows it shifted
				// by arrowClickTranslation.
				foreach (var kv in this.tileGeometryByTileId) {
					foreach (var arrow in kv.Value.Arrows) {
						if (arrow.ArrowId == this.mouseDownArrowId) {
							this.tilesToRedraw.Add(kv.Key);
						}
					}
				}
				this.tileControl.Render(1, this.tilesToRedraw.Contains);
				this.tilesToRedraw.Clear();
			} else if (e.ChangedButton == MouseButton.Left) {
				// A drag starts only if the mouse can be captured, so its moves and release still
				// come here when the pointer leaves the control.
				if (this.CaptureMouse()) {
					this.dragAnchorSS = IntPoint.Truncate(e.GetPosition(this.tileControl));
					this.dragInitialViewportTopLeftRS = this.tileControl.ViewportRS.TopLeft;
					this.tileControl.Render();
				}
			}
		}

		/// <summary>
		/// Left presses go through the shared handler.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			base.OnMouseLeftButtonDown(e);
			this.onMouseButtonDown(e);
		}
		/// <summary>
		/// Right presses go through the shared handler.
		/// </summary>
		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e) {
			base.OnMouseRightButtonDown(e);
			this.onMouseButtonDown(e);
		}
		/// <summary>
		/// Handles MouseDown for the middle button only, since left and right presses already
		/// arrive through the overrides.
		/// </summary>
		private void UserControl_MouseDown(object e, MouseButtonEventArgs args) {
			if (args.ChangedButton == MouseButton.Middle) {
				this.onMouseButtonDown(args);
			}
		}

		/// <summary>
		/// Ends a drag on left release, or completes or cancels an arrow click.
		/// </summary>
		private void onMouseButtonUp(MouseButtonEventArgs e) {
			if (this.dragInitialViewportTopLeftRS.HasValue) {
				if (e.ChangedButton == MouseButton.Left) {
					// Releasing capture leads to OnLostMouseCapture clearing the drag state; the
					// controller then gets the final X interval and top.
					this.ReleaseMouseCapture();
					this.tileControl.Render();
					this.ViewportXAdjustedCommand?.Execute(this.tileControl.ViewportIS.GetIntervalX());
					this.ViewportTopYAdjustedCommand?.Execute(this.tileControl.ViewportIS.Top);
				}
			} else if (this.mouseDownArrowId == null || e.ChangedButton == this.downMouseButton) {
				// The click counts only when the pointer is still on the pressed arrow at release.
				if (this.mouseDownArrowId == this.hoveredArrowId && this.mouseDownArrowId != null) {
					// Copied before mouseDownArrowId is cleared, so the repaint and the command
					// still have the id.
					int capturedMouseDownArrowId = (int)this.mouseDownArrowId;
					this.mouseDownArrowId = null;
					foreach (var kv in this.tileGeometryByTileId) {
						foreach (var arrow in kv.Value.Arrows) {
							if (arrow.ArrowId == capturedMouseDownArrowId) {
								this.tilesToRedraw.Add(kv.Key);
							}
						}
					}
					// Repaints the arrow's tiles without the click offset, since mouseDownArrowId
					// is now null.
					this.tileControl.Render(1, this.tilesToRedraw.Contains);
					this.tilesToRedraw.Clear();
					// The row is found from the pointer's Y in the table's own coordinates, so it
					// is the row the arrow was clicked in.
					int? rowId = this.Table.Rows.GetIdAtYSS(e.GetPosition(this.Table.Rows).Y);
					switch (e.ChangedButton) {
					case MouseButton.Left:
						int? selectedId = this.Table.Rows.SelectedId;
						// Left clicks select the row, unless it is selected already.
						if (selectedId != rowId) {
							this.Table.Rows.Select(rowId, SuperListBoxSelectionOffsetMode.ScrollIntoView, backFocusSelf: false);
						}
						break;
					case MouseButton.Right:
						this.ArrowClickedCommand?.Execute(new ArrowClickedArgs(capturedMouseDownArrowId, rowId, ArrowClickType.Right));
						break;
					case MouseButton.Middle:
						this.ArrowClickedCommand?.Execute(new ArrowClickedArgs(capturedMouseDownArrowId, rowId, ArrowClickType.Middle));
						break;
					default:
						// Only reached by a button other than the three routed here.
						throw new InvalidOperationException();
					}
				} else {
					// Released elsewhere or off the arrow: the press is dropped with no command
					// and no repaint.
					this.mouseDownArrowId = null;
				}
			}
		}

		/// <summary>
		/// Any loss of capture ends the drag, including a release handled above; a drag that ends
		/// this way sends no viewport commands.
		/// </summary>
		protected override void OnLostMouseCapture(MouseEventArgs e) {
			this.dragAnchorSS = null;
			this.dragInitialViewportTopLeftRS = null;
		}

		/// <summary>
		/// Left releases go through the shared handler.
		/// </summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
			base.OnMouseLeftButtonUp(e);
			this.onMouseButtonUp(e);
		}
		/// <summary>
		/// Right releases go through the shared handler.
		/// </summary>
		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e) {
			base.OnMouseRightButtonUp(e);
			this.onMouseButtonUp(e);
		}
		/// <summary>
		/// Handles MouseUp for the middle button only, matching UserControl_MouseDown.
		/// </summary>
		private void UserControl_MouseUp(object e, MouseButtonEventArgs args) {
			if (args.ChangedButton == MouseButton.Middle) {
				this.onMouseButtonUp(args);
			}
		}

		/// <summary>
		/// Reports the X interval once the user lets go of the scroll bar.
		/// </summary>
		private void HorizontalScrollBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			this.ViewportXAdjustedCommand?.Execute(this.tileControl.ViewportIS.GetIntervalX());
		}

		/// <summary>
		/// Returns the geometries of the request's tiles crossing the given Y range, in the shared
		/// collidedGeoms list. Every tile of the request has geometry by the time render calls
		/// this.
		/// </summary>
		private List<TileGeometry> getCollidedGeomsHorizontalRegionRS(
				TiledRenderControl.RenderRequest request, IntInterval yRange
		) {
			request.GetCollidingTilesHorizontalRegionRS(yRange, this.collidedTiles);
			this.collidedGeoms.Clear();
			foreach (TiledRenderControl.GridRenderTile gridTile in this.collidedTiles) {
				int tileId = gridTile.Tile.Resources.Id;
				TileGeometry geom = this.tileGeometryByTileId[tileId];
				this.collidedGeoms.Add(geom);
			}
			this.collidedTiles.Clear();
			return this.collidedGeoms;
		}
		/// <summary>
		/// Returns the geometries of the request's tiles crossing the given X range, in the shared
		/// collidedGeoms list.
		/// </summary>
		private List<TileGeometry> getCollidedGeomsVerticalRegionRS(
				TiledRenderControl.RenderRequest request, IntInterval xRange
		) {
			request.GetCollidingTilesVerticalRegionRS(xRange, this.collidedTiles);
			this.collidedGeoms.Clear();
			foreach (TiledRenderControl.GridRenderTile gridTile in this.collidedTiles) {
				int tileId = gridTile.Tile.Resources.Id;
				TileGeometry geom = this.tileGeometryByTileId[tileId];
				this.collidedGeoms.Add(geom);
			}
			this.collidedTiles.Clear();
			return this.collidedGeoms;
		}
		/// <summary>
		/// Returns the geometries of the request's tiles touching rect, in the shared collidedGeoms
		/// list.
		/// </summary>
		private List<TileGeometry> GetCollidingTilesRectRS(
				TiledRenderControl.RenderRequest request, IntRect rect
		) {
			request.GetCollidingTilesRectRS(rect, this.collidedTiles);
			this.collidedGeoms.Clear();
			foreach (TiledRenderControl.GridRenderTile gridTile in this.collidedTiles) {
				int tileId = gridTile.Tile.Resources.Id;
				TileGeometry geom = this.tileGeometryByTileId[tileId];
				this.collidedGeoms.Add(geom);
			}
			this.collidedTiles.Clear();
			return this.collidedGeoms;
		}

		/// <summary>
		/// The render callback of the tile control. Every tile of the request gets fresh geometry
		/// from the session's repository, in RS, and is then drawn. Tiles outside the request keep
		/// their last geometry, which arrow hover and clicks search. Rows are one IS unit (ScaleY
		/// pixels) tall, in visible order. The rows read reach one viewport height beyond the
		/// request, so that links from rows just out of view still cross it.
		/// </summary>
		private void render(TiledRenderControl.RenderRequest request) {
			// Returns when there is no session or no tile to draw; below, the first and last tile
			// rows are read through their first tile, so each row holds at least one.
			if (!this.SessionParams.HasValue || request.TileRows.Count == 0) return;
			GanttControl2SessionParams session = this.SessionParams.Value;
			Matrix ISToRS = request.ISToRS;
			// Converts an IS X to a whole RS pixel; with M11 = 0.5 and OffsetX = -100, xIS = 600
			// gives 200.
			int xRS(double xIS) => (int)Math.Round(ISToRS.M11 * xIS + ISToRS.OffsetX);
			int? previousInstant = session.repository.GetPreviousInstant();
			int? currentInstant = session.repository.GetCurrentInstant();

			foreach (var tileRow in request.TileRows) {
				foreach (var gridTile in tileRow.Tiles) {
					int tileId = gridTile.Tile.Resources.Id;
					// A tile id already seen keeps its object, which is cleared; a new id takes a
					// pooled object or a new one.
					if (this.tileGeometryByTileId.TryGetValue(tileId, out TileGeometry geom)) {
						geom.Clear();
					} else {
						geom = this.tileGeometryPool.Count == 0 ? new TileGeometry() : this.tileGeometryPool.Pop();
						this.tileGeometryByTileId.Add(tileId, geom);
					}
					geom.ExtentRS = gridTile.Tile.ExtentRS;
					// The previous and current instants become RS X positions stored on every
					// tile; null instants draw no line.
					geom.PreviousInstant = previousInstant.HasValue ? xRS(previousInstant.Value) : null;
					geom.CurrentInstant = currentInstant.HasValue ? xRS(currentInstant.Value) : null;
				}
			}

			// The shading of the previous request is no longer drawn, so it goes back to the pool.
			foreach (var shadingGeom in this.laneShadingGeometryByProfileId.Values) {
				// Cleared before going back to the pool.
				shadingGeom.Clear();
				this.laneShadingGeometryPool.Push(shadingGeom);
			}
			this.laneShadingGeometryByProfileId.Clear();
			var shadingParams = GanttControlGeometry.getLaneShadingParams(request, session.baseDate);
			// Gets the shading geometry for a profile index, creating or reusing one on first use
			// within this render.
			GanttControlGeometry.LaneShadingGeometry shadingFor(int profileIdx) => GanttControlGeometry.getLaneShadingGeometry(
					profileIdx, session.laneShadingProfiles, shadingParams,
					this.laneShadingGeometryByProfileId, this.laneShadingGeometryPool, this.culledDemarcatedIntervalsIS);

			// The rows read run from one viewport height above the first tile row to one below the
			// last, clamped to the visible rows. With a viewport 12.5 rows tall, 13 is added each
			// way: tiles over IS Y 20 to 40 read rows 7 to 53.
			int numRows = this.Table.Rows.NumVisible;
			int lanesInOneExtent = (int)Math.Ceiling(request.ViewportIS.Height);
			int topLane = Math.Max(0, (int)Math.Floor(request.TileRows[0].Tiles[0].Tile.ExtentIS.Top) - lanesInOneExtent);
			int bottomLane = Math.Min(numRows - 1, (int)Math.Floor(request.TileRows[^1].Tiles[0].Tile.ExtentIS.Bottom) + lanesInOneExtent);
			this.regionRowIdsBuffer.Clear();
			for (int i = topLane; i <= bottomLane; i++) {
				this.regionRowIdsBuffer.Add(this.Table.Rows.GetIdByVisibleIndex(i));
			}
			// With no visible rows the repository isn't asked for anything.
			var rowGeoms = this.regionRowIdsBuffer.Count == 0
					? Array.Empty<GanttRowGeometry2>()
					: session.repository.GetRowGeometry(this.regionRowIdsBuffer);

			// A row is laneHeightRS pixels tall. The bar band starts barMarginRS below the row top
			// and is barHeightRS tall, both as fractions of that height.
			int laneHeightRS = (int)Math.Round(ISToRS.M22);
			int barMarginRS = (int)Math.Round(GanttControlGeometry.BarMarginYIS * laneHeightRS);
			int barHeightRS = (int)Math.Round(GanttControlGeometry.BarHeightIS * laneHeightRS);
			// RS top of a lane index, since IS Y counts rows.
			int laneTopRS(int laneIS) => (int)Math.Round(ISToRS.M22 * laneIS + ISToRS.OffsetY);

			// Lanes, in tile space, for the rows crossing each tile.
			foreach (var tileRow in request.TileRows) {
				foreach (var gridTile in tileRow.Tiles) {
					var tile = gridTile.Tile;
					var lanes = this.tileGeometryByTileId[tile.Resources.Id].Lanes;
					// Lanes from the floor of the tile's IS top to the floor of its bottom,
					// clamped to the visible rows; a tile over IS Y 10 to 20 takes lanes 10 to 20.
					int firstLane = Math.Max(0, (int)Math.Floor(tile.ExtentIS.Top));
					int lastLane = Math.Min(numRows - 1, (int)Math.Floor(tile.ExtentIS.Bottom));
					foreach (var rowGeom in rowGeoms) {
						// Rows no longer visible map to -1 and are skipped.
						int lane = this.Table.Rows.GetVisibleIndex(rowGeom.rowId) ?? -1;
						if (lane < firstLane || lane > lastLane) continue;
						// Lane tops are moved into tile space by the tile's RS-to-TS offset.
						int startYTS = laneTopRS(lane) + tile.RSToTSOffset.Y;
						lanes.Add(new GanttControlGeometry.LaneGeometry(startYTS, startYTS + laneHeightRS, shadingFor(rowGeom.laneShadingProfileIdx)));
					}
					// Sorted by top so the gaps between lanes can be filled; the gaps get the
					// shading of profile -1.
					lanes.Sort((a, b) => a.StartYTS.CompareTo(b.StartYTS));
					GanttControlGeometry.fillLaneGaps(lanes, tile.TileHeight, shadingFor(-1));
				}
			}

			// Bars first, so that a link to a row of the region can find that row's bars.
			this.regionBarExtentsRS.Clear();
			// Rows read from the repository but not visible in the table get no bars, arrows or
			// labels.
			foreach (var rowGeom in rowGeoms) {
				int? lane = this.Table.Rows.GetVisibleIndex(rowGeom.rowId);
				if (!lane.HasValue) continue;
				int topRS = laneTopRS(lane.Value);
				int centerYRS = topRS + laneHeightRS / 2;
				// Only the band's Top and Height are used; its X and width stay 0.
				var barBandRS = new IntRect(0, topRS + barMarginRS, 0, barHeightRS);
				// Stays at int.MinValue when the row has no bars, which suppresses its label.
				int labelXRS = int.MinValue;
				bool isPathRow = this.pathInfoRowIdsBuffer.Contains(rowGeom.rowId);

				if (request.ShowDebug) {
					string rowIdText = rowGeom.rowId.ToString();
					// Debug mode writes the row id at the left of each tile the row crosses.
					foreach (TileGeometry geom in this.getCollidedGeomsHorizontalRegionRS(request, new IntInterval(topRS, topRS + laneHeightRS - 1))) {
						geom.DebugTexts.Add((new IntPoint(geom.ExtentRS.Value.Left + 2, topRS + 2), rowIdText));
					}
				}

				// Arrow backgrounds come first in Rects, so the row's bars are drawn over them. A
				// path row's lie under links and labels as well, in ArrowBackgroundRects.
				foreach (var arrow in rowGeom.arrows) {
					int x1 = xRS(arrow.startXIS);
					int x2 = xRS(arrow.finishXIS);
					// With a 40-pixel row starting at 400, Top puts the arrow at 410, Bottom at
					// 430 and the default at the centre, 420.
					int y = arrow.alignment switch {
						ArrowAlignment.Top => topRS + laneHeightRS / 4,
						ArrowAlignment.Bottom => topRS + 3 * laneHeightRS / 4,
						_ => centerYRS,
					};
					// An empty style interval stays empty; otherwise both ends are converted to
					// RS.
					IntInterval styleIntervalRS = arrow.styleIntervalXIS.IsEmpty
							? IntInterval.Empty
							: new IntInterval(xRS(arrow.styleIntervalXIS.Start), xRS(arrow.styleIntervalXIS.Finish));
					// The arrow points right when it finishes at or after its start, and is Medium
					// opacity when dimmed.
					var arrowGeom = new ArrowGeometry(
							arrow.arrowId, x1, x2, y, styleIntervalRS, arrow.style, arrow.finishXIS >= arrow.startXIS,
							arrow.isDimmed ? ArrowOpactity.Medium : ArrowOpactity.Full);
					// The arrow goes into every tile its bounding box touches, so hit tests find
					// it from any of those tiles.
					foreach (TileGeometry geom in this.GetCollidingTilesRectRS(request, arrowGeom.BoundingBoxRS)) {
						geom.Arrows.Add(arrowGeom);
					}
					// Spans both ends inclusive across the bar band; x1 = 120, x2 = 80 gives a
					// rectangle from 80 that is 41 pixels wide.
					var backgroundRS = new IntRect(Math.Min(x1, x2), barBandRS.Top, Math.Abs(x2 - x1) + 1, barBandRS.Height);
					// Red, gold and gray arrows get a filled background; blue and purple get a
					// dotted outline instead; other styles get neither.
					int? backgroundColor = arrow.style switch {
						ArrowStyle.Red => RedArrowBackground,
						ArrowStyle.Gold => GoldArrowBackground,
						ArrowStyle.Gray => GrayArrowBackground,
						_ => null,
					};
					int? borderColor = arrow.style switch {
						ArrowStyle.Blue => BlueArrowDottedBorder,
						ArrowStyle.Purple => PurpleArrowDottedBorder,
						_ => null,
					};
					if (backgroundColor.HasValue) {
						foreach (TileGeometry geom in this.GetCollidingTilesRectRS(request, backgroundRS)) {
							(isPathRow ? geom.ArrowBackgroundRects : geom.Rects).Add((backgroundRS, backgroundColor.Value));
						}
					}
					if (borderColor.HasValue) {
						foreach (TileGeometry geom in this.GetCollidingTilesRectRS(request, backgroundRS)) {
							geom.ArrowDottedBackgroundRects.Add((backgroundRS, borderColor.Value));
						}
					}
				}

				// Bars run after the arrows of the same row, so their Rects entries come later and
				// draw over the arrow backgrounds.
				foreach (var bar in rowGeom.bars) {
					int x1 = xRS(bar.startXIS);
					int x2 = xRS(bar.finishXIS);
					// The label follows the right end of the rightmost bar.
					labelXRS = Math.Max(labelXRS, x2);
					var centerRS = new Point(x1, centerYRS);
					// The diamond and anchor paths are 23 pixels high, centred on the point. markRS
					// finds the tiles they touch, with a pixel to spare; rectRS, the bar or mark
					// itself, is what links to the row end at.
					var markRS = new IntRect(x1 - 12, centerYRS - 12, 25, 25);
					// A plain bar is at least 1 pixel wide; a mark's rectangle is the 23-pixel
					// square centred on its point.
					var rectRS = bar.barType == BarType2.Bar
							? new IntRect(x1, barBandRS.Top, Math.Max(1, x2 - x1), barBandRS.Height)
							: new IntRect(x1 - 11, centerYRS - 11, 23, 23);
					// Each row's entry grows to cover all its bars and marks.
					this.regionBarExtentsRS[rowGeom.rowId] = this.regionBarExtentsRS.TryGetValue(rowGeom.rowId, out IntRect barsRS)
							? barsRS.ExpandToCover(rectRS)
							: rectRS;
					switch (bar.barType) {
					case BarType2.Bar:
						// Forecast parts ignore transparency; actual parts choose between opaque
						// and transparent colours, and each of the three has an alternate colour.
						bool alternate = bar.colorScheme == ColorScheme.AlternateColors;
						int color = !bar.isActual
								? (alternate ? ForecastPartAlternateBackground : ForecastPartBackground)
								: bar.isTransparent
										? (alternate ? ActualPartTransparentAlternateBackground : ActualPartTransparentBackground)
										: (alternate ? ActualPartAlternateBackground : ActualPartBackground);
						foreach (TileGeometry geom in this.GetCollidingTilesRectRS(request, rectRS)) {
							geom.Rects.Add((rectRS, color));
						}
						break;
					case BarType2.LeftDiamond:
						// Actual diamonds carry their colour; forecast diamonds are listed without
						// one and drawn with the fixed forecast brush.
						int diamondColor = bar.colorScheme == ColorScheme.AlternateColors ? ActualPartAlternateBackground : ActualPartBackground;
						foreach (TileGeometry geom in this.GetCollidingTilesRectRS(request, markRS)) {
							if (bar.isActual) geom.ActualDiamonds.Add((centerRS, diamondColor));
							else geom.ForecastDiamonds.Add(centerRS);
						}
						break;
					case BarType2.Anchor:
						foreach (TileGeometry geom in this.GetCollidingTilesRectRS(request, markRS)) {
							(bar.isActual ? geom.ActualAnchors : geom.ForecastAnchors).Add(centerRS);
						}
						break;
					}
				}

				if (!string.IsNullOrEmpty(rowGeom.label) && labelXRS != int.MinValue) {
					// The label is anchored at the bar's right end on the row centre; drawTile
					// offsets the text from there.
					var labelPosRS = new IntPoint(labelXRS, centerYRS);
					// Wide enough for a typical label, which is drawn from 5 pixels right of the bar.
					foreach (TileGeometry geom in this.GetCollidingTilesRectRS(request, new IntRect(labelXRS, centerYRS - 10, 400, 20))) {
						geom.Labels.Add((labelPosRS, rowGeom.label));
					}
				}
			}

			// A link runs along its row from fromX to toX, then down or up to the edge of the
			// target's bars (of its bar band when they lie outside the region), where its
			// arrowhead is. A link to a row that is not shown ends in an ellipsis instead: a
			// vertical one when the row is folded under a collapsed row, a horizontal one, pointing
			// the link's way, when the row is left out of the table.
			foreach (var rowGeom in rowGeoms) {
				// Links start only from rows that are visible in the table.
				int? lane = this.Table.Rows.GetVisibleIndex(rowGeom.rowId);
				if (!lane.HasValue) continue;
				int centerYRS = laneTopRS(lane.Value) + laneHeightRS / 2;
				foreach (var link in rowGeom.links) {
					int? toLane = this.Table.Rows.GetVisibleIndex(link.toRowId);
					// A link to a row in the same lane is skipped.
					if (toLane == lane) continue;
					LineStyle lineStyle = link.style switch {
						LinkStyle2.DarkSolid => LineStyle.SolidPrimary,
						LinkStyle2.Solid => LineStyle.SolidSecondary,
						_ => LineStyle.Broken,
					};
					var p1 = new IntPoint(xRS(link.fromXIS), centerYRS);
					var p2 = new IntPoint(xRS(link.toXIS), centerYRS);
					// The horizontal part goes into every tile crossing the source row's centre
					// line, chosen by Y alone.
					foreach (TileGeometry geom in this.getCollidedGeomsHorizontalRegionRS(request, new IntInterval(p1.Y, p1.Y))) {
						geom.HorizontalLines(lineStyle).Add((p1, p2));
					}
					if (!toLane.HasValue) {
						// A target that is in the table but not visible is folded under a
						// collapsed row and gets a vertical ellipsis. A target missing from the
						// table gets a horizontal one, moved 12 pixels left for a leftward link so
						// its 12-pixel dots end at the link's end.
						bool isFolded = this.Table.Rows.HasId(link.toRowId);
						IntPoint ellipsisRS = isFolded || p2.X >= p1.X ? p2 : p2 - new IntVector(12, 0);
						foreach (TileGeometry geom in this.GetCollidingTilesRectRS(request, new IntRect(ellipsisRS.X - 1, ellipsisRS.Y - 1, 15, 15))) {
							(isFolded ? geom.VerticalEllipses : geom.HorizontalEllipses).Add(ellipsisRS);
						}
						continue;
					}
					// Going down, the tip sits one pixel above the target's bars; going up, it
					// sits at their bottom. With row top 440, margin 8 and bar height 24, a target
					// without bars in the region gives 447 down and 472 up.
					bool isDown = toLane.Value > lane.Value;
					int toTopRS = laneTopRS(toLane.Value);
					int tipYRS = this.regionBarExtentsRS.TryGetValue(link.toRowId, out IntRect toBarsRS)
							? (isDown ? toBarsRS.Top - 1 : toBarsRS.Bottom)
							: (isDown ? toTopRS + barMarginRS - 1 : toTopRS + barMarginRS + barHeightRS);
					var tip = new IntPoint(p2.X, tipYRS);
					// The vertical part and both arrowhead halves go into every tile within 4
					// pixels of the link's X.
					foreach (TileGeometry geom in this.getCollidedGeomsVerticalRegionRS(request, new IntInterval(p2.X - 4, p2.X + 4))) {
						geom.VerticalLines(lineStyle).Add((p2, tip));
						(isDown ? geom.DownLeftArrowHeads : geom.UpLeftArrowHeads).Add((tip, lineStyle == LineStyle.SolidPrimary));
						(isDown ? geom.DownRightArrowHeads : geom.UpRightArrowHeads).Add((tip, lineStyle == LineStyle.SolidPrimary));
					}
				}
			}

			// Tiles are drawn only after all rows are processed, since one row's bars, arrows and
			// links land in many tiles.
			foreach (var tileRow in request.TileRows) {
				foreach (var gridTile in tileRow.Tiles) {
					this.drawTile(gridTile, this.tileGeometryByTileId[gridTile.Tile.Resources.Id], ISToRS, request.ShowDebug);
				}
			}
		}

		/// <summary>
		/// Passed to fillTileWithStripedLanes with every tile it draws.
		/// </summary>
		private readonly Dictionary<int, (int firstColor, int secondColor)> laneShadingCache = new();

		private readonly Dictionary<int, SolidBrush> brushCache = new();
		/// <summary>
		/// One brush per ARGB value, created on first use and kept for the control's life.
		/// </summary>
		private SolidBrush getSolidBrush(int color) {
			if (this.brushCache.TryGetValue(color, out SolidBrush brush)) {
				return brush;
			} else {
				SolidBrush newBrush = new SolidBrush(Color.FromArgb(color));
				this.brushCache.Add(color, newBrush);
				return newBrush;
			}
		}

		/// <summary>
		/// Tile geometry is stored in RS and shifted by RSToTSOffset into tile pixels. The drawing
		/// order is the stacking order: lane stripes, path rows' arrow backgrounds, texts, instant
		/// lines, dotted and secondary lines, uncut arrowheads, primary lines, cut arrowheads,
		/// bars, ellipses, dotted borders, diamonds, anchors, and dependency arrows last.
		/// </summary>
		private void drawTile(TiledRenderControl.GridRenderTile gridTile, TileGeometry geom, Matrix ISToRS, bool showDebug) {
			// Draws one tile from its geometry; each RS position is shifted by tileOrigin into the
			// tile's pixels.
			var renderTile = gridTile.Tile;
			var writeableBitmapRef = renderTile.Resources.WriteableBitmapRef;
			var g = renderTile.Resources.Graphics;
			IntVector tileOrigin = renderTile.RSToTSOffset;
			// Every lane's shading geometry gets the shaded-region colours before the stripes are
			// drawn.
			foreach (var lane in geom.Lanes) {
				lane.ShadingGeometry.ActualShadedRegionColor = ActualShadedRegionColor;
				lane.ShadingGeometry.ForecastShadedRegionColor = ForecastShadedRegionColor;
			}
			GanttControlRendering.fillTileWithStripedLanes(
					gridTile,
					geom.Lanes,
					IntInterval.Empty,
					ISToRS,
					this.laneShadingCache
			);

			foreach ((IntRect rect, int color) in geom.ArrowBackgroundRects) {
				IntRect rect1 = rect + tileOrigin;
				g.FillRectangle(this.getSolidBrush(color), rect1.ToSdRect());
			}

			foreach ((IntPoint posRS, string text) in geom.DebugTexts) {
				g.DrawString(text, this.debugFont, System.Drawing.Brushes.Purple, (posRS + tileOrigin).ToPointF());
			}

			foreach ((IntPoint posRS, string text) in geom.Labels) {
				// Labels start 5 pixels right of the bar end and 9 pixels above the centre line.
				g.DrawString(text, this.labelFont, System.Drawing.Brushes.Black, (posRS + tileOrigin + new IntVector(5, -9)).ToPointF());
			}

			if (geom.PreviousInstant != null) {
				// The dashed previous-instant line is drawn 1 pixel right of its X, down the
				// tile's full height.
				int xTile = (int)geom.PreviousInstant + tileOrigin.X + 1;
				g.DrawLine(this.prevInstantPen, xTile, 0f, xTile, writeableBitmapRef.PixelHeight - 1);
			}

			if (geom.CurrentInstant != null) {
				// The current-instant line is drawn straight into the bitmap, down the tile's full
				// height, in CurrentInstantGold.
				writeableBitmapRef.DrawVerticalLine(
								0, writeableBitmapRef.PixelHeight - 1,
								(int)geom.CurrentInstant + tileOrigin.X, GanttControl2.CurrentInstantGold, 2
				);
			}

			// Dotted links are drawn with the same dot settings for both directions; the helpers
			// also receive the tile's origin on the line's axis.
			foreach ((IntPoint p1, IntPoint p2) in geom.BrokenHorizontalLines) {
				GanttControlRendering.drawDottedHorizontalLine(
						writeableBitmapRef, p1.X + tileOrigin.X, p2.X + tileOrigin.X, p1.Y + tileOrigin.Y, GanttControl2.ArrowDottedLineColor, 2, 2, tileOrigin.X
				);
			}

			foreach ((IntPoint p1, IntPoint p2) in geom.BrokenVerticalLines) {
				GanttControlRendering.drawDottedVerticalLine(
						writeableBitmapRef, p1.Y + tileOrigin.Y, p2.Y + tileOrigin.Y, p1.X + tileOrigin.X, GanttControl2.ArrowDottedLineColor, 2, 2, tileOrigin.Y
				);
			}

			foreach ((IntPoint p1, IntPoint p2) in geom.SecondaryVerticalLines) {
				writeableBitmapRef.DrawVerticalLine(
						p1.Y + tileOrigin.Y,
						p2.Y + tileOrigin.Y,
						p1.X + tileOrigin.X,
						GanttControl2.ArrowSecondaryLineColor
				);
			}

			foreach ((IntPoint p1, IntPoint p2) in geom.SecondaryHorizontalLines) {
				writeableBitmapRef.DrawHorizontalLine(p1.X + tileOrigin.X, p2.X + tileOrigin.X, p1.Y + tileOrigin.Y, GanttControl2.ArrowSecondaryLineColor);
			}

			// Heads of links other than SolidPrimary go in the secondary colour before the primary
			// lines, so those lines draw over them.
			foreach ((IntPoint p, bool cut) in geom.DownLeftArrowHeads) {
				if (!cut) {
					IntPoint p1 = p + tileOrigin;
					writeableBitmapRef.DrawDownLeftArrowhead(
							p1.X, p1.Y, ArrowheadNumRows, GanttControl2.SecondaryArrowheadColor
					);
				}
			}

			foreach ((IntPoint p, bool cut) in geom.DownRightArrowHeads) {
				if (!cut) {
					IntPoint p1 = p + tileOrigin;
					writeableBitmapRef.DrawDownRightArrowhead(
							p1.X, p1.Y, ArrowheadNumRows, GanttControl2.SecondaryArrowheadColor
					);
				}
			}

			foreach ((IntPoint p, bool cut) in geom.UpLeftArrowHeads) {
				if (!cut) {
					IntPoint p1 = p + tileOrigin;
					writeableBitmapRef.DrawUpLeftArrowhead(
							p1.X, p1.Y, ArrowheadNumRows, GanttControl2.SecondaryArrowheadColor
					);
				}
			}

			foreach ((IntPoint p, bool cut) in geom.UpRightArrowHeads) {
				if (!cut) {
					IntPoint p1 = p + tileOrigin;
					writeableBitmapRef.DrawUpRightArrowhead(
							p1.X, p1.Y, ArrowheadNumRows, GanttControl2.SecondaryArrowheadColor
					);
				}
			}

			// Primary lines are drawn after the secondary lines and heads, and so lie on top of
			// them.
			foreach ((IntPoint p1, IntPoint p2) in geom.PrimaryVerticalLines) {
				writeableBitmapRef.DrawVerticalLine(
						p1.Y + tileOrigin.Y,
						p2.Y + tileOrigin.Y,
						p1.X + tileOrigin.X,
						GanttControl2.ArrowPrimaryLineColor
				);
			}

			foreach ((IntPoint p1, IntPoint p2) in geom.PrimaryHorizontalLines) {
				writeableBitmapRef.DrawHorizontalLine(p1.X + tileOrigin.X, p2.X + tileOrigin.X, p1.Y + tileOrigin.Y, GanttControl2.ArrowPrimaryLineColor);
			}

			// A vertical ellipsis runs 12 pixels down from its point.
			foreach (IntPoint p in geom.VerticalEllipses) {
				IntPoint p1 = p + tileOrigin;
				g.DrawLine(this.ellipsisPen, p1.ToPointF(), (p1 + new IntVector(0, 12)).ToPointF());
			}

			// Heads of SolidPrimary links go after the primary lines, in ArrowheadColor, so the
			// lines don't cross them.
			foreach ((IntPoint p, bool cut) in geom.DownLeftArrowHeads) {
				if (cut) {
					IntPoint p1 = p + tileOrigin;
					writeableBitmapRef.DrawDownLeftArrowhead(
							p1.X, p1.Y, ArrowheadNumRows, GanttControl2.ArrowheadColor
					);
				}
			}

			foreach ((IntPoint p, bool cut) in geom.DownRightArrowHeads) {
				if (cut) {
					IntPoint p1 = p + tileOrigin;
					writeableBitmapRef.DrawDownRightArrowhead(
							p1.X, p1.Y, ArrowheadNumRows, GanttControl2.ArrowheadColor
					);
				}
			}

			foreach ((IntPoint p, bool cut) in geom.UpLeftArrowHeads) {
				if (cut) {
					IntPoint p1 = p + tileOrigin;
					writeableBitmapRef.DrawUpLeftArrowhead(
							p1.X, p1.Y, ArrowheadNumRows, GanttControl2.ArrowheadColor
					);
				}
			}

			foreach ((IntPoint p, bool cut) in geom.UpRightArrowHeads) {
				if (cut) {
					IntPoint p1 = p + tileOrigin;
					writeableBitmapRef.DrawUpRightArrowhead(
							p1.X, p1.Y, ArrowheadNumRows, GanttControl2.ArrowheadColor
					);
				}
			}

			// Bars and non-path arrow backgrounds are filled after all link lines, so a link
			// passing behind a bar is hidden.
			foreach ((IntRect rect, int color) in geom.Rects) {
				IntRect rect1 = rect + tileOrigin;
				g.FillRectangle(this.getSolidBrush(color), rect1.ToSdRect());
			}

			// A horizontal ellipsis runs 12 pixels right from its point, one pixel lower.
			foreach (IntPoint p in geom.HorizontalEllipses) {
				IntPoint p1 = p + tileOrigin;
				g.DrawLine(this.ellipsisPen, (p1 + new IntVector(0, 1)).ToPointF(), (p1 + new IntVector(12, 1)).ToPointF());
			}

			// The outline has top, right and bottom edges only.
			foreach ((IntRect rect, int color) in geom.ArrowDottedBackgroundRects) {
				IntRect rect1 = rect + tileOrigin;
				GanttControlRendering.drawDottedHorizontalLine(writeableBitmapRef, rect1.Left, rect1.Right, rect1.Top, color, 4, 3, tileOrigin.X);
				GanttControlRendering.drawDottedVerticalLine(writeableBitmapRef, rect1.Top, rect1.Bottom, rect1.Right, color, 4, 3, tileOrigin.Y);
				GanttControlRendering.drawDottedHorizontalLine(writeableBitmapRef, rect1.Left, rect1.Right, rect1.Bottom, color, 4, 3, tileOrigin.X);
			}

			// Each shape is filled at the Graphics origin moved to its point, and the transform is
			// reset before the next one.
			foreach ((Point posRS, int color) in geom.ActualDiamonds) {
				Point pos1 = posRS + tileOrigin.ToVector();
				g.TranslateTransform((float)pos1.X, (float)pos1.Y);
				g.FillPath(this.getSolidBrush(color), this.diamondPath);
				g.ResetTransform();
			}

			foreach (Point posRS in geom.ActualAnchors) {
				Point pos1 = posRS + tileOrigin.ToVector();
				g.TranslateTransform((float)pos1.X, (float)pos1.Y);
				g.FillPath(this.actualAnchorBrush, this.anchorPath);
				g.ResetTransform();
			}

			foreach (Point posRS in geom.ForecastDiamonds) {
				Point pos1 = posRS + tileOrigin.ToVector();
				g.TranslateTransform((float)pos1.X, (float)pos1.Y);
				g.FillPath(this.forecastPartBackgroundBrush, this.diamondPath);
				g.ResetTransform();
			}

			foreach (Point posRS in geom.ForecastAnchors) {
				Point pos1 = posRS + tileOrigin.ToVector();
				g.TranslateTransform((float)pos1.X, (float)pos1.Y);
				g.FillPath(this.forecastAnchorBrush, this.anchorPath);
				g.ResetTransform();
			}

			// Arrows are drawn last, over everything else in the tile.
			foreach (ArrowGeometry arrow in geom.Arrows) {
				// Arrows below Full opacity stop their shaft 8 pixels short of the head and use
				// the dim gray for unstyled parts.
				bool showHighlight = arrow.Opacity != ArrowOpactity.Full;
				(Brush headBrush, Pen headPen) = arrow.Style switch {
					ArrowStyle.Gray => arrow.Opacity switch {
							ArrowOpactity.Low => (this.grayArrowVeryDimBrush, this.grayArrowVeryDimPen),
							ArrowOpactity.Medium => (this.grayArrowMediumDimBrush, this.grayArrowMediumDimPen),
							_ => (this.grayArrowBrush, this.grayArrowPen)
					},
					ArrowStyle.Red => arrow.Opacity switch {
							ArrowOpactity.Low => (this.redArrowVeryDimBrush, this.redArrowVeryDimPen),
							ArrowOpactity.Medium => (this.redArrowMediumDimBrush, this.redArrowMediumDimPen),
							_ => (this.redArrowBrush, this.redArrowPen)
					},
					ArrowStyle.Blue => arrow.Opacity switch {
							ArrowOpactity.Low => (this.blueArrowVeryDimBrush, this.blueArrowVeryDimPen),
							ArrowOpactity.Medium => (this.blueArrowMediumDimBrush, this.blueArrowMediumDimPen),
							_ => (this.blueArrowBrush, this.blueArrowPen)
					},
					ArrowStyle.Gold => arrow.Opacity switch {
							ArrowOpactity.Low => (this.goldArrowVeryDimBrush, this.goldArrowVeryDimPen),
							ArrowOpactity.Medium => (this.goldArrowMediumDimBrush, this.goldArrowMediumDimPen),
							_ => (this.goldArrowBrush, this.goldArrowPen)
					},
					ArrowStyle.Purple => arrow.Opacity switch {
							ArrowOpactity.Low => (this.purpleArrowVeryDimBrush, this.purpleArrowVeryDimPen),
							ArrowOpactity.Medium => (this.purpleArrowMediumDimBrush, this.purpleArrowMediumDimPen),
							_ => (this.purpleArrowBrush, this.purpleArrowPen)
					},
					ArrowStyle.Inactive => (this.inactiveArrowBrush, this.inactiveArrowPen),
					_ => throw new InvalidEnumArgumentException(),
				};
				// An arrow pressed and still hovered is drawn shifted by 2 pixels, and the
				// identity transform is restored after it.
				bool drawRearrowTranslation = arrow.ArrowId == this.mouseDownArrowId && arrow.ArrowId == this.hoveredArrowId;
				if (drawRearrowTranslation) g.Transform = this.arrowClickTranslation;
				if (arrow.PointsRight) {
					// The hovered arrow gets a 6-pixel pale line and a larger pale glyph under its
					// own shaft and head.
					if (arrow.ArrowId == this.hoveredArrowId) {
						g.DrawLine(this.highlightArrowPen, (arrow.LineStartRS + tileOrigin).ToPointF(-1, 0), (arrow.LineFinishRS + tileOrigin).ToPointF(-1, 0));
						g.DrawString(
							"⮞", this.arrowheadHighlightFont, this.highlightArrowBrush,
							(arrow.ArrowHeadRS.TopLeft + tileOrigin + new IntVector(-12, -10)).ToPointF(0, 0)
						);
					}
					// Inactive arrows stop 9 pixels before the head, and skip the shaft when it is
					// 9 pixels long or less.
					if (arrow.Style == ArrowStyle.Inactive) {
						if (Math.Abs(arrow.LineFinishRS.X - arrow.LineStartRS.X) > 9)
							g.DrawLine(headPen, (arrow.LineStartRS + tileOrigin).ToPointF(), (arrow.LineFinishRS + tileOrigin + new IntVector(-9, 0)).ToPointF());
					} else {
						// Without a style interval the whole shaft takes the style pen, ending 8
						// pixels before the head for dimmed arrows (skipped at 8 or less) and 1
						// pixel before it otherwise.
						if (arrow.StyleIntervalRS.IsEmpty) {
							if (showHighlight) {
								if (Math.Abs(arrow.LineFinishRS.X - arrow.LineStartRS.X) > 8)
									g.DrawLine(headPen, (arrow.LineStartRS + tileOrigin).ToPointF(), (arrow.LineFinishRS + tileOrigin + new IntVector(-8, 0)).ToPointF());
							} else {
								g.DrawLine(headPen, (arrow.LineStartRS + tileOrigin).ToPointF(), (arrow.LineFinishRS + tileOrigin + new IntVector(-1, 0)).ToPointF());
							}
						} else {
							if (showHighlight) {
								// For a dimmed arrow, both interval ends are capped 8 pixels
								// before the head. With a shaft from 20 to 100 and interval 50 to
								// 120, gray runs from 20 to 50 and the style colour from 50 to 92.
								if (arrow.LineStartRS.X < arrow.LineFinishRS.X - 8) {
									int styleIntervalStart = Math.Min(arrow.StyleIntervalRS.Start, arrow.LineFinishRS.X - 8);
									int styleIntervalFinish = Math.Min(arrow.StyleIntervalRS.Finish, arrow.LineFinishRS.X - 8);
									g.DrawLine(unstyledGrayDimPen, (arrow.LineStartRS + tileOrigin).ToPointF(), (arrow.LineStartRS.WithX(styleIntervalStart) + tileOrigin).ToPointF());
									g.DrawLine(headPen, (arrow.LineStartRS.WithX(styleIntervalStart) + tileOrigin).ToPointF(), (arrow.LineStartRS.WithX(styleIntervalFinish) + tileOrigin).ToPointF());
								}
							} else {
								// At full opacity the whole shaft is drawn gray first, and the
								// style interval is drawn over it in the style colour.
								g.DrawLine(unstyledGrayPen, (arrow.LineStartRS + tileOrigin).ToPointF(), (arrow.LineFinishRS + tileOrigin + new IntVector(-1, 0)).ToPointF());
								g.DrawLine(headPen, (arrow.LineStartRS.WithX(arrow.StyleIntervalRS.Start) + tileOrigin).ToPointF(), (arrow.LineStartRS.WithX(arrow.StyleIntervalRS.Finish) + tileOrigin).ToPointF());
							}
						}
					}
					// The head glyph is drawn at the head box's top-left, moved 5 pixels left and
					// 4 up.
					g.DrawString("⮞", this.arrowheadFont, headBrush, (arrow.ArrowHeadRS.TopLeft + tileOrigin + new IntVector(-5, -4)).ToPointF(0, 0));
				} else {
					// Same steps as the right-pointing case, mirrored, with the head at the
					// shaft's left end.
					if (arrow.ArrowId == this.hoveredArrowId) {
						g.DrawLine(this.highlightArrowPen, (arrow.LineStartRS + tileOrigin).ToPointF(1, 0), (arrow.LineFinishRS + tileOrigin).ToPointF(1, 0));
						g.DrawString(
							"⮜", this.arrowheadHighlightFont, this.highlightArrowBrush,
							(arrow.ArrowHeadRS.TopLeft + tileOrigin + new IntVector(-11, -10)).ToPointF()
						);
					}
					if (arrow.Style == ArrowStyle.Inactive) {
						if (Math.Abs(arrow.LineFinishRS.X - arrow.LineStartRS.X) > 9)
							g.DrawLine(headPen, (arrow.LineStartRS + tileOrigin).ToPointF(), (arrow.LineFinishRS + tileOrigin + new IntVector(9, 0)).ToPointF());
					} else {
						if (arrow.StyleIntervalRS.IsEmpty) {
							if (showHighlight) {
								if (Math.Abs(arrow.LineFinishRS.X - arrow.LineStartRS.X) > 8)
									g.DrawLine(headPen, (arrow.LineStartRS + tileOrigin).ToPointF(), (arrow.LineFinishRS + tileOrigin + new IntVector(8, 0)).ToPointF());
							} else {
								g.DrawLine(headPen, (arrow.LineStartRS + tileOrigin).ToPointF(), (arrow.LineFinishRS + tileOrigin + new IntVector(1, 0)).ToPointF());
							}
						} else {
							if (showHighlight) {
								// The interval start is kept between 8 pixels right of the head
								// and the shaft start, and the finish is kept at or after the
								// start. With a shaft from 100 to 20 and interval 30 to 70, dim
								// gray runs from 28 to 30 and the style colour from 30 to 70.
								if (arrow.LineStartRS.X > arrow.LineFinishRS.X + 8) {
									int styleIntervalStart = Math.Min(arrow.LineStartRS.X, Math.Max(arrow.StyleIntervalRS.Start, arrow.LineFinishRS.X + 8));
									int styleIntervalFinish = Math.Max(arrow.StyleIntervalRS.Finish, styleIntervalStart);
									g.DrawLine(unstyledGrayDimPen, (arrow.LineFinishRS + tileOrigin + new IntVector(8, 0)).ToPointF(), (arrow.LineStartRS.WithX(styleIntervalStart) + tileOrigin).ToPointF());
									g.DrawLine(headPen, (arrow.LineStartRS.WithX(styleIntervalStart) + tileOrigin).ToPointF(), (arrow.LineStartRS.WithX(styleIntervalFinish) + tileOrigin).ToPointF());
								}
							} else {
								g.DrawLine(unstyledGrayPen, (arrow.LineStartRS + tileOrigin).ToPointF(), (arrow.LineFinishRS + tileOrigin + new IntVector(1, 0)).ToPointF());
								g.DrawLine(headPen, (arrow.LineStartRS.WithX(arrow.StyleIntervalRS.Finish) + tileOrigin).ToPointF(), (arrow.LineStartRS.WithX(arrow.StyleIntervalRS.Start) + tileOrigin).ToPointF());
							}
						}
					}
					g.DrawString("⮜", this.arrowheadFont, headBrush, (arrow.ArrowHeadRS.TopLeft + tileOrigin + new IntVector(-5, -4)).ToPointF());
				}
				if (drawRearrowTranslation) g.Transform = this.identityTransform;
			}

			// Debug overlay: the tile id and its CS position in the centre, the RS and IS value of
			// each edge beside that edge, and a red border.
			if (showDebug) {
				int tileId = renderTile.Resources.Id;
				string tileIdString = tileId.ToString();
				var tileIdStringSize = g.MeasureString(tileIdString, this.debugFont);
				string positionString = $"({renderTile.ExtentCS.Left},{renderTile.ExtentCS.Top})";
				var positionSize = g.MeasureString(positionString, this.debugFont);
				g.DrawString(tileIdString, this.debugFont, System.Drawing.Brushes.Teal, new PointF(0.5f * writeableBitmapRef.PixelWidth - 0.5f * tileIdStringSize.Width, 0.5f * writeableBitmapRef.PixelHeight - tileIdStringSize.Height - 2f));
				g.DrawString(positionString, this.debugFont, System.Drawing.Brushes.Orange, new PointF(0.5f * writeableBitmapRef.PixelWidth - 0.5f * positionSize.Width, 0.5f * writeableBitmapRef.PixelHeight + 2f));
				tileId = renderTile.ExtentRS.Top;
				string topRS = tileId.ToString("N1");
				var topRSSize = g.MeasureString(topRS, this.debugFont);
				string topIS = renderTile.ExtentIS.Top.ToString("N1");
				g.DrawString(topRS, this.debugFont, System.Drawing.Brushes.Purple, new PointF(0.5f * writeableBitmapRef.PixelWidth - topRSSize.Width - 3f, 5));
				g.DrawString(topIS, this.debugFont, System.Drawing.Brushes.Green, new PointF(0.5f * writeableBitmapRef.PixelWidth + 3, 5));
				tileId = renderTile.ExtentRS.Right;
				string rightRS = tileId.ToString("N1");
				var rightRSSize = g.MeasureString(rightRS, this.debugFont);
				string rightIS = renderTile.ExtentIS.Right.ToString("N1");
				var rightISSize = g.MeasureString(rightIS, this.debugFont);
				g.DrawString(rightRS, this.debugFont, System.Drawing.Brushes.Purple, new PointF(writeableBitmapRef.PixelWidth - rightRSSize.Width - 5f, 0.5f * writeableBitmapRef.PixelHeight - rightRSSize.Height - 2));
				g.DrawString(rightIS, this.debugFont, System.Drawing.Brushes.Green, new PointF(writeableBitmapRef.PixelWidth - rightISSize.Width - 5f, 0.5f * writeableBitmapRef.PixelHeight + 2));
				tileId = renderTile.ExtentRS.Bottom;
				string bottomRS = tileId.ToString("N1");
				var bottomRSSize = g.MeasureString(bottomRS, this.debugFont);
				string bottomIS = renderTile.ExtentIS.Bottom.ToString("N1");
				var bottomISSize = g.MeasureString(bottomIS, this.debugFont);
				g.DrawString(bottomRS, this.debugFont, System.Drawing.Brushes.Purple, new PointF(0.5f * writeableBitmapRef.PixelWidth - bottomRSSize.Width - 3f, writeableBitmapRef.PixelHeight - bottomRSSize.Height - 5));
				g.DrawString(bottomIS, this.debugFont, System.Drawing.Brushes.Green, new PointF(0.5f * writeableBitmapRef.PixelWidth + 3, writeableBitmapRef.PixelHeight - bottomISSize.Height - 5));
				tileId = renderTile.ExtentRS.Left;
				string leftRS = tileId.ToString("N1");
				var leftRSSize = g.MeasureString(leftRS, this.debugFont);
				string leftIS = renderTile.ExtentIS.Left.ToString("N1");
				g.DrawString(leftRS, this.debugFont, System.Drawing.Brushes.Purple, new PointF(5f, 0.5f * writeableBitmapRef.PixelHeight - leftRSSize.Height - 2f));
				g.DrawString(leftIS, this.debugFont, System.Drawing.Brushes.Green, new PointF(5f, 0.5f * writeableBitmapRef.PixelHeight + 2));
				g.DrawRectangle(this.redDebugPen, 0f, 0f, writeableBitmapRef.PixelWidth - 1f, writeableBitmapRef.PixelHeight - 1f);
			}
		}

		/// <summary>
		/// Toggles the row item that contains the clicked button. Alt applies it to all nodes,
		/// otherwise Shift to related trees, otherwise only that item; Ctrl makes the depth
		/// unlimited, otherwise it is 0.
		/// </summary>
		private void ExpandCollapseButtonClick(object sender, RoutedEventArgs e) {
			FrameworkElement parent = (FrameworkElement)sender;
			// Climbs logical parents, or templated parents when there is none, until it reaches an
			// item. The button must sit inside one, or the climb reaches null and throws.
			while (! (parent is ISuperListBoxItem)) {
				parent = (FrameworkElement)(parent.Parent ?? parent.TemplatedParent);
			}
			ISuperListBoxItem superListBoxItem = (ISuperListBoxItem)parent;
			SuperListBoxExpandCollapseTargets targets = (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) ? SuperListBoxExpandCollapseTargets.AllNodes
					: (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) ? SuperListBoxExpandCollapseTargets.RelatedTrees
					: SuperListBoxExpandCollapseTargets.OnlySelf;
			int depth = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) ? int.MaxValue : 0;
			if (superListBoxItem.IsCollapsed) {
				superListBoxItem.Expand(targets, depth);
			} else {
				superListBoxItem.Collapse(targets, depth);
			}
		}
	}
}
