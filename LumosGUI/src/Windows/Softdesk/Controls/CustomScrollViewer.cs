using System.Windows.Controls;
using System.Windows.Input;

namespace Lumos.GUI.Windows.Softdesk.Controls
{
    /// <summary>
    /// The scroll viewer of a softdesk: with Ctrl or Alt held the mouse wheel zooms the desk
    /// (Softdesk_OnPreviewMouseWheel), so the viewer does not scroll then.
    /// </summary>
    public class CustomScrollViewer : ScrollViewer
    {
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                return;
            base.OnMouseWheel(e);
        }
    }
}
