using System.Windows.Controls;
using System.Windows.Input;

namespace Zenbera.Views;

/// <summary>
/// Provides a scroll viewer control where mouse scrolling doesn't occur when the Ctrl key is held.
/// </summary>
/// <remarks>
/// WPF Datagrids seem not able to disable the scroll wheel effect when Ctrl is held. This control is a workaround.
/// </remarks>
internal class ScrollViewerWithNoScrollWheelWhenCtrlHeld : ScrollViewer
{
    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        // Either Ctrl key suppresses scrolling. Skipping the base call leaves the event unhandled,
        // so it keeps routing to ancestors.
        if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
        {
            base.OnMouseWheel(e);
        }
    }
}
