/*
 * Gives callers a handle on a GanttControl that can be created before the control exists and
 * attached to it later through the internal Control property. Row, selection, scrolling, collapse
 * and focus commands are passed straight to the attached control, and each one throws
 * InvalidOperationException if nothing is attached yet. Session data such as the base date and
 * lane shading is read through the control's SessionParams, so it is only available once a control
 * is attached and has session params. The current and target timeline values are different: they
 * are stored on the controller itself, pushed in by UpdateCurrentAndTarget and announced through
 * an event. ScrollBarParameters is a read-only holder for the four numbers that describe a scroll
 * bar.
 */
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Immutable;

using Zenbera.Shared;

using static Zenbera.Views.GanttControlGeometry;

using Controls;

namespace Zenbera.Views;

public class GanttController : GanttControlGeometry.IGanttGeometryController
{
    /// <summary>
    /// Every forwarding method below throws with this shared text when Control is still null.
    /// </summary>
    private static readonly string MissingControlMsg = "This GanttController is not yet attached to a GanttControl. Make sure not to issue commands to the controller before the controller's binding has resolved.";

    /// <summary>
    /// Stays null until something in this assembly assigns it; SessionParams, SelectedRowId and
    /// HighlightedRowId return null until then, and the command methods throw.
    /// </summary>
    internal GanttControl Control { get; set; }

    /// <summary>
    /// These five values are set only by UpdateCurrentAndTarget and keep their defaults until it is
    /// first called, whether or not a control is attached.
    /// </summary>
    public CoordinateInterval CurrentInterval { get; private set; }
    public double CurrentInstant { get; private set; }
    public CoordinateInterval TargetFinishInterval { get; private set;}
    public double TargetFinish { get; private set; }
    public double TargetFinishDelta { get; private set;}

    /// <summary>
    /// Returns null both when no control is attached and when the control has no session params, so
    /// HasValue alone cannot tell the two cases apart.
    /// </summary>
    public GanttControlSessionParams? SessionParams => Control?.SessionParams;
    public int? SelectedRowId => Control?.SelectedRowId;
    public int? HighlightedRowId => Control?.HighlightedRowId;

    /// <summary>
    /// Throws ArgumentNullException rather than returning a default date, so reading this before a
    /// session exists fails instead of producing wrong positions.
    /// </summary>
    public DateTime BaseDate { 
        get {
            if(!this.SessionParams.HasValue)
                throw new ArgumentNullException(nameof(this.SessionParams));

            return this.SessionParams.Value.baseDate;
        }
    }

    public LaneShadingProfile[] LaneShadingProfiles
    {
        get
        {
            if(!this.SessionParams.HasValue)
                throw new ArgumentNullException(nameof(this.SessionParams));

            return this.SessionParams.Value.laneShadingProfiles;
        }
    }

    /// <summary>
    /// Raised once per UpdateCurrentAndTarget call, after all five properties have been written.
    /// </summary>
    public event Action? OnCurrentAndTargetChanged;
    /// <summary>
    /// Raised only through SignalSelectedRowChange; the value may be null.
    /// </summary>
    public event Action<int?>? SelectedRowChanged;

    public void StartNewSession(GanttControlSessionParams sessionParams)
    {
        if(this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.StartNewSession(sessionParams);
    }

    public void AddRows(IReadOnlyCollection<int> newRowIds)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.AddRows(newRowIds);
    }

    public void AddRows(int numRows)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.AddRows(numRows);
    }

    /// <summary>
    /// The structure encoding is passed through untouched; this method does not check it.
    /// </summary>
    public void AddRowsAndUpdateRowStructure(IReadOnlyCollection<int> newRowIds, ReadOnlySpan<int> structureEncoding)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.AddRowsAndUpdateRowStructure(newRowIds, structureEncoding);
    }

    public void AddRowsAndUpdateRowStructure(int numRows, ReadOnlySpan<int> structureEncoding)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.AddRowsAndUpdateRowStructure(numRows, structureEncoding);
    }

    /// <summary>
    /// Nothing is checked here; the control receives rowId, including null, unchanged.
    /// </summary>
    public void SelectRow(int? rowId, SuperListBoxSelectionOffsetMode mode, bool render)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.SelectRow(rowId, mode, render);
    }

    /// <summary>
    /// Returns whatever sequence the control produces; if that sequence is lazy, it will be read at
    /// enumeration time and not at call time.
    /// </summary>
    public IEnumerable<int> GetRowIdsUpwardBefore(int id, SuperListBoxTreeMode treeMode, SuperListBoxSelectableMode selectableMode)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        return this.Control.GetRowIdsUpwardBefore(id, treeMode, selectableMode);
    }

    public IEnumerable<int> GetRowIdsDownwardAfter(int id, SuperListBoxTreeMode treeMode, SuperListBoxSelectableMode selectableMode)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        return this.Control.GetRowIdsDownwardAfter(id, treeMode, selectableMode);
    }

    public void ScrollToTop()
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.ScrollToTop();
    }

    public void ScrollToBottom()
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.ScrollToBottom();
    }

    public void RemoveAllRows()
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.RemoveAllRows();
    }

    public void Refresh()
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.Refresh();
    }

    public void FocusOnBar(BarFocusArgs args)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.FocusOnBar(args);
    }

    public void SetHighlightedRow(int? rowId, bool render)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.SetHighlightedRow(rowId, render);
    }

    /// <summary>
    /// Unlike the command methods, this works without an attached control because it only updates
    /// local state. All values are assigned before the event fires, so handlers never see some
    /// values new and others old.
    /// </summary>
    public void UpdateCurrentAndTarget(CoordinateInterval currentInterval, double currentInstant, CoordinateInterval targetFinishInterval, double targetFinish, double targetFinishDelta)
    {
        this.CurrentInterval = currentInterval;
        this.CurrentInstant = currentInstant;
        this.TargetFinishInterval = targetFinishInterval;
        this.TargetFinish = targetFinish;
        this.TargetFinishDelta = targetFinishDelta;

        this.OnCurrentAndTargetChanged?.Invoke();
    }

    /// <summary>
    /// Because this is internal, only code in this assembly can raise SelectedRowChanged.
    /// </summary>
    internal void SignalSelectedRowChange(int? selectedRowId)
    {
        this.SelectedRowChanged?.Invoke(selectedRowId);
    }

    public void ExpandAll(bool render)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.ExpandAll(render);
    }

    public void CollapseAll(bool render)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.CollapseAll(render);
    }

    public void CollapseRows(IReadOnlyCollection<int> rowIds, bool render)
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        this.Control.CollapseRows(rowIds, render);
    }

    public IReadOnlyList<int> GetAllCollapsedRows()
    {
        if (this.Control is null)
            throw new InvalidOperationException(MissingControlMsg);

        return this.Control.GetAllCollapsedRows();
    }

    /// <summary>
    /// Goes to the session's repository instead of the control, so this needs session params but
    /// never throws the missing-control message; with no control it throws ArgumentNullException.
    /// </summary>
    public IReadOnlyList<RowGeometry> GetRowGeometry(IReadOnlyList<int> rowIds)
    {
        if (!this.SessionParams.HasValue)
            throw new ArgumentNullException(nameof(this.SessionParams));

        return this.SessionParams.Value.repository.GetRowGeometry(rowIds);
    }
}

/// <summary>
/// The constructor stores the four values as given and does not check that Value lies between
/// Minimum and Maximum.
/// </summary>
public struct ScrollBarParameters
{
    public int Minimum { get; }
    public int Maximum { get; }
    public int ViewportSize { get; }

    public int Value { get; }

    public ScrollBarParameters(int minimum, int maximum, int viewportSize, int value)
    {
        this.Minimum = minimum;
        this.Maximum = maximum;
        this.ViewportSize = viewportSize;
        this.Value = value;
    }
}
