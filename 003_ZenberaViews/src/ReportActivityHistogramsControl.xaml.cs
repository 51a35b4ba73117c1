/*
 * Shows activity histograms as two grids that share row ids: ActIdTable holds the ID, name,
 * control line and sum columns, and HistogramDataTable holds the series columns. A controller
 * bound through the Controller property attaches itself to the control, and calls made on it are
 * forwarded here. Init must come before the column, row and refresh calls, and a controller change
 * undoes it. Column ids come from one counter shared by both grids, and both TableDataSource
 * instances read the same id maps to turn grid column ids into repository columns and back.
 * HistogramDataSource supplies no row data contexts; it only passes hidden row ids on to the
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenbera.Shared;
using Controls;

namespace Zenbera.Views;

/// <summary>
/// Interaction logic for ReportActivityHistogramsControl.xaml
/// </summary>
public partial class ReportActivityHistogramsControl : UserControl {
    /// <summary>
    /// Changing this property detaches the previous controller, clears any columns and rows already
    /// added, and attaches the new controller to this control.
    /// </summary>
    public static readonly DependencyProperty controllerProperty =
        DependencyProperty.Register(
            "Controller",
            typeof(ActivityHistogramsTableController),
            typeof(ReportActivityHistogramsControl),
            new FrameworkPropertyMetadata(null, onControllerChanged));

    public ActivityHistogramsTableController Controller {
        get { return (ActivityHistogramsTableController)GetValue(controllerProperty); }
        set { SetValue(controllerProperty, value); }
    }

    /// <summary>
    /// Throws on a null new value before any state is touched, so the old controller stays
    /// attached; the old value is passed on so it can be detached.
    /// </summary>
    private static void onControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
        if (args.NewValue == null) {
            throw new InvalidOperationException("can't bind a null Controller");
        }
        (sender as ReportActivityHistogramsControl)!.onControllerChanged(args.OldValue as ActivityHistogramsTableController);
    }

    /// <summary>
    /// Executed when the wrap panel reports a reorder; when this is null, reorders are dropped.
    /// </summary>
    public static readonly DependencyProperty timeSeriesReorderedCommandProperty =
        DependencyProperty.Register(
            "TimeSeriesReorderedCommand",
            typeof(ICommand),
            typeof(ReportActivityHistogramsControl),
            new FrameworkPropertyMetadata(null));

    public ICommand TimeSeriesReorderedCommand {
        get { return (ICommand)GetValue(timeSeriesReorderedCommandProperty); }
        set { SetValue(timeSeriesReorderedCommandProperty, value); }
    }

    /// <summary>
    /// colIdToColumn is indexed by colId and columnToColId is its inverse. Both are passed by
    /// reference to the TableDataSource instances, so clearing or adding here changes what the
    /// grids resolve without creating new sources.
    /// </summary>
    private readonly List<ActivityHistogramsTableColumn> colIdToColumn;
    private readonly Dictionary<ActivityHistogramsTableColumn, int> columnToColId;
    /// <summary>
    /// Null until Init and set back to null on a controller change; every public method except Init
    /// throws while it is null.
    /// </summary>
    private IActivityHistogramsDataRepository? repository;

    public ReportActivityHistogramsControl() {
        InitializeComponent();

        colIdToColumn = new();
        columnToColId = new();
    }

    /// <summary>
    /// On a second Init the old grid columns and rows are cleared first, which also restarts colId
    /// numbering at 0.
    /// </summary>
    public void Init(IActivityHistogramsDataRepository repository) {
        if (this.repository != null) {
            ClearColumns();
            ClearRows();
        }

        this.repository = repository;

        ActIdTable.DataSource = new TableDataSource(repository, colIdToColumn, columnToColId);
        // Only ActIdTable rows get a HistogramDataSource, so hidden-row notices reach the
        // repository only through that grid.
        ActIdTable.Rows.DynamicDataContextSource = new HistogramDataSource(repository);

        HistogramDataTable.DataSource = new TableDataSource(repository, colIdToColumn, columnToColId);
    }

    public void ClearColumns() {
        if (repository == null) {
            throw new InvalidOperationException("call Init first");
        }

        ActIdTable.ClearColumns();
        HistogramDataTable.ClearColumns();

        // Emptying the maps makes the next AddColumns hand out colIds from 0 again.
        colIdToColumn.Clear();
        columnToColId.Clear();
    }

    /// <summary>
    /// Calling this again appends columns, because colIds continue from the current map size. A
    /// column that is already mapped makes columnToColId.Add throw.
    /// </summary>
    public void AddColumns(IReadOnlyCollection<ActivityHistogramsTableColumnInfo> columns, int numSeries) {
        if (repository == null) {
            throw new InvalidOperationException("call Init first");
        }

        var idColumns = new List<SuperGridBoxColumn>();
        var histColumns = new List<SuperGridBoxColumn>();

        foreach (var columnInfo in columns) {
            // colId equals the number of columns mapped so far. Series columns take ids from the
            // same counter, so with columns ID, name, series, series, sum, ActIdTable gets ids 0,
            // 1 and 4 and HistogramDataTable gets 2 and 3.
            int colId = colIdToColumn.Count;

            // A kind not listed here adds no grid column but is still given a colId and mapped
            // below.
            switch (columnInfo.col.kind) {
                case ActivityHistogramsTableColumnKind.ID: {
                        idColumns.Add(new SuperGridBoxColumn(
                            colId,
                            columnInfo.label,
                            null, null,
                            _isCentered: 0,
                            _minWidth: 90));
                    }
                    break;
                case ActivityHistogramsTableColumnKind.ActivityName: {
                        idColumns.Add(new SuperGridBoxColumn(
                            colId,
                            columnInfo.label,
                            null, null,
                            _isCentered: 0,
                            _minWidth: 220));
                    }
                    break;
                // The _isCentered value grows with numSeries; with numSeries 4 this column and the
                // series columns get 13 and the sum column gets 23.
                case ActivityHistogramsTableColumnKind.ControlLine: {
                        idColumns.Add(new SuperGridBoxColumn(
                            colId,
                            columnInfo.label,
                            null, null,
                            _isCentered: 9 + numSeries,
                            _minWidth: 90));
                    }
                    break;
                case ActivityHistogramsTableColumnKind.Series: {
                        histColumns.Add(new SuperGridBoxColumn(
                            colId,
                            columnInfo.label,
                            null, null,
                            _isCentered: 9 + numSeries,
                            _minWidth: 60));
                    }
                    break;
                case ActivityHistogramsTableColumnKind.Sum: {
                        idColumns.Add(new SuperGridBoxColumn(
                            colId,
                            columnInfo.label,
                            null, null,
                            _isCentered: 19 + numSeries,
                            _minWidth: 280));
                    }
                    break;
            }

            // Mapping runs after the switch for every column info, so the maps and the colId
            // counter stay in step.
            colIdToColumn.Add(columnInfo.col);
            columnToColId.Add(columnInfo.col, colId);
        }

        // Each grid receives its new columns in one batch per call.
        ActIdTable.AddColumns(idColumns);
        HistogramDataTable.AddColumns(histColumns);
    }

    public void ClearRows() {
        if (repository == null) {
            throw new InvalidOperationException("call Init first");
        }

        ActIdTable.Rows.Clear();
        HistogramDataTable.Rows.Clear();
    }

    public void AddRows(IReadOnlyCollection<int> rowIds, int numSeries) {
        if (repository == null) {
            throw new InvalidOperationException("call Init first");
        }

        // Select is deferred, so each AddRange enumerates it again and each grid gets its own
        // SuperListBoxItem objects for the same row ids. numSeries - 1 is passed, so numSeries 0
        // gives -1.
        var items = rowIds.Select(rowId => new SuperListBoxItem(
            rowId, "",
            null, numSeries - 1, false, false, false, false, false
        ));

        ActIdTable.Rows.AddRange(items);
        HistogramDataTable.Rows.AddRange(items);
    }

    public void Refresh() {
        if (repository == null) {
            throw new InvalidOperationException("call Init first");
        }

        ActIdTable.Refresh();
        HistogramDataTable.Refresh();
    }

    /// <summary>
    /// After the previous controller is detached and the grids are cleared, repository is reset, so
    /// the new controller must call Init before any other call.
    /// </summary>
    private void onControllerChanged(ActivityHistogramsTableController? previousController) {
        if (previousController != null) {
            previousController.Control = null;
        }

        if (repository != null) {
            ClearColumns();
            ClearRows();
        }

        repository = null;
        Controller.Control = this;
    }

    /// <summary>
    /// Passes the panel's old and new index to the command as an
    /// ActivityTimeSeriesReorderedEventArgs.
    /// </summary>
    private void ReorderableWrapPanel_Reordered(object sender, ReorderEventArgs e) {
        TimeSeriesReorderedCommand?.Execute(new ActivityTimeSeriesReorderedEventArgs(
            e.OldIndex,
            e.NewIndex
        ));
    }
}

/// <summary>
/// Controller that sends commands between view and view model for <code>ReportActivityHistogramsControl</code>
/// </summary>
public class ActivityHistogramsTableController {
    private static readonly String MissingControlMsg = "This ActivityHistogramsTableController is not yet attached to a ReportActivityHistogramsControl. " +
                                                       "Make sure not to issue commands to the controller before the controller's binding has resolved.";

    /// <summary>
    /// Set by the control when this controller is bound, and set to null when another controller
    /// replaces it.
    /// </summary>
    internal ReportActivityHistogramsControl? Control { get; set; }

    /// <summary>
    /// Each method here forwards to the attached control and throws MissingControlMsg while none is
    /// attached; the control itself also throws until Init has run.
    /// </summary>
    public void Init(IActivityHistogramsDataRepository repository) {
        if (Control == null) {
            throw new InvalidOperationException(MissingControlMsg);
        }

        Control.Init(repository);
    }

    public void ClearColumns() {
        if (Control == null) {
            throw new InvalidOperationException(MissingControlMsg);
        }

        Control.ClearColumns();
    }

    public void AddColumns(IReadOnlyCollection<ActivityHistogramsTableColumnInfo> columns, int numSeries) {
        if (Control == null) {
            throw new InvalidOperationException(MissingControlMsg);
        }

        Control.AddColumns(columns, numSeries);
    }

    public void ClearRows() {
        if (Control == null) {
            throw new InvalidOperationException(MissingControlMsg);
        }

        Control.ClearRows();
    }

    public void AddRows(IReadOnlyCollection<int> rowIds, int numSeries) {
        if (Control == null) {
            throw new InvalidOperationException(MissingControlMsg);
        }

        Control.AddRows(rowIds, numSeries);
    }

    public void Refresh() {
        if (Control == null) {
            throw new InvalidOperationException(MissingControlMsg);
        }

        Control.Refresh();
    }
}

/// <summary>
/// Serves grid cell requests by mapping the requested colIds to repository columns and mapping the
/// returned cells back to colIds.
/// </summary>
class TableDataSource : ISuperGridBoxDataSource {
    IActivityHistogramsDataRepository repository;
    IReadOnlyList<ActivityHistogramsTableColumn> colIdToColumn;
    Dictionary<ActivityHistogramsTableColumn, int> columnToColId;

    /// <summary>
    /// Both buffers are reused on each call, so the collection returned by GetGridCells is
    /// overwritten by the next request.
    /// </summary>
    readonly List<ActivityHistogramsTableColumn> columnBuffer;
    readonly List<SuperGridBoxCell> cellBuffer;

    public TableDataSource(IActivityHistogramsDataRepository repository, IReadOnlyList<ActivityHistogramsTableColumn> colIdToColumn, Dictionary<ActivityHistogramsTableColumn, int> columnToColId) {
        this.repository = repository;
        this.colIdToColumn = colIdToColumn;
        this.columnToColId = columnToColId;

        columnBuffer = new();
        cellBuffer = new();
    }

    public IReadOnlyCollection<SuperGridBoxCell> GetGridCells(IReadOnlyList<int> rows, IReadOnlyList<int> cols) {
        columnBuffer.Clear();
        cellBuffer.Clear();

        foreach (var col in cols) {
            // A colId outside the map makes the list indexer throw.
            columnBuffer.Add(colIdToColumn[col]);
        }

        // The repository's cells may come back in any order, because each one is keyed by its own
        // row id and column; a column that is not in columnToColId makes the lookup throw.
        foreach (var cell in repository.GetTableCells(rows, columnBuffer)) {
            cellBuffer.Add(new SuperGridBoxCell(
                cell.rowId,
                columnToColId[cell.column],
                cell.data
            ));
        }

        return cellBuffer;
    }
}

class HistogramDataSource : ISuperListBoxDynamicDataContextSource {
    IActivityHistogramsDataRepository repository;

    readonly List<SuperListBoxRowDataContext> emptyBuffer;
    readonly List<int> rowIdBuffer;

    public HistogramDataSource(IActivityHistogramsDataRepository repository) {
        this.repository = repository;

        // This capacity-0 list is returned for every request and is never filled, so the grid gets
        // no per-row data contexts.
        emptyBuffer = new(0);
        rowIdBuffer = new();
    }

    public IReadOnlyCollection<SuperListBoxRowDataContext> GetDataContexts(IReadOnlyCollection<int> rows) {
        return emptyBuffer;
    }

    /// <summary>
    /// Collects the row ids of the hidden contexts into a reused buffer and hands that buffer to
    /// the repository.
    /// </summary>
    public void OnDataContextsHidden(IReadOnlyCollection<SuperListBoxRowDataContext> dataContexts) {
        rowIdBuffer.Clear();

        foreach (var dataContext in dataContexts) {
            this.rowIdBuffer.Add(dataContext.rowId);
        }

        repository.OnRowsHidden(rowIdBuffer);
    }
}
