/*
 * A user control that shows a header and, when clicked or asked through RequestOpen, opens a popup
 * holding a copy of the header plus content built from a template, both bound to its DataContext.
 * Opening takes mouse capture over the control's subtree. Closing releases that capture, and the
 * LostMouseCapture handler then tears the popup down, unless the capture moved to a descendant or
 * should be taken back. placePopup offers four corner placements in device pixels, ordered by the
 * two Prefer properties. After the popup opens, Popup_Opened works out which corner was used and
 * draws an outline that joins the header tab to the dropdown body.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Zenbera.Views 
{
	public partial class DropdownButton : UserControl 
	{
		/// <summary>
		/// Width in DIPs of the shadow strip kept along the popup's right and bottom edges. The
		/// sizing in HeaderBorder_SizeChanged, the placement offsets and the outline geometry all
		/// subtract or add it.
		/// </summary>
		public const Double ShadowThickness = 5.0;

		public static readonly DependencyProperty headerTemplateProperty =
			DependencyProperty.Register(
				"HeaderTemplate",
				typeof(DataTemplate),
				typeof(DropdownButton),
				new FrameworkPropertyMetadata(null, new PropertyChangedCallback(onHeaderTemplateChanged))
			);

		public DataTemplate HeaderTemplate {
			get { return (DataTemplate)GetValue(headerTemplateProperty); }
			set { SetValue(headerTemplateProperty, value); }
		}

		/// <summary>
		/// Each static callback only forwards to the instance method of the same name on the
		/// DropdownButton whose property changed.
		/// </summary>
		private static void onHeaderTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			((DropdownButton)sender).onHeaderTemplateChanged();
		}

		public static readonly DependencyProperty dropdownTemplateProperty =
			DependencyProperty.Register(
				"DropdownTemplate",
				typeof(DataTemplate),
				typeof(DropdownButton),
				new FrameworkPropertyMetadata(null, new PropertyChangedCallback(onDropdownTemplateChanged))
			);

		public DataTemplate DropdownTemplate {
			get { return (DataTemplate)GetValue(dropdownTemplateProperty); }
			set { SetValue(dropdownTemplateProperty, value); }
		}

		private static void onDropdownTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			((DropdownButton)sender).onDropdownTemplateChanged();
		}

		/// <summary>
		/// When non-null, this selector replaces DropdownTemplate. It is called with
		/// DropdownTemplateDiscriminant as the item and this control as the container.
		/// </summary>
		public static readonly DependencyProperty dropdownTemplateSelectorProperty =
			DependencyProperty.Register(
				"DropdownTemplateSelector",
				typeof(DataTemplateSelector),
				typeof(DropdownButton),
				new FrameworkPropertyMetadata(null, new PropertyChangedCallback(onDropdownTemplateSelectorChanged))
			);

		public DataTemplateSelector DropdownTemplateSelector {
			get { return (DataTemplateSelector)GetValue(dropdownTemplateSelectorProperty); }
			set { SetValue(dropdownTemplateSelectorProperty, value); }
		}

		private static void onDropdownTemplateSelectorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			((DropdownButton)sender).onDropdownTemplateSelectorChanged();
		}

		public static readonly DependencyProperty dropdownTemplateDiscriminantProperty =
			DependencyProperty.Register(
				"DropdownTemplateDiscriminant",
				typeof(Object),
				typeof(DropdownButton),
				new FrameworkPropertyMetadata(null, new PropertyChangedCallback(onDropdownTemplateDiscriminantChanged))
			);

		public Object DropdownTemplateDiscriminant {
			get { return GetValue(dropdownTemplateDiscriminantProperty); }
			set { SetValue(dropdownTemplateDiscriminantProperty, value); }
		}

		private static void onDropdownTemplateDiscriminantChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			((DropdownButton)sender).onDropdownTemplateDiscriminantChanged();
		}

		/// <summary>
		/// PreferLeftAlignment and PreferBottomDropdown only change the order of the candidate
		/// placements in placePopup. WPF still falls back to the other corners when the preferred
		/// one does not fit.
		/// </summary>
		public static readonly DependencyProperty preferLeftAlignmentProperty =
			DependencyProperty.Register(
				"PreferLeftAlignment",
				typeof(Boolean),
				typeof(DropdownButton),
                new FrameworkPropertyMetadata(true)
			);

		public Boolean PreferLeftAlignment {
			get { return (Boolean)GetValue(preferLeftAlignmentProperty); }
			set { SetValue(preferLeftAlignmentProperty, value); }
		}

		public static readonly DependencyProperty preferBottomDropdownProperty =
			DependencyProperty.Register(
				"PreferBottomDropdown",
				typeof(Boolean),
				typeof(DropdownButton),
				new FrameworkPropertyMetadata(true)
			);

		public Boolean PreferBottomDropdown {
			get { return (Boolean)GetValue(preferBottomDropdownProperty); }
			set { SetValue(preferBottomDropdownProperty, value); }
		}

		/// <summary>
		/// Works as a one-shot trigger: setting it to true opens the dropdown, and
		/// onRequestOpenChanged then resets it to false.
		/// </summary>
		public static readonly DependencyProperty requestOpenProperty =
			DependencyProperty.Register(
				"RequestOpen",
				typeof(Boolean),
				typeof(DropdownButton),
				new FrameworkPropertyMetadata(false, new PropertyChangedCallback(onRequestOpenChanged))
			);

		public Boolean RequestOpen {
			get { return (Boolean)GetValue(requestOpenProperty); }
			set { SetValue(requestOpenProperty, value); }
		}

		private static void onRequestOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args) {
			((DropdownButton)sender).onRequestOpenChanged();
		}

		/// <summary>
		/// When true, closeDropdown leaves the popup open even after the mouse capture has been
		/// released.
		/// </summary>
		public static readonly DependencyProperty debugKeepOpenProperty =
			DependencyProperty.Register(
				"DebugKeepOpen",
				typeof(Boolean),
				typeof(DropdownButton),
                new FrameworkPropertyMetadata(false)
			);

		public Boolean DebugKeepOpen {
			get { return (Boolean)GetValue(debugKeepOpenProperty); }
			set { SetValue(debugKeepOpenProperty, value); }
		}

		public DropdownButton() {
			this.InitializeComponent();

			// WPF calls placePopup whenever it positions the popup, which only happens if the
			// popup's Placement is Custom.
			Popup.CustomPopupPlacementCallback = placePopup;

			// These handlers are attached to this control. Got and lost capture events from
			// descendants bubble up to them as well, which is what lets onGotMouseCapture track a
			// child that takes the capture.
			Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(this, onPreviewMouseDownOutsideCapturedElement);
			Mouse.AddGotMouseCaptureHandler(this, onGotMouseCapture);
			Mouse.AddLostMouseCaptureHandler(this, onLostMouseCapture);

			// The IsOpen flag lets the shared header template tell the in-place header (false)
			// apart from the copy shown inside the popup (true).
			HeaderPresenter.IsOpen = false;
			DropdownHeaderPresenter.IsOpen = true;
		}

		public Boolean IsDropdownOpen {
			get { return Popup.IsOpen; }
		}

		/// <summary>
		/// Public entry point that does nothing when the popup is already closed.
		/// </summary>
		public void CloseDropdown() {
			if (Popup.IsOpen) {
				closeDropdown();
			}
		}

		/// <summary>
		/// The header presenter is updated at once. The popup's copy is only updated while the
		/// popup is open, because openDropdown assigns the templates each time it opens and
		/// closeDropdown clears them.
		/// </summary>
		private void onHeaderTemplateChanged() {
			HeaderPresenter.ContentTemplate = this.HeaderTemplate;
			if(Popup.IsOpen) {
				this.DropdownHeaderPresenter.ContentTemplate = this.HeaderTemplate;
				this.DropdownHeaderPresenter.Content = this.DataContext;
			}
		}

		private void onDropdownTemplateChanged() {
			if(Popup.IsOpen) {
				this.DropdownPresenter.ContentTemplate = this.DropdownTemplate;
			}
		}

		/// <summary>
		/// Same selection rule as openDropdown: the selector's result if a selector is set,
		/// otherwise DropdownTemplate. Applied only while the popup is open.
		/// </summary>
		private void onDropdownTemplateSelectorChanged() {
			if(Popup.IsOpen) {
				this.DropdownPresenter.ContentTemplate =
					this.DropdownTemplateSelector == null ? this.DropdownTemplate
						: this.DropdownTemplateSelector.SelectTemplate(this.DropdownTemplateDiscriminant, this);
			}
		}

		private void onDropdownTemplateDiscriminantChanged() {
			if(Popup.IsOpen) {
				this.DropdownPresenter.ContentTemplate =
					this.DropdownTemplateSelector == null ? this.DropdownTemplate
						: this.DropdownTemplateSelector.SelectTemplate(this.DropdownTemplateDiscriminant, this);
			}
		}

		/// <summary>
		/// Marking mouse down and mouse up as handled keeps clicks on the header or dropdown from
		/// bubbling to ancestor elements.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e) {
			base.OnMouseDown(e);
			e.Handled = true;
		}

		protected override void OnMouseUp(MouseButtonEventArgs e) {
			base.OnMouseUp(e);
			e.Handled = true;
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e) {
			base.OnMouseWheel(e);
			// If the dropdown is open, always mark the wheel event as handled so that the (probable)
			// parent scrollviewer doesn't scroll when the mouse is over the header or dropdown.
			if (Popup.IsOpen) {
				e.Handled = true;
			}
		}

		private void onRequestOpenChanged() {
			if (RequestOpen) {
                if(!Popup.IsOpen)
				    openDropdown();
				// Resetting through the dispatcher queue lets a later assignment of true raise the
				// change again. The reset itself re-enters this callback with false, which does
				// nothing.
				Dispatcher.CurrentDispatcher.BeginInvoke(new Func<Boolean>(() => RequestOpen = false));
			}
		}

		/// <summary>
		/// Toggles the dropdown. The event is marked handled so that the click does not also reach
		/// the popup-side logic.
		/// </summary>
		private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			if (Popup.IsOpen) {
				closeDropdown();
			} else {
				openDropdown();
			}
			e.Handled = true;
		}

		private void DropdownHeaderPresenter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			closeDropdown();
		}

		/// <summary>
		/// Nothing happens unless the subtree capture succeeds. The header copy is given the
		/// in-place header's actual size so that it lines up exactly over the header.
		/// </summary>
		private void openDropdown() {
			if (Mouse.Capture(this, CaptureMode.SubTree))
				if (!Popup.IsOpen)
				{
					DropdownHeaderPresenter.Width = HeaderPresenter.ActualWidth;
					DropdownHeaderPresenter.Height = HeaderPresenter.ActualHeight;
					DropdownHeaderPresenter.ContentTemplate = HeaderTemplate;
					DropdownHeaderPresenter.Content = DataContext;
					DropdownPresenter.ContentTemplate = DropdownTemplateSelector == null ? DropdownTemplate
						: DropdownTemplateSelector.SelectTemplate(DropdownTemplateDiscriminant, this);
					DropdownPresenter.Content = DataContext;
					Popup.IsOpen = true;
				}
		}

		private void closeDropdown() {
			// If this control holds the capture, releasing it raises onLostMouseCapture, which
			// calls closeDropdown again. On that second pass Mouse.Captured is no longer this
			// control, so the else branch clears the templates and content and closes the popup.
			if (Mouse.Captured == this) { // Dropdown was still open, too, so trigger releasing the mouse capture which does the actual closing.
				ReleaseMouseCapture();
			} else {
				if (Popup.IsOpen && !DebugKeepOpen) {
					DropdownHeaderPresenter.ContentTemplate = null;
					DropdownPresenter.ContentTemplate = null;
					DropdownPresenter.Content = null;
					Popup.IsOpen = false;
				}
			}
		}

		/// <summary>
		/// A press outside the captured subtree closes the dropdown through the dispatcher queue,
		/// and the press is marked handled so the outside element does not act on it. If a recorded
		/// child holds the capture instead, the child is only flagged as canceled so that
		/// onLostMouseCapture will not take the capture back.
		/// </summary>
		private void onPreviewMouseDownOutsideCapturedElement(object sender, MouseButtonEventArgs args) {
			if (Mouse.Captured == this) {
				Dispatcher.BeginInvoke(new Action(closeDropdown));
				args.Handled = true;
			} else if (Mouse.Captured == currentCapturedChild) {
				currentCapturedChildWasCanceled = true;
			}
		}

		/// <summary>
		/// currentCapturedChild is the descendant that last took the mouse capture, or null if this
		/// control took it. currentCapturedChildWasCanceled records whether an outside press ended
		/// that child's capture.
		/// </summary>
		private Object currentCapturedChild;
		private Boolean currentCapturedChildWasCanceled;

		/// <summary>
		/// OriginalSource is the element that received the capture. A new child capture resets the
		/// canceled flag.
		/// </summary>
		private void onGotMouseCapture(object sender, MouseEventArgs args) {
			if (args.OriginalSource == this) {
				currentCapturedChild = null;
			} else {
				currentCapturedChild = args.OriginalSource;
				currentCapturedChildWasCanceled = false;
			}
		}

		private void onLostMouseCapture(object sender, MouseEventArgs args) {
			IInputElement newMouseCapture = Mouse.Captured;
			// When the capture moves to a descendant (for example an inner control opening its own
			// popup), the dropdown stays open and nothing is done. Otherwise the handler decides
			// whether to take the capture back or close.
			if (!(newMouseCapture != null && isDescendentElement(newMouseCapture))) {
				// The hit test uses the bounds of DropdownPresenter itself. For a 200x120
				// presenter, a point at (-3, 50) counts as outside the popup.
				Point positionInPopup = args.GetPosition(DropdownPresenter);
				Boolean hitTestInPopup = positionInPopup.X >= 0.0 && positionInPopup.X <= DropdownPresenter.ActualWidth
					&& positionInPopup.Y >= 0.0 && positionInPopup.Y <= DropdownPresenter.ActualHeight;
				// A press that is still held over the header or the dropdown is treated as a drag
				// within the control, so the dropdown keeps capture rather than closing.
				Boolean isDragInsideMargins = (HeaderBorder.IsMouseOver || hitTestInPopup) && (
					args.LeftButton == MouseButtonState.Pressed
					|| args.MiddleButton == MouseButtonState.Pressed
					|| args.RightButton == MouseButtonState.Pressed
				);
				// True when the element losing capture is the recorded child and no outside press
				// canceled it, meaning the child ended its own capture.
				Boolean isColorChooserBeingClosedBySelection = args.OriginalSource == currentCapturedChild && !currentCapturedChildWasCanceled;
				if (isDragInsideMargins || isColorChooserBeingClosedBySelection) {
					// Taking the capture back keeps the dropdown open. If the capture cannot be
					// taken, the dropdown closes instead.
					if (!Mouse.Capture(this, CaptureMode.SubTree)) {
						closeDropdown();
					}
				} else {
					closeDropdown();
				}
			}
		}

		// Visual parents of mouse-captured FrameworkElements are expected to be connected to
		// logical parents all the way up to the element that has captured the mouse, so this
		// method indirectly checks whether the visual parent of a mouse-captured UIElement
		// is a descendent of the element that has captured the mouse.
		private Boolean isDescendentElement(Object potentialDescendent) {
			// Walks upward from the element, following the visual parent and falling back to the
			// logical parent when there is none. It returns true on reaching this control or the
			// popup's child, or when any logical parent is a Popup. Exceptions from either
			// GetParent call are treated as having no parent.
			UIElement popupChild = Popup.Child;
			DependencyObject element = potentialDescendent as DependencyObject;
			while (element != null) {
				if (element == this || element == popupChild) return true;

				DependencyObject lparent = null;
				try {
					lparent = LogicalTreeHelper.GetParent(element);
				} catch {}
				if (lparent is Popup) return true;

				DependencyObject vparent = null;
				try {
					vparent = VisualTreeHelper.GetParent(element);
				} catch {}

				element = vparent == null ? lparent : vparent;
			}
			return false;
		}

		/// <summary>
		/// Keeps the dropdown at least as wide as the header plus the shadow. It also reserves the
		/// header's height above and below the presenter, so the header tab fits at whichever end
		/// the popup opens. For example, an 80x24 header gives MinWidth 85 and Margin (0, 24, 0,
		/// 29).
		/// </summary>
		private void HeaderBorder_SizeChanged(object sender, SizeChangedEventArgs e) {
			this.DropdownGrid.MinWidth = e.NewSize.Width + ShadowThickness;
			this.DropdownPresenter.Margin = new Thickness(
				0.0,
				e.NewSize.Height,
				0.0,
				e.NewSize.Height + ShadowThickness
			);
		}

		/// <summary>
		/// Scales DIPs by the device transform, for example 5 DIPs at a scale of 1.5 gives 7.5
		/// pixels. Without a PresentationSource the value is returned unchanged.
		/// </summary>
		private double toDevicePixelsX(double xDIPs) {
			PresentationSource source = PresentationSource.FromVisual(this);
			return source == null ? xDIPs : xDIPs * source.CompositionTarget.TransformToDevice.M11;
		}

		private double toDevicePixelsY(double yDIPs) {
			PresentationSource source = PresentationSource.FromVisual(this);
			return source == null ? yDIPs : yDIPs * source.CompositionTarget.TransformToDevice.M22;
		}

		/// <summary>
		/// The sizes and offsets here are in device pixels, relative to the placement target's
		/// top-left corner. Bottom placements put the popup's top one header height above the
		/// target's bottom, so the header copy covers the header. Top placements make the popup end
		/// one header height plus the shadow below the target's top. Right placements line up the
		/// popup's right edge, minus the shadow, with the target's right edge. For a 100x30 target,
		/// a 30-pixel header and a 200x150 popup at scale 1, the offsets are bottomLeft (0,0),
		/// bottomRight (-95,0), topLeft (0,-115) and topRight (-95,-115).
		/// </summary>
		public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset) {
            Double headerHeightInDevicePixels = toDevicePixelsY(HeaderBorder.ActualHeight);
            Double xShadowInDevicePixels = toDevicePixelsX(ShadowThickness);
			CustomPopupPlacement bottomLeft = new CustomPopupPlacement(
				new Point(0.0, targetSize.Height - headerHeightInDevicePixels),
				PopupPrimaryAxis.Horizontal
			);
			CustomPopupPlacement bottomRight = new CustomPopupPlacement(
				new Point(targetSize.Width - popupSize.Width + xShadowInDevicePixels, targetSize.Height - headerHeightInDevicePixels),
				PopupPrimaryAxis.Horizontal
			);
			CustomPopupPlacement topLeft = new CustomPopupPlacement(
				new Point(0.0, - popupSize.Height + headerHeightInDevicePixels + xShadowInDevicePixels),
				PopupPrimaryAxis.Horizontal
			);
			CustomPopupPlacement topRight = new CustomPopupPlacement(
				new Point(targetSize.Width - popupSize.Width + xShadowInDevicePixels, - popupSize.Height + headerHeightInDevicePixels + xShadowInDevicePixels),
				PopupPrimaryAxis.Horizontal
			);
			// WPF tries the placements in array order and uses the first one that fits on screen,
			// so the preferred corner comes first and its mirror images follow.
			return PreferBottomDropdown
				? PreferLeftAlignment 
					? new CustomPopupPlacement[] { bottomLeft, bottomRight, topLeft, topRight }
					: new CustomPopupPlacement[] { bottomRight, bottomLeft, topRight, topLeft }
				: PreferLeftAlignment
					? new CustomPopupPlacement[] { topLeft, topRight, bottomLeft, bottomRight }
					: new CustomPopupPlacement[] { topRight, topLeft, bottomRight, bottomLeft };
		}

		private void Popup_Opened(object sender, EventArgs e) {
			// The header's centre is mapped into the popup child's coordinates. If it lies below
			// the child's middle, the popup opened above the header. If it lies left of the
			// middle, the popup is left-aligned.
			Point newPopupOpenLocation = HeaderBorder.TranslatePoint(new Point(0.5 * HeaderBorder.ActualWidth, 0.5 * HeaderBorder.ActualHeight), Popup.Child);
			Boolean isTopPlacement = newPopupOpenLocation.Y > 0.5 * Popup.Child.RenderSize.Height;
			Boolean isLeftPlacement = newPopupOpenLocation.X < 0.5 * Popup.Child.RenderSize.Width;
			Double buttonWidth = this.HeaderBorder.ActualWidth, buttonHeight = this.HeaderBorder.ActualHeight;
			Double width = Popup.Child.RenderSize.Width, height = Popup.Child.RenderSize.Height;
			// Each branch draws a closed outline around the header tab and the dropdown body,
			// leaving the shadow strip outside it. It then places the header copy on the tab. For
			// a 100x30 header and a 205x185 child opened top-left, the header copy goes to (0,
			// 150).
			if (isTopPlacement) {
				if (isLeftPlacement) {
					StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext context = geometry.Open()) {
                        context.BeginFigure(GeometryHelpers.RoundToHalf(new Point(0.0, buttonHeight)), true, true);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(0.0, height - ShadowThickness - 1.0)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(buttonWidth - 1.0, height - ShadowThickness - 1.0)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(buttonWidth - 1.0, height - buttonHeight - ShadowThickness)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness, height - buttonHeight - ShadowThickness)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness, buttonHeight)), true, false);
                    }
                    // Freezing the geometry makes it read-only before it is assigned to the Path.
                    geometry.Freeze();
                    Path.Data = geometry;
                    Canvas.SetLeft(DropdownHeaderPresenter, 0.0);
                    Canvas.SetTop(DropdownHeaderPresenter, height - buttonHeight - ShadowThickness);
				} else {
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext context = geometry.Open()) {
                        context.BeginFigure(GeometryHelpers.RoundToHalf(new Point(0.0, buttonHeight)), true, true);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness - 1.0, buttonHeight)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness - 1.0, height - ShadowThickness - 1.0)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness - buttonWidth, height - ShadowThickness - 1.0)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness - buttonWidth, height - buttonHeight - ShadowThickness)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(0.0, height - buttonHeight - ShadowThickness)), true, false);
                    }
                    geometry.Freeze();
                    Path.Data = geometry;
                    Canvas.SetLeft(DropdownHeaderPresenter, width - ShadowThickness - buttonWidth);
                    Canvas.SetTop(DropdownHeaderPresenter, height - buttonHeight - ShadowThickness);
				}
			} else {
				// Bottom placements put the tab at the top. In the left case the outline starts at
				// the child's origin and goes down the left edge, and the header copy sits at (0,
				// 0).
				if (isLeftPlacement) {
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext context = geometry.Open()) {
                        context.BeginFigure(GeometryHelpers.RoundToHalf(new Point(0.0, 0.0)), true, true);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(0.0, height - buttonHeight - ShadowThickness)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness, height - buttonHeight - ShadowThickness)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness, buttonHeight)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(buttonWidth - 1.0, buttonHeight)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(buttonWidth - 1.0, 0.0)), true, false);
                    }
                    geometry.Freeze();
                    Path.Data = geometry;
                    Canvas.SetLeft(DropdownHeaderPresenter, 0.0);
                    Canvas.SetTop(DropdownHeaderPresenter, 0.0);
				} else {
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext context = geometry.Open()) {
                        context.BeginFigure(GeometryHelpers.RoundToHalf(new Point(0.0, buttonHeight)), true, true);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(0.0, height - buttonHeight - ShadowThickness)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness - 1.0, height - buttonHeight - ShadowThickness)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness - 1.0, 0.0)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness - buttonWidth, 0.0)), true, false);
                        context.LineTo(GeometryHelpers.RoundToHalf(new Point(width - ShadowThickness - buttonWidth, buttonHeight)), true, false);
                    }
                    geometry.Freeze();
                    Path.Data = geometry;
                    Canvas.SetLeft(DropdownHeaderPresenter, width - ShadowThickness - buttonWidth);
                    Canvas.SetTop(DropdownHeaderPresenter, 0.0);
				}
			}
		}
	}
}
