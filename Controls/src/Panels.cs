using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Controls;

public delegate void ReorderEventHandler(object sender, ReorderEventArgs e);

public class ReorderEventArgs : RoutedEventArgs {
	public ReorderEventArgs(RoutedEvent routedEvent, int oldIndex, int newIndex) : base(routedEvent) {
		this.OldIndex = oldIndex;
		this.NewIndex = newIndex;
	}

	public int OldIndex { get; }
	public int NewIndex { get; }

	protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
		=> ((ReorderEventHandler)genericHandler)(genericTarget, this);
}

/// <summary>
/// A WrapPanel whose children can be dragged onto one another. Dropping child OldIndex on child
/// NewIndex raises the bubbling Reordered event; the panel does not move the children itself (as
/// an items panel its children follow the items source, which the handler reorders).
/// </summary>
public class ReorderableWrapPanel : WrapPanel {
	public static readonly RoutedEvent ReorderedEvent = EventManager.RegisterRoutedEvent(
			"Reordered", RoutingStrategy.Bubble, typeof(ReorderEventHandler), typeof(ReorderableWrapPanel));

	public static void AddReorderedHandler(DependencyObject d, ReorderEventHandler handler) => ((UIElement)d).AddHandler(ReorderedEvent, handler);
	public static void RemoveReorderedHandler(DependencyObject d, ReorderEventHandler handler) => ((UIElement)d).RemoveHandler(ReorderedEvent, handler);

	private UIElement dragged;
	private Point dragStart;
	private bool isDragging;

	public ReorderableWrapPanel() {
		this.Background = Brushes.Transparent;
	}

	protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
		base.OnPreviewMouseLeftButtonDown(e);
		DependencyObject d = e.OriginalSource as DependencyObject;
		while (d != null && VisualTreeHelper.GetParent(d) != this) d = VisualTreeHelper.GetParent(d);
		this.dragged = d as UIElement;
		this.dragStart = e.GetPosition(this);
	}

	protected override void OnPreviewMouseMove(MouseEventArgs e) {
		base.OnPreviewMouseMove(e);
		if (this.dragged == null || this.isDragging || e.LeftButton != MouseButtonState.Pressed) return;
		Vector moved = e.GetPosition(this) - this.dragStart;
		if (Math.Abs(moved.X) >= SystemParameters.MinimumHorizontalDragDistance
				|| Math.Abs(moved.Y) >= SystemParameters.MinimumVerticalDragDistance) {
			this.isDragging = true;
			this.CaptureMouse();
		}
	}

	protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
		base.OnPreviewMouseLeftButtonUp(e);
		if (this.isDragging) {
			int oldIndex = this.InternalChildren.IndexOf(this.dragged);
			int newIndex = this.childIndexAt(e.GetPosition(this));
			this.ReleaseMouseCapture();
			if (oldIndex >= 0 && newIndex >= 0 && newIndex != oldIndex) {
				this.RaiseEvent(new ReorderEventArgs(ReorderedEvent, oldIndex, newIndex));
			}
			e.Handled = true;
		}
		this.dragged = null;
		this.isDragging = false;
	}

	protected override void OnLostMouseCapture(MouseEventArgs e) {
		base.OnLostMouseCapture(e);
		this.dragged = null;
		this.isDragging = false;
	}

	/// <summary>The child under the point, else the child whose centre is nearest.</summary>
	private int childIndexAt(Point p) {
		var boxes = this.InternalChildren.Cast<UIElement>()
				.Select(c => new Rect(c.TranslatePoint(new Point(), this), c.RenderSize)).ToList();
		int hit = boxes.FindIndex(r => r.Contains(p));
		if (hit >= 0 || boxes.Count == 0) return hit;
		return boxes.Select((r, i) => (d: (r.Location + (Vector)r.Size / 2 - p).LengthSquared, i)).Min().i;
	}
}

/// <summary>
/// Lays its children side by side, each at least its desired width, sharing out the rest of the
/// width equally (or squeezing all in proportion when they do not fit); each takes the full
/// height.
/// </summary>
public class FlexRowGrid : Panel {
	protected override Size MeasureOverride(Size availableSize) {
		double width = 0, height = 0;
		foreach (UIElement child in this.InternalChildren) {
			child.Measure(availableSize);
			width += child.DesiredSize.Width;
			height = Math.Max(height, child.DesiredSize.Height);
		}
		return new Size(width, height);
	}

	protected override Size ArrangeOverride(Size finalSize) {
		int n = this.InternalChildren.Count;
		if (n == 0) return finalSize;
		double desired = this.InternalChildren.Cast<UIElement>().Sum(c => c.DesiredSize.Width);
		double extra = (finalSize.Width - desired) / n;
		double scale = desired > finalSize.Width && desired > 0 ? finalSize.Width / desired : 1;
		double left = 0;
		foreach (UIElement child in this.InternalChildren) {
			double w = extra >= 0 ? child.DesiredSize.Width + extra : child.DesiredSize.Width * scale;
			child.Arrange(new Rect(left, 0, w, finalSize.Height));
			left += w;
		}
		return finalSize;
	}
}

/// <summary>
/// The grid that the responsive parts of a view are laid out against; it lays out as a Grid.
/// </summary>
public class ResponsiveReferenceGrid : Grid {
}
