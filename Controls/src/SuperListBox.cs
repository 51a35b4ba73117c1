using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Controls;

/// <summary>
/// A list of rows with ids, shown as a tree: a row whose parent row is in the list sits under it
/// and hides with it when the parent is collapsed. Every row is RowHeight tall. Row space (RS) is
/// the y of the rows laid end to end from 0; screen space (SS) is y within this panel, so SS = RS -
/// ViewportTopY. Only the rows inside the viewport are realized as children; a dynamic data
/// context source is told as rows come on screen and go off it.
/// </summary>
public class SuperListBox : Panel {
	public const double RowHeight = 40;

	public static readonly DependencyProperty mouseOverRowIdProperty = DependencyProperty.Register(
			"MouseOverRowId", typeof(int?), typeof(SuperListBox), new PropertyMetadata(null));

	/// <summary>All rows in the order they were added.</summary>
	private readonly List<SuperListBoxItem> items = new();
	private readonly Dictionary<int, SuperListBoxItem> itemsById = new();
	private readonly List<SuperListBoxItem> roots = new();
	/// <summary>The shown rows, top to bottom.</summary>
	private readonly List<SuperListBoxItem> shown = new();
	private readonly Dictionary<int, int> shownIndexById = new();
	private readonly List<SuperListBoxItem> realized = new();
	private bool isStructureDirty;

	public SuperListBox() {
		this.Background = Brushes.Transparent;
		this.ClipToBounds = true;
		this.Focusable = true;
	}

	public event Action<int?, SuperListBoxInteractionSource> SelectionChanged;
	/// <summary>Raised with the new ItemSetId whenever rows are added or cleared.</summary>
	public event Action<long> ItemSetChanged;
	public event Action<double> ViewportTopYChanged;
	internal event Action<SuperListBoxItemExpandedOrCollapsedByUserArgs> ItemsExpandedOrCollapsedByUser;
	/// <summary>Rows that came on screen, after their data contexts were set.</summary>
	internal Action<IReadOnlyList<SuperListBoxItem>> RowsRealized;
	internal Brush OddRowZoneBackground;

	public int? MouseOverRowId {
		get => (int?)this.GetValue(mouseOverRowIdProperty);
		private set => this.SetValue(mouseOverRowIdProperty, value);
	}
	/// <summary>While set, MouseOverRowId follows the row under the pointer.</summary>
	public bool TrackMouseOverRowId { get; set; }
	public ISuperListBoxDynamicDataContextSource DynamicDataContextSource { get; set; }

	public long ItemSetId { get; private set; }
	public int Count => this.items.Count;
	public int? SelectedId { get; private set; }
	public double ViewportTopY { get; private set; }

	public int NumVisible {
		get {
			this.ensureStructure();
			return this.shown.Count;
		}
	}
	public double ContentHeight => this.NumVisible * RowHeight;

	internal IReadOnlyList<SuperListBoxItem> RealizedItems => this.realized;

	public void Clear() {
		this.hide(this.realized.ToList());
		this.items.Clear();
		this.itemsById.Clear();
		this.isStructureDirty = true;
		this.MouseOverRowId = null;
		this.SetViewportTopY(0, false);
		this.onItemSetChanged();
		if (this.SelectedId.HasValue) {
			this.SelectedId = null;
			this.SelectionChanged?.Invoke(null, SuperListBoxInteractionSource.Code);
		}
	}

	/// <summary>
	/// Ids must be new to the list. A parent id that is not in the list makes the row a top row.
	/// </summary>
	public void AddRange(IEnumerable<SuperListBoxItem> newItems) {
		int? idToSelect = null;
		foreach (SuperListBoxItem item in newItems) {
			if (this.itemsById.ContainsKey(item.id)) {
				throw new ArgumentException($"row {item.id} is already in the list");
			}
			item.owner = this;
			this.items.Add(item);
			this.itemsById.Add(item.id, item);
			if (item.isInitiallySelected) idToSelect = item.id;
		}
		this.isStructureDirty = true;
		this.onItemSetChanged();
		if (idToSelect.HasValue) {
			this.selectCore(idToSelect, SuperListBoxSelectionOffsetMode.None, SuperListBoxInteractionSource.Code);
		}
	}

	/// <summary>
	/// An id that is not in the list clears the selection. backFocusSelf gives the keyboard focus to
	/// the list afterwards.
	/// </summary>
	public void Select(int? id, SuperListBoxSelectionOffsetMode mode, bool backFocusSelf) {
		this.selectCore(id, mode, SuperListBoxInteractionSource.Code);
		if (backFocusSelf) this.Focus();
	}

	/// <summary>
	/// The top is kept between 0 and the last position that still fills the viewport. With
	/// ensureFullRowIsVisible it is first rounded to a row boundary, so the top row is whole.
	/// </summary>
	public void SetViewportTopY(double topY, bool ensureFullRowIsVisible) {
		if (ensureFullRowIsVisible) topY = Math.Round(topY / RowHeight) * RowHeight;
		double max = Math.Max(0, this.ContentHeight - this.ActualHeight);
		topY = Math.Max(0, Math.Min(max, topY));
		if (topY == this.ViewportTopY) return;
		this.ViewportTopY = topY;
		this.InvalidateMeasure();
		this.InvalidateArrange();
		this.InvalidateVisual();
		this.ViewportTopYChanged?.Invoke(topY);
	}

	public bool HasId(int id) => this.itemsById.ContainsKey(id);

	public int? GetIdAtYRS(double y) {
		this.ensureStructure();
		if (y < 0) return null;
		double index = Math.Floor(y / RowHeight);
		return index < this.shown.Count ? this.shown[(int)index].id : null;
	}

	public int? GetIdAtYSS(double y) => this.GetIdAtYRS(y + this.ViewportTopY);

	public int? GetVisibleIndex(int id) {
		this.ensureStructure();
		return this.shownIndexById.TryGetValue(id, out int index) ? index : null;
	}

	public int GetIdByVisibleIndex(int visibleIndex) {
		this.ensureStructure();
		return this.shown[visibleIndex].id;
	}

	/// <summary>
	/// The row's top and bottom in RS; a row that is not shown gives the empty interval
	/// (double.MaxValue, double.MinValue).
	/// </summary>
	public (double Start, double Finish) GetRowExtentY(int id) {
		int? index = this.GetVisibleIndex(id);
		return index.HasValue
				? (index.Value * RowHeight, (index.Value + 1) * RowHeight)
				: (double.MaxValue, double.MinValue);
	}

	/// <summary>
	/// Whether the row is shown: not filtered out and not under a collapsed row.
	/// </summary>
	public bool GetIsVisible(int id) => this.GetVisibleIndex(id).HasValue;

	/// <summary>
	/// Makes the given rows the collapsed ones: those in the set collapse, all others expand.
	/// refresh lays the rows out again at once.
	/// </summary>
	public void Collapse(HashSet<int> collapsedIds, bool refresh) {
		foreach (SuperListBoxItem item in this.items) {
			item.SetCollapsed(collapsedIds.Contains(item.id));
		}
		this.onStructureChanged(refresh);
	}

	public void CollectAllCollapsedRowIds(ICollection<int> coll) {
		foreach (SuperListBoxItem item in this.items) {
			if (item.IsCollapsed) coll.Add(item.id);
		}
	}

	/// <summary>Shows only the given rows (and hides every other row).</summary>
	public void FilterIn(IEnumerable<int> ids, bool refresh) {
		var set = new HashSet<int>(ids);
		foreach (SuperListBoxItem item in this.items) item.isFilteredOut = !set.Contains(item.id);
		this.onStructureChanged(refresh);
	}

	/// <summary>Hides only the given rows (and shows every other row).</summary>
	public void FilterOut(IEnumerable<int> ids, bool refresh) {
		var set = new HashSet<int>(ids);
		foreach (SuperListBoxItem item in this.items) item.isFilteredOut = set.Contains(item.id);
		this.onStructureChanged(refresh);
	}

	/// <summary>The id of the row at this position in the order the rows were added.</summary>
	public int GetIdByOrderIndex(int orderIndex) => this.items[orderIndex].id;

	/// <summary>
	/// The shown rows above the given one, nearest first; an id that is not shown gives none.
	/// </summary>
	public IEnumerable<int> GetRowIdsUpwardBefore(int id, SuperListBoxTreeMode treeMode, SuperListBoxSelectableMode selectableMode)
		=> this.getRowIds(id, -1, treeMode, selectableMode);

	/// <summary>The shown rows below the given one, nearest first.</summary>
	public IEnumerable<int> GetRowIdsDownwardAfter(int id, SuperListBoxTreeMode treeMode, SuperListBoxSelectableMode selectableMode)
		=> this.getRowIds(id, +1, treeMode, selectableMode);

	private List<int> getRowIds(int id, int step, SuperListBoxTreeMode treeMode, SuperListBoxSelectableMode selectableMode) {
		var ids = new List<int>();
		int? start = this.GetVisibleIndex(id);
		if (!start.HasValue) return ids;
		SuperListBoxItem from = this.shown[start.Value];
		for (int i = start.Value + step; i >= 0 && i < this.shown.Count; i += step) {
			SuperListBoxItem item = this.shown[i];
			if (treeMode == SuperListBoxTreeMode.Siblings && item.parent != from.parent) continue;
			if (selectableMode == SuperListBoxSelectableMode.SelectableOnly && item.isUnselectable) continue;
			ids.Add(item.id);
		}
		return ids;
	}

	internal void Refresh() => this.onStructureChanged(true);

	/// <summary>
	/// Applies a user's expand or collapse to the targets and, depth levels down, to their
	/// descendants. Rows without children change only when they are the row clicked.
	/// </summary>
	internal void ExpandOrCollapseByUser(SuperListBoxItem item, bool expand, SuperListBoxExpandCollapseTargets targets, int depth) {
		this.ensureStructure();
		IEnumerable<SuperListBoxItem> targetItems = targets switch {
			SuperListBoxExpandCollapseTargets.RelatedTrees => item.parent?.children ?? this.roots,
			SuperListBoxExpandCollapseTargets.AllNodes => this.items.Where(i => i.Depth == item.Depth),
			_ => new[] { item },
		};
		var changed = new List<int>();
		var done = new HashSet<SuperListBoxItem>();
		void apply(SuperListBoxItem target, int levels) {
			if (!done.Add(target)) return;
			if (target.HasChildren || target == item) {
				if (target.IsCollapsed == expand) changed.Add(target.id);
				target.SetCollapsed(!expand);
			}
			if (levels > 0) {
				foreach (SuperListBoxItem child in target.children) apply(child, levels - 1);
			}
		}
		foreach (SuperListBoxItem target in targetItems.ToList()) apply(target, depth);
		this.onStructureChanged(true);
		if (changed.Count > 0) {
			this.ItemsExpandedOrCollapsedByUser?.Invoke(new SuperListBoxItemExpandedOrCollapsedByUserArgs(changed, expand));
		}
	}

	private void onItemSetChanged() {
		this.ItemSetId++;
		this.InvalidateMeasure();
		this.ItemSetChanged?.Invoke(this.ItemSetId);
	}

	/// <summary>
	/// refresh rebuilds the shown rows at once; otherwise that waits for the next query or layout.
	/// </summary>
	private void onStructureChanged(bool refresh) {
		this.isStructureDirty = true;
		if (refresh) this.ensureStructure();
		this.InvalidateMeasure();
		this.InvalidateVisual();
	}

	private void selectCore(int? id, SuperListBoxSelectionOffsetMode mode, SuperListBoxInteractionSource source) {
		if (id.HasValue && !this.itemsById.ContainsKey(id.Value)) id = null;
		if (id != this.SelectedId) {
			if (this.SelectedId.HasValue) this.itemsById[this.SelectedId.Value].SetSelected(false);
			if (id.HasValue) this.itemsById[id.Value].SetSelected(true);
			this.SelectedId = id;
			this.SelectionChanged?.Invoke(id, source);
		}
		if (mode == SuperListBoxSelectionOffsetMode.ScrollIntoView && id.HasValue) {
			int? index = this.GetVisibleIndex(id.Value);
			if (index.HasValue) {
				double top = index.Value * RowHeight;
				double bottom = top + RowHeight;
				if (top < this.ViewportTopY) {
					this.SetViewportTopY(top, false);
				} else if (bottom > this.ViewportTopY + this.ActualHeight) {
					this.SetViewportTopY(Math.Min(top, bottom - this.ActualHeight), false);
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the tree from the parent ids, then the shown rows in tree order (each row followed
	/// by its descendants, siblings in the order added), their depths and child bars.
	/// </summary>
	private void ensureStructure() {
		if (!this.isStructureDirty) return;
		this.isStructureDirty = false;
		this.roots.Clear();
		foreach (SuperListBoxItem item in this.items) item.children.Clear();
		foreach (SuperListBoxItem item in this.items) {
			item.parent = item.parentId.HasValue && item.parentId.Value != item.id
					&& this.itemsById.TryGetValue(item.parentId.Value, out SuperListBoxItem p) ? p : null;
			(item.parent?.children ?? this.roots).Add(item);
		}
		this.shown.Clear();
		this.shownIndexById.Clear();
		void walk(SuperListBoxItem item, int depth, bool isShown) {
			item.SetDepth(depth);
			if (isShown && !item.isFilteredOut) {
				this.shownIndexById.Add(item.id, this.shown.Count);
				this.shown.Add(item);
			}
			foreach (SuperListBoxItem child in item.children) walk(child, depth + 1, isShown && !item.IsCollapsed);
		}
		foreach (SuperListBoxItem root in this.roots) walk(root, 0, true);
		// A row's descendants run until the next shown row that is no deeper than it.
		var open = new Stack<int>();
		for (int i = 0; i <= this.shown.Count; i++) {
			int depth = i < this.shown.Count ? this.shown[i].Depth : -1;
			while (open.Count > 0 && this.shown[open.Peek()].Depth >= depth) {
				int j = open.Pop();
				this.shown[j].SetChildBarExtent((i - j - 1) * RowHeight);
			}
			if (i < this.shown.Count) open.Push(i);
		}
		foreach (SuperListBoxItem item in this.items) {
			if (!this.shownIndexById.ContainsKey(item.id)) item.SetChildBarExtent(0);
		}
	}

	/// <summary>
	/// Realizes the rows that overlap the viewport and drops the others; rows leaving hand their
	/// dynamic data contexts back, rows arriving get new ones.
	/// </summary>
	private void realize(double viewportHeight) {
		this.ensureStructure();
		var wanted = new List<SuperListBoxItem>();
		if (this.shown.Count > 0 && viewportHeight > 0) {
			int first = Math.Max(0, (int)Math.Floor(this.ViewportTopY / RowHeight));
			int last = Math.Min(this.shown.Count - 1, (int)Math.Ceiling((this.ViewportTopY + viewportHeight) / RowHeight) - 1);
			for (int i = first; i <= last; i++) wanted.Add(this.shown[i]);
		}
		var wantedSet = new HashSet<SuperListBoxItem>(wanted);
		this.hide(this.realized.Where(i => !wantedSet.Contains(i)).ToList());
		var arriving = wanted.Where(i => !this.realized.Contains(i)).ToList();
		if (arriving.Count == 0) return;
		foreach (SuperListBoxItem item in arriving) {
			this.realized.Add(item);
			this.InternalChildren.Add(item);
		}
		if (this.DynamicDataContextSource != null) {
			var byId = arriving.ToDictionary(i => i.id);
			foreach (SuperListBoxRowDataContext dc in this.DynamicDataContextSource.GetDataContexts(byId.Keys.ToList())) {
				if (byId.TryGetValue(dc.rowId, out SuperListBoxItem item)) {
					item.rowDataContext = dc;
					item.DataContext = dc.dataContext;
					item.Content = dc.dataContext;
				}
			}
		}
		this.RowsRealized?.Invoke(arriving);
	}

	private void hide(List<SuperListBoxItem> leaving) {
		if (leaving.Count == 0) return;
		var contexts = new List<SuperListBoxRowDataContext>();
		foreach (SuperListBoxItem item in leaving) {
			this.realized.Remove(item);
			this.InternalChildren.Remove(item);
			// Every hidden row is reported; one the source gave no context comes with a null one.
			contexts.Add(item.rowDataContext ?? new SuperListBoxRowDataContext(item.id, null));
			if (item.rowDataContext != null) {
				item.rowDataContext = null;
				item.DataContext = item.initialDataContext;
				item.Content = item.initialDataContext;
			}
		}
		if (contexts.Count > 0) this.DynamicDataContextSource?.OnDataContextsHidden(contexts);
	}

	protected override Size MeasureOverride(Size availableSize) {
		double height = double.IsInfinity(availableSize.Height) ? this.ContentHeight : availableSize.Height;
		this.realize(height);
		double width = 0;
		foreach (SuperListBoxItem item in this.realized) {
			item.Measure(new Size(availableSize.Width, RowHeight));
			width = Math.Max(width, item.DesiredSize.Width);
		}
		return new Size(width, Math.Min(this.ContentHeight, height));
	}

	protected override Size ArrangeOverride(Size finalSize) {
		foreach (SuperListBoxItem item in this.realized) {
			// A row hidden since the last measure stays out of view until the next one drops it.
			double top = this.shownIndexById.TryGetValue(item.id, out int index) ? index * RowHeight - this.ViewportTopY : -RowHeight;
			item.Arrange(new Rect(0, top, finalSize.Width, RowHeight));
		}
		return finalSize;
	}

	protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
		base.OnRenderSizeChanged(sizeInfo);
		this.InvalidateMeasure();
	}

	/// <summary>Shades every second shown row behind the rows, when a brush is given.</summary>
	protected override void OnRender(DrawingContext dc) {
		base.OnRender(dc);
		if (this.OddRowZoneBackground == null) return;
		foreach (SuperListBoxItem item in this.realized) {
			if (this.shownIndexById.TryGetValue(item.id, out int index) && index % 2 == 1) {
				dc.DrawRectangle(this.OddRowZoneBackground, null,
						new Rect(0, index * RowHeight - this.ViewportTopY, this.ActualWidth, RowHeight));
			}
		}
	}

	/// <summary>A wheel notch scrolls one row; with Ctrl held the wheel is left to the parent.</summary>
	protected override void OnMouseWheel(MouseWheelEventArgs e) {
		base.OnMouseWheel(e);
		if (e.Handled || Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) return;
		this.SetViewportTopY(this.ViewportTopY - Math.Sign(e.Delta) * RowHeight, false);
		e.Handled = true;
	}

	protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
		base.OnMouseLeftButtonDown(e);
		int? id = this.GetIdAtYSS(e.GetPosition(this).Y);
		if (id.HasValue && !this.itemsById[id.Value].isUnselectable) {
			this.selectCore(id, SuperListBoxSelectionOffsetMode.ScrollIntoView, SuperListBoxInteractionSource.Mouse);
			this.Focus();
		}
	}

	/// <summary>Up and Down move the selection to the next selectable shown row.</summary>
	protected override void OnKeyDown(KeyEventArgs e) {
		base.OnKeyDown(e);
		if (e.Handled || (e.Key != Key.Up && e.Key != Key.Down) || !this.SelectedId.HasValue) return;
		IEnumerable<int> next = e.Key == Key.Up
				? this.GetRowIdsUpwardBefore(this.SelectedId.Value, SuperListBoxTreeMode.Flat, SuperListBoxSelectableMode.SelectableOnly)
				: this.GetRowIdsDownwardAfter(this.SelectedId.Value, SuperListBoxTreeMode.Flat, SuperListBoxSelectableMode.SelectableOnly);
		foreach (int id in next) {
			this.selectCore(id, SuperListBoxSelectionOffsetMode.ScrollIntoView, SuperListBoxInteractionSource.Keyboard);
			break;
		}
		e.Handled = true;
	}

	protected override void OnMouseMove(MouseEventArgs e) {
		base.OnMouseMove(e);
		if (this.TrackMouseOverRowId) this.MouseOverRowId = this.GetIdAtYSS(e.GetPosition(this).Y);
	}

	protected override void OnMouseLeave(MouseEventArgs e) {
		base.OnMouseLeave(e);
		if (this.TrackMouseOverRowId) this.MouseOverRowId = null;
	}
}
