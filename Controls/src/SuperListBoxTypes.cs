using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Controls;

/// <summary>
/// What caused a selection change: a call from code, a click or an arrow key.
/// </summary>
public enum SuperListBoxInteractionSource {
	Code,
	Mouse,
	Keyboard,
}

/// <summary>
/// ScrollIntoView moves the viewport just enough to show the selected row in full.
/// </summary>
public enum SuperListBoxSelectionOffsetMode {
	None,
	ScrollIntoView,
}

/// <summary>
/// Flat walks every shown row; Siblings only the rows with the same parent.
/// </summary>
public enum SuperListBoxTreeMode {
	Flat,
	Siblings,
}

public enum SuperListBoxSelectableMode {
	All,
	SelectableOnly,
}

public enum SuperListBoxItemSelectionState {
	NotSelected,
	PrimarySelected,
}

/// <summary>
/// Which rows an Expand or Collapse acts on: the row itself, the row and its siblings, or every
/// row at the row's depth. The depth argument then carries the change that many levels down.
/// </summary>
public enum SuperListBoxExpandCollapseTargets {
	OnlySelf,
	RelatedTrees,
	AllNodes,
}

/// <summary>
/// Raised after the user expanded or collapsed rows: the ids whose state changed, and the new
/// state.
/// </summary>
public sealed class SuperListBoxItemExpandedOrCollapsedByUserArgs {
	public SuperListBoxItemExpandedOrCollapsedByUserArgs(IReadOnlyList<int> rowIds, bool isExpanded) {
		this.RowIds = rowIds;
		this.IsExpanded = isExpanded;
	}

	public IReadOnlyList<int> RowIds { get; }
	public bool IsExpanded { get; }
}

/// <summary>
/// The data context a dynamic source hands out for one row while the row is on screen.
/// </summary>
public sealed class SuperListBoxRowDataContext {
	public readonly int rowId;
	public readonly object dataContext;

	public SuperListBoxRowDataContext(int rowId, object dataContext) {
		this.rowId = rowId;
		this.dataContext = dataContext;
	}
}

/// <summary>
/// Supplies row data contexts as rows come on screen, and hears which ones went off screen.
/// </summary>
public interface ISuperListBoxDynamicDataContextSource {
	IReadOnlyCollection<SuperListBoxRowDataContext> GetDataContexts(IReadOnlyCollection<int> rows);
	void OnDataContextsHidden(IReadOnlyCollection<SuperListBoxRowDataContext> dataContexts);
}

/// <summary>
/// What templates inside a row read from the row (through a RelativeSource ancestor binding) and
/// what their handlers call on it.
/// </summary>
public interface ISuperListBoxItem {
	double RotationAngle { get; }
	bool IsPagingMarkerBeforeVisible { get; }
	double ChildBarExtent { get; }
	bool IsChildBarVisible { get; }
	bool IsExpanded { get; set; }
	bool IsCollapsed { get; }
	int Depth { get; }
	void Expand(SuperListBoxExpandCollapseTargets targets, int depth);
	void Collapse(SuperListBoxExpandCollapseTargets targets, int depth);
	event Action IsCollapsedChanged;
	event Action DepthChanged;
}

/// <summary>
/// Picks a cell template: DateTimeTemplate for dates, CollapsibleTemplate for the tree cell of a
/// row that has child rows (the first cell of a grid row, or the whole content of a list row),
/// DefaultTemplate otherwise.
/// </summary>
public class SuperListBoxItemDataTemplateSelector : DataTemplateSelector {
	public DataTemplate CollapsibleTemplate { get; set; }
	public DataTemplate DefaultTemplate { get; set; }
	public DataTemplate DateTimeTemplate { get; set; }

	public override DataTemplate SelectTemplate(object item, DependencyObject container) {
		if (item is DateTime && this.DateTimeTemplate != null) {
			return this.DateTimeTemplate;
		}
		if (this.CollapsibleTemplate != null) {
			DependencyObject d = container;
			while (d != null && d is not SuperListBoxItem) {
				d = VisualTreeHelper.GetParent(d);
			}
			bool isTreeCell = container is not FrameworkElement fe || fe.Parent is not SuperGridBoxRow row || row.IsFirstCell(fe);
			if (d is SuperListBoxItem listItem && listItem.HasChildren && isTreeCell) {
				return this.CollapsibleTemplate;
			}
		}
		return this.DefaultTemplate;
	}
}
