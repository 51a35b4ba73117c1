using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Controls;

/// <summary>
/// One row of a SuperListBox: an id, an optional parent row, a data context and the tree state
/// (collapsed, depth, child bar) that the list keeps up to date. Its content is shown over its
/// Background; a grid box puts its cells there.
/// </summary>
public class SuperListBoxItem : ContentControl, ISuperListBoxItem, INotifyPropertyChanged {
	private static readonly ControlTemplate itemTemplate = createTemplate();

	private static readonly DependencyPropertyKey isSelectedPropertyKey = DependencyProperty.RegisterReadOnly(
			nameof(IsSelected), typeof(bool), typeof(SuperListBoxItem), new PropertyMetadata(false));
	public static readonly DependencyProperty IsSelectedProperty = isSelectedPropertyKey.DependencyProperty;

	private static readonly DependencyPropertyKey selectionStatePropertyKey = DependencyProperty.RegisterReadOnly(
			nameof(SelectionState), typeof(SuperListBoxItemSelectionState), typeof(SuperListBoxItem),
			new PropertyMetadata(SuperListBoxItemSelectionState.NotSelected));
	public static readonly DependencyProperty SelectionStateProperty = selectionStatePropertyKey.DependencyProperty;

	internal readonly int id;
	internal readonly int? parentId;
	internal readonly bool isInitiallySelected;
	internal readonly bool isUnselectable;
	internal bool isFilteredOut;
	internal readonly object initialDataContext;
	internal SuperListBoxRowDataContext rowDataContext;
	internal SuperListBox owner;
	internal SuperListBoxItem parent;
	internal readonly List<SuperListBoxItem> children = new();

	private bool isCollapsed;
	private int depth;
	private double childBarExtent;
	private readonly bool isPagingMarkerBeforeVisible;

	/// <summary>
	/// kind is the caller's own row kind, readable as Kind (for row styles). A row starts collapsed
	/// unless isExpanded. A row made with isSelected is selected when it is added; an unselectable
	/// row ignores clicks and arrow keys; a filtered-out row starts hidden.
	/// </summary>
	public SuperListBoxItem(int id, object dataContext, int? parentId, int kind, bool isExpanded, bool isSelected,
			bool isUnselectable, bool isFilteredOut, bool isPagingMarkerBeforeVisible) {
		this.id = id;
		this.parentId = parentId;
		this.Kind = kind;
		this.isCollapsed = !isExpanded;
		this.isInitiallySelected = isSelected;
		this.isUnselectable = isUnselectable;
		this.isFilteredOut = isFilteredOut;
		this.isPagingMarkerBeforeVisible = isPagingMarkerBeforeVisible;
		this.initialDataContext = dataContext;
		if (dataContext != null) {
			this.DataContext = dataContext;
			this.Content = dataContext;
		}
		this.Template = itemTemplate;
		this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
		this.VerticalContentAlignment = VerticalAlignment.Stretch;
	}

	public event PropertyChangedEventHandler PropertyChanged;
	public event Action IsCollapsedChanged;
	public event Action DepthChanged;

	public int Kind { get; }

	public bool IsSelected => (bool)this.GetValue(IsSelectedProperty);
	public SuperListBoxItemSelectionState SelectionState => (SuperListBoxItemSelectionState)this.GetValue(SelectionStateProperty);

	public bool IsCollapsed => this.isCollapsed;
	/// <summary>
	/// A toggle bound two-way to this writes it before its Click handler runs, and that handler
	/// then calls Expand or Collapse; so a write is left to those calls and changes nothing here.
	/// </summary>
	public bool IsExpanded {
		get => !this.isCollapsed;
		set { }
	}
	/// <summary>
	/// -90 turns a down-pointing chevron to point right while the row is collapsed.
	/// </summary>
	public double RotationAngle => this.isCollapsed ? -90 : 0;
	public int Depth => this.depth;
	public bool IsPagingMarkerBeforeVisible => this.isPagingMarkerBeforeVisible;
	/// <summary>
	/// The height of the rows shown below this one as its descendants.
	/// </summary>
	public double ChildBarExtent => this.childBarExtent;
	public bool IsChildBarVisible => this.childBarExtent > 0;

	internal bool HasChildren => this.children.Count > 0;

	public void Expand(SuperListBoxExpandCollapseTargets targets, int depth) => this.expandOrCollapse(true, targets, depth);
	public void Collapse(SuperListBoxExpandCollapseTargets targets, int depth) => this.expandOrCollapse(false, targets, depth);

	private void expandOrCollapse(bool expand, SuperListBoxExpandCollapseTargets targets, int depth) {
		if (this.owner != null) {
			this.owner.ExpandOrCollapseByUser(this, expand, targets, depth);
		} else {
			this.SetCollapsed(!expand);
		}
	}

	internal void SetSelected(bool isSelected) {
		this.SetValue(isSelectedPropertyKey, isSelected);
		this.SetValue(selectionStatePropertyKey, isSelected ? SuperListBoxItemSelectionState.PrimarySelected : SuperListBoxItemSelectionState.NotSelected);
	}

	internal void SetCollapsed(bool collapsed) {
		if (this.isCollapsed == collapsed) return;
		this.isCollapsed = collapsed;
		this.raise(nameof(IsCollapsed));
		this.raise(nameof(IsExpanded));
		this.raise(nameof(RotationAngle));
		this.IsCollapsedChanged?.Invoke();
	}

	internal void SetDepth(int depth) {
		if (this.depth == depth) return;
		this.depth = depth;
		this.raise(nameof(Depth));
		this.DepthChanged?.Invoke();
	}

	internal void SetChildBarExtent(double extent) {
		if (this.childBarExtent == extent) return;
		bool wasVisible = this.IsChildBarVisible;
		this.childBarExtent = extent;
		this.raise(nameof(ChildBarExtent));
		if (wasVisible != this.IsChildBarVisible) this.raise(nameof(IsChildBarVisible));
	}

	private void raise(string name) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

	private static ControlTemplate createTemplate() {
		var border = new FrameworkElementFactory(typeof(Border));
		border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
		var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
		presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
		presenter.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ContentTemplateProperty));
		border.AppendChild(presenter);
		var template = new ControlTemplate(typeof(SuperListBoxItem)) { VisualTree = border };
		template.Seal();
		return template;
	}
}
