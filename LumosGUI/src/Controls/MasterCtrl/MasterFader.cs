using System.Windows.Forms;
using LumosControls.Controls;

namespace Lumos.GUI.Controls.MasterCtrl
{
    /// <summary>
    /// The fader of a master strip. IsInMouseAction is true while the user holds it with the
    /// mouse, so values coming from the kernel then don't move it under the user's hand.
    /// </summary>
    public class MasterFader : LumosTrackBar
    {
        public bool IsInMouseAction { get; private set; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            IsInMouseAction = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            IsInMouseAction = false;
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            base.OnLostFocus(e);
            IsInMouseAction = false;
        }
    }
}
