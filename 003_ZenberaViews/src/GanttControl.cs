using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Controls;
using Zenbera.Shared;

namespace Zenbera.Views;

/// <summary>
/// The main Gantt: a table of rows on the left and the tiled bar chart on the right, driven by a
/// GanttController. Rows are one IS unit (one SuperListBox row, 40 pixels) tall in visible order,
/// and IS x values are minutes from the session's base date. The chart follows the table's
/// vertical scroll.
/// </summary>
public class GanttControl : UserControl, GanttControlGeometry.IGanttGeometryRowsManager
{
    public const int TileWidth = 400;
    public const int TileHeight = 400;
    public const double ScaleY = SuperListBox.RowHeight;

    public static readonly DependencyProperty controllerProperty = DependencyProperty.Register(
        nameof(Controller), typeof(GanttController), typeof(GanttControl),
        new FrameworkPropertyMetadata(null, onControllerChanged));

    public static readonly DependencyProperty showBarHistoryProperty = DependencyProperty.Register(
        nameof(ShowBarHistory), typeof(bool), typeof(GanttControl),
        new FrameworkPropertyMetadata(false, onRenderOptionChanged));

    public static readonly DependencyProperty showExceptionLinesProperty = DependencyProperty.Register(
        nameof(ShowExceptionLines), typeof(bool), typeof(GanttControl),
        new FrameworkPropertyMetadata(false, onRenderOptionChanged));

    public GanttController Controller
    {
        get => (GanttController)GetValue(controllerProperty);
        set => SetValue(controllerProperty, value);
    }

    public bool ShowBarHistory
    {
        get => (bool)GetValue(showBarHistoryProperty);
        set => SetValue(showBarHistoryProperty, value);
    }

    public bool ShowExceptionLines
    {
        get => (bool)GetValue(showExceptionLinesProperty);
        set => SetValue(showExceptionLinesProperty, value);
    }

    /// <summary>
    /// The control registers itself with each controller bound to it, and redraws whenever the
    /// controller's current interval and instant change; it stops listening to the previous one.
    /// </summary>
    private static void onControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        var control = (GanttControl)sender;
        if (args.OldValue is GanttController previous)
            previous.OnCurrentAndTargetChanged -= control.Controller_OnCurrentAndTargetChanged;
        if (args.NewValue is GanttController controller)
        {
            controller.Control = control;
            controller.OnCurrentAndTargetChanged += control.Controller_OnCurrentAndTargetChanged;
            control.tileControl.Render();
        }
    }

    private void Controller_OnCurrentAndTargetChanged() => this.tileControl.Render();

    private static void onRenderOptionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) =>
        ((GanttControl)sender).tileControl.Render();

    private readonly GanttTableControl table;
    private readonly TiledRenderControl tileControl;
    private readonly DpiScale dpiScale;
    /// <summary>
    /// Every row id, in the order the rows were added.
    /// </summary>
    private readonly List<int> rowIds = new();
    private readonly Dictionary<int, SuperListBoxItem> itemsById = new();
    private bool boundsUpdatePending;

    public GanttControlSessionParams? SessionParams { get; private set; }
    public int? SelectedRowId => this.table.Rows.SelectedId;
    public int? HighlightedRowId { get; private set; }

    public GanttControl()
    {
        this.table = new GanttTableControl();
        this.tileControl = new TiledRenderControl(
            "gantt",
            TileWidth, TileHeight,
            tileActivationRegionSizeX: TileWidth / 8,
            tileActivationRegionSizeY: 0,
            BoundsEnforcementMode.ViewportFullyContained,
            this.render)
        {
            ClipToBounds = true,
        };

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(GanttTableControl.TableWidth) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(this.tileControl, 1);
        grid.Children.Add(this.table);
        grid.Children.Add(this.tileControl);
        this.Content = grid;
        this.Background = Brushes.Transparent;
        this.dpiScale = VisualTreeHelper.GetDpi(this);

        this.table.Rows.SelectionChanged += this.Rows_SelectionChanged;
        this.table.Rows.ViewportTopYChanged += this.Rows_ViewportTopYChanged;
        this.table.BarFindRequested += rowId =>
        {
            this.SelectRow(rowId, SuperListBoxSelectionOffsetMode.ScrollIntoView, false);
            this.FocusOnBar(new BarFocusArgs(rowId));
        };
        this.tileControl.SizeChanged += this.TileControl_SizeChanged;
    }

    private void Rows_SelectionChanged(int? rowId, SuperListBoxInteractionSource source)
    {
        this.Controller?.SignalSelectedRowChange(rowId);
        this.tileControl.Render();
    }

    private void Rows_ViewportTopYChanged(double viewportTopY) =>
        this.tileControl.PanViewportRS(new IntPoint(this.tileControl.ViewportRS.Left, (int)viewportTopY));

    private void TileControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!this.SessionParams.HasValue) return;
        this.tileControl.SetMainVisibleRegionSS(
            new IntRect(0, 0, (int)this.tileControl.ActualWidth, (int)this.tileControl.ActualHeight));
    }

    /// <summary>
    /// Draws nothing until a controller and a session are set.
    /// </summary>
    private void render(TiledRenderControl.RenderRequest request)
    {
        if (this.Controller is null || !this.SessionParams.HasValue) return;
        GanttControlGeometry.Render(this.Controller, this, this.dpiScale, this.ShowBarHistory, this.ShowExceptionLines, request);
    }

    /// <summary>
    /// The bounds run from the base date to the latest project finish, and one lane per visible
    /// row; they are at least one lane tall.
    /// </summary>
    private Rect getBoundsIS()
    {
        var session = this.SessionParams.Value;
        return new Rect(0, 0, Math.Max(1, session.maxProjectFinish), Math.Max(1, this.table.Rows.NumVisible));
    }

    private void updateBounds(bool render)
    {
        if (!this.SessionParams.HasValue) return;
        this.tileControl.UpdateBounds(this.getBoundsIS(), render);
    }

    public int NumVisibleRows => this.table.Rows.NumVisible;

    public void AddVisibleRowIdsToBuffer(List<int> buffer, int minOrderIndex, int maxOrderIndex)
    {
        for (var i = minOrderIndex; i <= maxOrderIndex; i++)
            buffer.Add(this.table.Rows.GetIdByVisibleIndex(i));
    }

    public bool GetIsCollapsed(int rowId) => this.itemsById.TryGetValue(rowId, out var item) && item.IsCollapsed;

    /// <summary>
    /// Drops the rows of the previous session and shows the whole x range.
    /// </summary>
    public void StartNewSession(GanttControlSessionParams sessionParams)
    {
        this.clearRows();
        this.SessionParams = sessionParams;
        this.table.Repository = sessionParams.repository;
        this.tileControl.SetMainVisibleRegionSS(
            new IntRect(0, 0, (int)this.tileControl.ActualWidth, (int)this.tileControl.ActualHeight));
        this.tileControl.InitializeScene(null, ScaleY, this.getBoundsIS());
    }

    public void AddRows(IReadOnlyCollection<int> newRowIds)
    {
        var items = new List<SuperListBoxItem>();
        foreach (var id in newRowIds)
        {
            this.rowIds.Add(id);
            items.Add(this.createItem(id, null));
        }
        this.table.Rows.AddRange(items);
        this.updateBounds(true);
    }

    /// <summary>
    /// The new rows take the ids that follow the rows already there: 0, 1, 2… in order.
    /// </summary>
    public void AddRows(int numRows) => this.AddRows(this.nextRowIds(numRows));

    /// <summary>
    /// structureEncoding holds, for every row in the order added (the new ones included), the
    /// order index of its parent row, or -1 for a top row. The rows are rebuilt with their new
    /// parents; collapsed rows and the selection are kept.
    /// </summary>
    public void AddRowsAndUpdateRowStructure(IReadOnlyCollection<int> newRowIds, ReadOnlySpan<int> structureEncoding)
    {
        this.rowIds.AddRange(newRowIds);
        var collapsed = new HashSet<int>();
        this.table.Rows.CollectAllCollapsedRowIds(collapsed);
        var selectedId = this.table.Rows.SelectedId;
        this.table.Rows.Clear();
        this.itemsById.Clear();
        var items = new List<SuperListBoxItem>();
        for (var i = 0; i < this.rowIds.Count; i++)
        {
            int? parentId = i < structureEncoding.Length && structureEncoding[i] >= 0 ? this.rowIds[structureEncoding[i]] : null;
            items.Add(this.createItem(this.rowIds[i], parentId));
        }
        this.table.Rows.AddRange(items);
        this.table.Rows.Collapse(collapsed, true);
        this.table.Rows.Select(selectedId, SuperListBoxSelectionOffsetMode.None, false);
        this.updateBounds(true);
    }

    public void AddRowsAndUpdateRowStructure(int numRows, ReadOnlySpan<int> structureEncoding) =>
        this.AddRowsAndUpdateRowStructure(this.nextRowIds(numRows), structureEncoding);

    private List<int> nextRowIds(int numRows)
    {
        var ids = new List<int>(numRows);
        for (var i = 0; i < numRows; i++)
            ids.Add(this.rowIds.Count + i);
        return ids;
    }

    /// <summary>
    /// A collapse or expand changes which rows are lanes, so the bounds and the chart follow it,
    /// once for all the rows that change together.
    /// </summary>
    private SuperListBoxItem createItem(int id, int? parentId)
    {
        var item = new SuperListBoxItem(id, new GanttTableRow { RowId = id }, parentId, 0, true, false, false, false, false);
        item.IsCollapsedChanged += () =>
        {
            if (this.boundsUpdatePending) return;
            this.boundsUpdatePending = true;
            this.Dispatcher.BeginInvoke(() =>
            {
                this.boundsUpdatePending = false;
                this.updateBounds(true);
            });
        };
        this.itemsById.Add(id, item);
        return item;
    }

    public void SelectRow(int? rowId, SuperListBoxSelectionOffsetMode mode, bool render)
    {
        this.table.Rows.Select(rowId, mode, false);
        if (render)
            this.tileControl.Render();
    }

    public IEnumerable<int> GetRowIdsUpwardBefore(int id, SuperListBoxTreeMode treeMode, SuperListBoxSelectableMode selectableMode) =>
        this.table.Rows.GetRowIdsUpwardBefore(id, treeMode, selectableMode);

    public IEnumerable<int> GetRowIdsDownwardAfter(int id, SuperListBoxTreeMode treeMode, SuperListBoxSelectableMode selectableMode) =>
        this.table.Rows.GetRowIdsDownwardAfter(id, treeMode, selectableMode);

    public void ScrollToTop() => this.table.Rows.SetViewportTopY(0, false);

    /// <summary>
    /// SetViewportTopY keeps the top at the last position that fills the viewport.
    /// </summary>
    public void ScrollToBottom() => this.table.Rows.SetViewportTopY(this.table.Rows.ContentHeight, false);

    public void RemoveAllRows()
    {
        this.clearRows();
        this.updateBounds(true);
    }

    private void clearRows()
    {
        this.rowIds.Clear();
        this.itemsById.Clear();
        this.table.Rows.Clear();
    }

    /// <summary>
    /// Reads the rows' cells and geometry again from the repository.
    /// </summary>
    public void Refresh()
    {
        this.table.RefreshRows();
        this.updateBounds(false);
        this.tileControl.Render();
    }

    /// <summary>
    /// Scrolls the row into view and, when its bar lies outside the viewport, centres the
    /// viewport on the bar's start. A row that is not shown is ignored.
    /// </summary>
    public void FocusOnBar(BarFocusArgs args)
    {
        if (!this.SessionParams.HasValue || !this.table.Rows.GetIsVisible(args.rowId)) return;
        var index = this.table.Rows.GetVisibleIndex(args.rowId).Value;
        var rowTopY = index * SuperListBox.RowHeight;
        if (rowTopY < this.table.Rows.ViewportTopY || rowTopY + SuperListBox.RowHeight > this.table.Rows.ViewportTopY + this.tileControl.ActualHeight)
            this.table.Rows.SetViewportTopY(rowTopY - 0.5 * (this.tileControl.ActualHeight - SuperListBox.RowHeight), false);

        var geometry = this.SessionParams.Value.repository.GetRowGeometry(new[] { args.rowId });
        if (geometry.Count == 0) return;
        var bar = geometry[0].actualXIS.IsEmpty ? geometry[0].forecastXIS : geometry[0].actualXIS;
        var viewportIS = this.tileControl.ViewportIS;
        if (!bar.IsEmpty && (bar.Start < viewportIS.Left || bar.Start > viewportIS.Right))
            this.tileControl.SetViewportIS(new Rect(bar.Start - 0.5 * viewportIS.Width, viewportIS.Top, viewportIS.Width, viewportIS.Height));
    }

    public void SetHighlightedRow(int? rowId, bool render)
    {
        this.HighlightedRowId = rowId;
        this.table.SetHighlightedRow(rowId);
        if (render)
            this.tileControl.Render();
    }

    public void ExpandAll(bool render) => this.setCollapsedRows(new HashSet<int>(), render);

    public void CollapseAll(bool render) => this.setCollapsedRows(new HashSet<int>(this.rowIds), render);

    /// <summary>
    /// The rows given are collapsed in addition to those already collapsed.
    /// </summary>
    public void CollapseRows(IReadOnlyCollection<int> rowIds, bool render)
    {
        var collapsed = new HashSet<int>(rowIds);
        this.table.Rows.CollectAllCollapsedRowIds(collapsed);
        this.setCollapsedRows(collapsed, render);
    }

    private void setCollapsedRows(HashSet<int> collapsed, bool render)
    {
        this.table.Rows.Collapse(collapsed, true);
        this.updateBounds(render);
    }

    public IReadOnlyList<int> GetAllCollapsedRows()
    {
        var collapsed = new List<int>();
        this.table.Rows.CollectAllCollapsedRowIds(collapsed);
        return collapsed;
    }

    /// <summary>
    /// The wheel scrolls the table by one row, and the chart follows it. A left click on the
    /// chart selects the row under the pointer.
    /// </summary>
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        if (e.Handled) return;
        this.table.Rows.SetViewportTopY(this.table.Rows.ViewportTopY - Math.Sign(e.Delta) * SuperListBox.RowHeight, false);
        e.Handled = true;
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        if (e.Handled || !this.tileControl.IsMouseOver) return;
        var rowId = this.table.Rows.GetIdAtYSS(e.GetPosition(this.tileControl).Y);
        if (rowId.HasValue)
            this.SelectRow(rowId, SuperListBoxSelectionOffsetMode.ScrollIntoView, false);
    }
}

/// <summary>
/// The table of the main Gantt. It hosts the rows' SuperListBox, and each GanttTableRow inside it
/// attaches itself on load and is filled from the session's repository.
/// </summary>
public class GanttTableControl : Border
{
    private static readonly (GanttColumnKind kind, CoordinateInterval interval)[] columns =
    {
        (GanttColumnKind.Id, new CoordinateInterval(0, 100)),
        (GanttColumnKind.BarChart, new CoordinateInterval(100, 340)),
        (GanttColumnKind.Duration, new CoordinateInterval(340, 410)),
        (GanttColumnKind.EarlyStart, new CoordinateInterval(410, 515)),
        (GanttColumnKind.EarlyFinish, new CoordinateInterval(515, 620)),
    };
    public const double TableWidth = 620;

    private static readonly GanttColumnKind[] columnKinds = Array.ConvertAll(columns, c => c.kind);

    /// <summary>
    /// The rows that have attached, by row id. A row realized again attaches again.
    /// </summary>
    private readonly Dictionary<int, GanttTableRow> attachedRows = new();
    private int? highlightedRowId;

    public GanttTableControl()
    {
        this.Rows = new SuperListBox();
        this.Child = this.Rows;
    }

    public SuperListBox Rows { get; }

    internal IGanttDataRepository Repository { get; set; }

    /// <summary>
    /// Raised with the row where the activity of an inactive row now is.
    /// </summary>
    internal event Action<int> BarFindRequested;

    public void AttachRow(GanttTableRow row)
    {
        this.attachedRows[row.RowId] = row;
        this.fillRow(row);
    }

    /// <summary>
    /// An inactive row stands where its activity was; this finds the row where it is now. Rows
    /// without one are ignored.
    /// </summary>
    public void FindBarWithInactiveBarId(int rowId)
    {
        if (this.Repository is null) return;
        var geometry = this.Repository.GetRowGeometry(new[] { rowId });
        if (geometry.Count > 0 && geometry[0].activeRowId is int activeRowId)
            this.BarFindRequested?.Invoke(activeRowId);
    }

    internal void SetHighlightedRow(int? rowId)
    {
        this.highlightedRowId = rowId;
        foreach (var row in this.attachedRows.Values)
            row.IsHighlighted = row.RowId == rowId;
    }

    internal void RefreshRows()
    {
        foreach (var row in this.attachedRows.Values)
            this.fillRow(row);
    }

    /// <summary>
    /// A summary row is a WBS node; the "located elsewhere" indicator shows on inactive rows
    /// whose activity is in another row.
    /// </summary>
    private void fillRow(GanttTableRow row)
    {
        row.IsHighlighted = row.RowId == this.highlightedRowId;
        row.UpdateViewportX(new CoordinateInterval(0, TableWidth));
        if (this.Repository is null) return;
        var rowIds = new[] { row.RowId };
        var geometry = this.Repository.GetRowGeometry(rowIds);
        var flag = false;
        if (geometry.Count > 0)
        {
            row.UpdateIsWbsNode(geometry[0].barType == BarType.SummaryBar);
            row.UpdateIsActive(geometry[0].rowType != RowType.Inactive);
            flag = geometry[0].rowType == RowType.Inactive && geometry[0].activeRowId.HasValue;
        }
        row.AddOrUpdateCells(columns);
        foreach (var cell in this.Repository.GetTableCells(rowIds, columnKinds))
            row.UpdateCellContent(cell.column, cell.data, cell.column == GanttColumnKind.BarChart && flag);
    }
}
