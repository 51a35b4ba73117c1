using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Controls;

/// <summary>
/// One cell from a grid data source: the row id, the column's Index and the value shown.
/// </summary>
public readonly record struct SuperGridBoxCell(int RowId, int ColId, object Data);

public interface ISuperGridBoxDataSource {
	/// <summary>
	/// The cells of the given rows and columns (column Index values). Cells left out stay empty.
	/// </summary>
	IReadOnlyCollection<SuperGridBoxCell> GetGridCells(IReadOnlyList<int> rows, IReadOnlyList<int> cols);
}

/// <summary>
/// Handed to a grid box through its Controller property; the box registers itself as Control.
/// </summary>
public class SuperGridBoxController {
	public SuperGridBox Control { get; internal set; }
}

/// <summary>
/// A column of a grid box. Index is the column id passed to the data source. The column is laid
/// out ProposedWidth wide; when the box is too narrow, columns with a higher SizingPriority give
/// up width first, down to their MinWidth. A CellTemplate, when given, shows this column's cells
/// instead of the box's RowItemTemplateSelector.
/// </summary>
public class SuperGridBoxColumn {
	public SuperGridBoxColumn() { }

	/// <summary>
	/// _isCentered is the SizingPriority (the name the callers give it); _minWidth is the MinWidth
	/// and the ProposedWidth.
	/// </summary>
	public SuperGridBoxColumn(int index, string header, int? maximumMeasureLength, DataTemplate cellTemplate, int _isCentered, double _minWidth) {
		this.Index = index;
		this.Header = header;
		this.MaximumMeasureLength = maximumMeasureLength;
		this.CellTemplate = cellTemplate;
		this.SizingPriority = _isCentered;
		this.ProposedWidth = _minWidth;
		this.MinWidth = _minWidth;
	}

	public int Index { get; set; }
	public string Header { get; set; }
	/// <summary>The longest text, in characters, that the column is meant to show in full.</summary>
	public int? MaximumMeasureLength { get; set; }
	public DataTemplate CellTemplate { get; set; }
	public int SizingPriority { get; set; }
	public double ProposedWidth { get; set; }
	public double MinWidth { get; set; }
}

/// <summary>
/// The row inside a grid box's list row: lays the cells out under the columns, over the
/// RowItemTemplate (drawn across the whole row). The header row uses it too.
/// </summary>
public class SuperGridBoxRow : Panel {
	private readonly SuperGridBox box;
	private readonly Dictionary<int, ContentPresenter> cells = new();
	private readonly bool isHeader;
	/// <summary>The RowItemTemplate's presenter, under the cells; null in the header.</summary>
	private readonly ContentPresenter background;

	internal SuperGridBoxRow(SuperGridBox box, bool isHeader) {
		this.box = box;
		this.isHeader = isHeader;
		if (!isHeader && box.RowItemTemplate != null) {
			this.background = new ContentPresenter { ContentTemplate = box.RowItemTemplate };
			this.InternalChildren.Add(this.background);
		}
	}

	public int RowId { get; internal set; }

	internal void SetCell(int colId, object data, DataTemplate template) {
		if (!this.cells.TryGetValue(colId, out ContentPresenter cell)) {
			cell = new ContentPresenter { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
			this.cells.Add(colId, cell);
			this.InternalChildren.Add(cell);
		}
		cell.ContentTemplate = template;
		cell.ContentTemplateSelector = template == null && !this.isHeader ? this.box.RowItemTemplateSelector : null;
		cell.Content = data;
	}

	internal void ClearCells() {
		foreach (ContentPresenter cell in this.cells.Values) this.InternalChildren.Remove(cell);
		this.cells.Clear();
	}

	internal bool IsFirstCell(FrameworkElement cell) {
		foreach (SuperGridBox.ColumnLayout column in this.box.Layout) {
			if (this.cells.TryGetValue(column.Column.Index, out ContentPresenter c)) return c == cell;
		}
		return false;
	}

	protected override Size MeasureOverride(Size availableSize) {
		double width = 0;
		foreach (SuperGridBox.ColumnLayout column in this.box.Layout) {
			if (this.cells.TryGetValue(column.Column.Index, out ContentPresenter cell)) {
				cell.Measure(new Size(column.Width, SuperListBox.RowHeight));
			}
			width = column.Left + column.Width;
		}
		this.background?.Measure(new Size(width, SuperListBox.RowHeight));
		return new Size(width, SuperListBox.RowHeight);
	}

	/// <summary>A cell whose column is not in the box is not shown.</summary>
	protected override Size ArrangeOverride(Size finalSize) {
		var placed = new HashSet<UIElement>();
		foreach (SuperGridBox.ColumnLayout column in this.box.Layout) {
			if (this.cells.TryGetValue(column.Column.Index, out ContentPresenter cell)) {
				cell.Arrange(new Rect(column.Left, 0, column.Width, finalSize.Height));
				placed.Add(cell);
			}
		}
		foreach (ContentPresenter cell in this.cells.Values) {
			if (!placed.Contains(cell)) cell.Arrange(new Rect());
		}
		this.background?.Arrange(new Rect(finalSize));
		return finalSize;
	}

	/// <summary>
	/// Draws the paging marker: a band along the top of a row whose list row shows one.
	/// </summary>
	protected override void OnRender(DrawingContext dc) {
		base.OnRender(dc);
		DependencyObject d = this;
		while (d != null && d is not SuperListBoxItem) d = VisualTreeHelper.GetParent(d);
		if (d is SuperListBoxItem item && item.IsPagingMarkerBeforeVisible) {
			dc.DrawRectangle(this.box.PagingMarkerBackground, null, new Rect(0, 0, this.ActualWidth, 4));
			if (this.box.PagingMarkerForeground != null) {
				dc.DrawLine(new Pen(this.box.PagingMarkerForeground, 1), new Point(0, 4), new Point(this.ActualWidth, 4));
			}
		}
	}
}

/// <summary>
/// A table: a header row of columns over a SuperListBox (Rows) whose rows take their cells from
/// the DataSource as they come on screen. Content, when given, lies over the rows.
/// </summary>
[ContentProperty(nameof(Content))]
public class SuperGridBox : FrameworkElement {
	private const double MinColumnWidth = 20;

	internal readonly record struct ColumnLayout(SuperGridBoxColumn Column, double Left, double Width);

	private readonly Grid root = new();
	private readonly SuperGridBoxRow header;
	private List<ColumnLayout> layout = new();
	private double layoutWidth = double.NaN;
	/// <summary>Set while AddColumns adds its columns, which rebuild the box once at the end.</summary>
	private bool addingColumns;
	private SuperGridBoxController controller;
	private UIElement content;
	private Brush oddRowZoneBackground;

	public SuperGridBox() {
		this.root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
		this.root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
		this.header = new SuperGridBoxRow(this, true);
		this.Rows = new SuperListBox();
		Grid.SetRow(this.Rows, 1);
		this.root.Children.Add(this.header);
		this.root.Children.Add(this.Rows);
		this.AddLogicalChild(this.root);
		this.AddVisualChild(this.root);

		this.Columns.CollectionChanged += (_, _) => {
			if (!this.addingColumns) this.onColumnsChanged();
		};
		this.Rows.RowsRealized = this.fillRows;
		this.Rows.ViewportTopYChanged += y => this.ViewportTopYChanged?.Invoke(y);
		this.Rows.ItemsExpandedOrCollapsedByUser += args => this.ItemsExpandedOrCollapsedByUser?.Invoke(args);
	}

	public event Action<double> ViewportTopYChanged;
	public event Action<SuperListBoxItemExpandedOrCollapsedByUserArgs> ItemsExpandedOrCollapsedByUser;

	public SuperListBox Rows { get; }
	public ObservableCollection<SuperGridBoxColumn> Columns { get; } = new();
	public ISuperGridBoxDataSource DataSource { get; set; }
	/// <summary>The style given to every row (TargetType SuperListBoxItem) that has none.</summary>
	public Style RowStyle { get; set; }
	/// <summary>Drawn across each row, under its cells.</summary>
	public DataTemplate RowItemTemplate { get; set; }
	/// <summary>Chooses the template of each cell whose column has no CellTemplate.</summary>
	public DataTemplateSelector RowItemTemplateSelector { get; set; }
	public Brush PagingMarkerBackground { get; set; }
	public Brush PagingMarkerForeground { get; set; }
	public Brush OddRowZoneBackground {
		get => this.oddRowZoneBackground;
		set {
			this.oddRowZoneBackground = value;
			this.Rows.OddRowZoneBackground = value;
			this.Rows.InvalidateVisual();
		}
	}

	public SuperGridBoxController Controller {
		get => this.controller;
		set {
			this.controller = value;
			if (value != null) value.Control = this;
		}
	}

	public UIElement Content {
		get => this.content;
		set {
			if (this.content != null) this.root.Children.Remove(this.content);
			this.content = value;
			if (value != null) {
				Grid.SetRow(value, 1);
				this.root.Children.Add(value);
			}
		}
	}

	public double ViewportTopY => this.Rows.ViewportTopY;
	public void SetViewportTopY(double topY) => this.Rows.SetViewportTopY(topY, false);

	public void ClearColumns() => this.Columns.Clear();

	/// <summary>The header and the rows on screen are rebuilt once, after the last column.</summary>
	public void AddColumns(IEnumerable<SuperGridBoxColumn> columns) {
		this.addingColumns = true;
		try {
			foreach (SuperGridBoxColumn column in columns) this.Columns.Add(column);
		} finally {
			this.addingColumns = false;
		}
		this.onColumnsChanged();
	}

	/// <summary>Lays the rows out again and reloads the cells of the rows on screen.</summary>
	public void Refresh() {
		this.Rows.Refresh();
		this.fillRows(this.Rows.RealizedItems);
	}

	internal IReadOnlyList<ColumnLayout> Layout => this.layout;

	private void onColumnsChanged() {
		this.layoutWidth = double.NaN;
		this.header.ClearCells();
		foreach (SuperGridBoxColumn column in this.Columns) {
			this.header.SetCell(column.Index, new TextBlock { Text = column.Header, FontWeight = FontWeights.Bold, TextTrimming = TextTrimming.CharacterEllipsis }, null);
		}
		this.fillRows(this.Rows.RealizedItems);
		this.InvalidateMeasure();
	}

	/// <summary>
	/// Gives each realized row a SuperGridBoxRow (and the RowStyle) and fills its cells from the
	/// data source.
	/// </summary>
	private void fillRows(IReadOnlyList<SuperListBoxItem> items) {
		var rows = new Dictionary<int, SuperGridBoxRow>();
		foreach (SuperListBoxItem item in items) {
			if (item.Content is not SuperGridBoxRow row) {
				row = new SuperGridBoxRow(this, false);
				item.Content = row;
			}
			if (item.Style == null && this.RowStyle != null) item.Style = this.RowStyle;
			row.RowId = item.id;
			row.ClearCells();
			rows.Add(item.id, row);
		}
		if (this.DataSource == null || this.Columns.Count == 0 || rows.Count == 0) return;
		var templates = this.Columns.GroupBy(c => c.Index).ToDictionary(g => g.Key, g => g.First().CellTemplate);
		foreach (SuperGridBoxCell cell in this.DataSource.GetGridCells(rows.Keys.ToList(), templates.Keys.ToList())) {
			if (rows.TryGetValue(cell.RowId, out SuperGridBoxRow row) && templates.TryGetValue(cell.ColId, out DataTemplate template)) {
				row.SetCell(cell.ColId, cell.Data, template);
			}
		}
	}

	/// <summary>
	/// Columns take their ProposedWidth; if that is wider than the box, the columns with the
	/// highest SizingPriority shrink first, down to their MinWidth and never below MinColumnWidth.
	/// </summary>
	private void updateLayout(double width) {
		if (width == this.layoutWidth) return;
		this.layoutWidth = width;
		double floor(SuperGridBoxColumn c) => Math.Max(MinColumnWidth, c.MinWidth);
		double[] widths = this.Columns.Select(c => Math.Max(floor(c), c.ProposedWidth)).ToArray();
		double excess = widths.Sum() - width;
		foreach (int i in Enumerable.Range(0, widths.Length).OrderByDescending(i => this.Columns[i].SizingPriority)) {
			if (excess <= 0) break;
			double cut = Math.Min(excess, widths[i] - floor(this.Columns[i]));
			widths[i] -= cut;
			excess -= cut;
		}
		var newLayout = new List<ColumnLayout>();
		double left = 0;
		for (int i = 0; i < widths.Length; i++) {
			newLayout.Add(new ColumnLayout(this.Columns[i], left, widths[i]));
			left += widths[i];
		}
		if (newLayout.SequenceEqual(this.layout)) return;
		this.layout = newLayout;
		this.header.InvalidateMeasure();
		foreach (SuperListBoxItem item in this.Rows.RealizedItems) {
			(item.Content as UIElement)?.InvalidateMeasure();
		}
	}

	protected override int VisualChildrenCount => 1;
	protected override Visual GetVisualChild(int index) => this.root;
	protected override IEnumerator LogicalChildren => new[] { this.root }.GetEnumerator();

	protected override Size MeasureOverride(Size availableSize) {
		this.updateLayout(availableSize.Width);
		this.root.Measure(availableSize);
		return this.root.DesiredSize;
	}

	protected override Size ArrangeOverride(Size finalSize) {
		this.updateLayout(finalSize.Width);
		this.root.Arrange(new Rect(finalSize));
		return finalSize;
	}
}
