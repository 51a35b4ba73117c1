using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Controls;

/// <summary>
/// A TextBlock whose tooltip (its own Text unless a ToolTip is set) opens only while the text is
/// cut off: wider than the block on one line, or taller than it when wrapping.
/// </summary>
public class TextBlockWithToolTipWhenTrimmed : TextBlock {
	public TextBlockWithToolTipWhenTrimmed() {
		this.SetBinding(ToolTipProperty, new Binding(nameof(this.Text)) { RelativeSource = RelativeSource.Self });
	}

	protected override void OnToolTipOpening(ToolTipEventArgs e) {
		base.OnToolTipOpening(e);
		if (!this.isTrimmed()) e.Handled = true;
	}

	private bool isTrimmed() {
		if (string.IsNullOrEmpty(this.Text)) return false;
		var text = new FormattedText(this.Text, CultureInfo.CurrentCulture, this.FlowDirection,
				new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
				this.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
		double width = this.ActualWidth - this.Padding.Left - this.Padding.Right;
		double height = this.ActualHeight - this.Padding.Top - this.Padding.Bottom;
		if (this.TextWrapping == TextWrapping.NoWrap) return text.Width > width + 0.5;
		text.MaxTextWidth = System.Math.Max(1, width);
		if (!double.IsNaN(this.LineHeight)) text.LineHeight = this.LineHeight;
		return text.Height > height + 0.5;
	}
}

/// <summary>
/// A TextBox that selects all its text when it gets the keyboard focus, including by a click.
/// </summary>
public class SelectAllTextBox : TextBox {
	protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e) {
		base.OnGotKeyboardFocus(e);
		this.SelectAll();
	}

	/// <summary>
	/// The first click only focuses the box, so the caret it would place does not undo the
	/// selection.
	/// </summary>
	protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
		base.OnPreviewMouseLeftButtonDown(e);
		if (!this.IsKeyboardFocusWithin) {
			this.Focus();
			e.Handled = true;
		}
	}
}
