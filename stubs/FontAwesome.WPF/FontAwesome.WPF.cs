// Stand-in for the FontAwesome.WPF icon package (not served by the package registry here).
// It offers only what the views use: ImageAwesome and FontAwesome with Icon and Foreground, and
// the icons they name. Every icon is drawn as a blank placeholder of the element's size.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF;

public enum FontAwesomeIcon {
	None,
	AngleDown,
	Crosshairs,
	Minus,
	MinusCircle,
	Plus,
	PlusCircle,
	Search,
	Times,
}

/// <summary>
/// An icon as an image. The placeholder is a transparent square, so the image takes the size it is
/// given (Width and Height) and shows nothing.
/// </summary>
public class ImageAwesome : Image {
	private static readonly ImageSource blankGlyph = createBlankGlyph();

	public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
			nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome), new PropertyMetadata(FontAwesomeIcon.None));
	public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
			nameof(Foreground), typeof(Brush), typeof(ImageAwesome), new PropertyMetadata(Brushes.Black));

	public ImageAwesome() {
		this.Source = blankGlyph;
	}

	public FontAwesomeIcon Icon {
		get => (FontAwesomeIcon)this.GetValue(IconProperty);
		set => this.SetValue(IconProperty, value);
	}

	public Brush Foreground {
		get => (Brush)this.GetValue(ForegroundProperty);
		set => this.SetValue(ForegroundProperty, value);
	}

	private static ImageSource createBlankGlyph() {
		var drawing = new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, 1, 1)));
		var image = new DrawingImage(drawing);
		image.Freeze();
		return image;
	}
}

/// <summary>
/// An icon as text, for use among inlines. The placeholder glyph is an en space.
/// </summary>
public class FontAwesome : TextBlock {
	public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
			nameof(Icon), typeof(FontAwesomeIcon), typeof(FontAwesome), new PropertyMetadata(FontAwesomeIcon.None));

	public FontAwesome() {
		this.Text = "\u2002";
	}

	public FontAwesomeIcon Icon {
		get => (FontAwesomeIcon)this.GetValue(IconProperty);
		set => this.SetValue(IconProperty, value);
	}
}
