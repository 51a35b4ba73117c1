/*
 * Forwards commands and queries from client code to the GanttControl2 held in the Control
 * property, and relays selection changes back out through an event. Every public method first
 * checks that Control is set. If it is not, the method throws InvalidOperationException with one
 * shared message; otherwise it delegates to the control. GetNumVisibleIndices and GetViewportTopY
 * read Control.Table.Rows directly instead of calling a method on the control. Control must
 * therefore be assigned before any command or query is issued, and selection notifications travel
 * the other way through the internal SignalSelectionChanged.
 */
using System.Collections.Generic;
using Controls;

namespace Zenbera.Views;

/// <summary>
/// This class is used by client code to control <see cref="GanttControl2"/> UI controls: You are meant to
/// create an instance of it and pass it to the XAML-produced instance of the corresponding
/// <see cref="GanttControl2"/> component via data bindings.
/// </summary>
public class GanttController2 {
    /// <summary>
    /// Built once from two literals and shared by every guard below, so all unattached calls fail
    /// with the same text.
    /// </summary>
    private static readonly string MissingControlMsg = string.Concat(
        "This GanttController2 is not yet attached to a GanttControl2. Make sure not to issue commands",
        " to the controller before the controller's binding has resolved."
    );

    /// <summary>
    /// Nullable and null until something assigns it; the internal setter keeps client code from
    /// attaching or detaching the control itself.
    /// </summary>
    internal GanttControl2? Control { get; set; }

    /// <summary>
    /// Same guard-then-delegate pattern as every public method here; the session parameters reach
    /// the control unchanged.
    /// </summary>
    public void StartNewSession(GanttControl2SessionParams session) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }

        Control.StartNewSession (session);
    }
    public void AddRows(IReadOnlyCollection<GanttControl2RowParams> rows) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        Control.AddRows (rows);
    }
    public bool HasRow(int rowId) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        return Control.HasRow (rowId);
    }
    public bool IsRowVisible(int rowId) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        return Control.IsRowVisible (rowId);
    }
    public int? GetTopRowId() {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        return Control.GetTopRowId ();
    }
    /// <summary>
    /// Reads the visible count straight from the control's row table rather than through a control
    /// method.
    /// </summary>
    public int GetNumVisibleIndices() {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        return Control.Table.Rows.NumVisible;
    }
    /// <summary>
    /// The nullable result lets the control report that an id has no visible index; this method
    /// passes that answer back as-is.
    /// </summary>
    public int? GetVisibleIndexById(int id) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        return Control.GetVisibleIndexById (id);
    }
    /// <summary>
    /// Unlike the reverse lookup, this returns a plain int, so there is no null case to signal a
    /// missing row here.
    /// </summary>
    public int GetIdByVisibleIndex(int visibleIndex) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }

        return Control.GetIdByVisibleIndex (visibleIndex);
    }
    public CoordinateInterval GetRowExtentY(int id) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }

        return Control.GetRowExtentY (id);
    }
    public double GetViewportTopY() {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        return Control.Table.Rows.ViewportTopY;
    }
    /// <summary>
    /// The force flag is passed straight through; what it changes is decided by the control.
    /// </summary>
    public void SetViewportTopY(double topY, bool force) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        Control.SetViewportTopY (topY, force);
    }
    /// <summary>
    /// A null rowId is accepted and forwarded unchanged.
    /// </summary>
    public void SelectRow(int? rowId) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        Control.SelectRow (rowId);
    }
    public void UpdateCollapsedRows(HashSet<int> collapsedRows) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        Control.UpdateCollapsedRows (collapsedRows);
    }
    public void Refresh() {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        Control.Refresh ();
    }
    public void ClearRows() {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        Control.ClearRows ();
    }
    /// <summary>
    /// Adds into a collection the caller supplies instead of returning a new one, so the caller
    /// picks the collection type.
    /// </summary>
    public void CollectAllCollapsedRowIds(ICollection<int> coll) {
        if (Control == null) {
            throw new System.InvalidOperationException(MissingControlMsg);
        }
        
        Control.CollectAllCollapsedRowIds (coll);
    }

    // Signals that the selection has changed. Subscribe to this event if you wish
    // to know when the control's selection changes. source indicates the interaction that caused the event.
    public event System.Action<(int? SelectedId, SuperListBoxInteractionSource Source)>? SelectionChanged;
    /// <summary>
    /// Internal, so only code in this assembly can raise the event; the null-conditional invoke
    /// means nothing happens when no one has subscribed.
    /// </summary>
    internal void SignalSelectionChanged(int? selectedId, SuperListBoxInteractionSource source) {
        SelectionChanged?.Invoke((selectedId, source));
    }
}
