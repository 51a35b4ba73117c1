using Zenbera.Shared;

namespace Zenbera.Views;

/// <summary>
/// Immutable settings for one row; parentRowId is nullable, so a row need not have a parent.
/// </summary>
public readonly record struct GanttControl2RowParams(
    int rowId,
    GanttControl2RowType rowType,
    object dataContext,
    int? parentRowId,
    bool isSelected,
    bool isCollapsed);

/// <summary>
/// The kinds of row GanttControl2 shows: a path heading, an activity, an elision standing for rows
/// left out, and an empty spacer.
/// </summary>
public enum GanttControl2RowType
{
    Path,
    Activity,
    Elision,
    Empty
}
