using System.Windows;
using System.Windows.Controls;

namespace Zenbera.Views;

/// <summary>
/// A TextBox that does not resize to content. This is useful in situations where we'd like to nest a text box inside another control that should not
/// dynamically resize as the contents of the TextBox changes it's size.
/// </summary>
/// <remarks>
/// This custom control was created to deal with the situation where a TitleBar TabControl is
/// used in conjunction with a <see cref="RenameableTextBox"/>. In that situation each tab should be of the same size, but this was not the case
/// because the measure pass would measure the TextBox with "DesiredSize" such that when it expanded to enter edit mode, the enclosing tab would
/// also expand.
/// TextBox derives from Control which derives from FrameworkElement, a custom control is created by overriding the MeasureOverride method and
/// providing a measurement of zero-size.
/// </remarks>
public class TextBoxWithNoSizeToContent : TextBox {
    /// <summary>
    /// Reporting a zero desired size means the parent never grows with the text length. The box
    /// gets only the space the parent arranges for it, so its visible size must come from the
    /// container or from explicit sizing.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
        => new Size(0, 0);
}
