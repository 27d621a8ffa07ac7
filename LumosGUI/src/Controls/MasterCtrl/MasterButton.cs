/*
 * Tracks whether the button is held by the left mouse button or the space key, shows it in orange
 * while held, and reports each change. Press handlers set Active, while release handlers and focus
 * loss clear it; the setter alone applies colours and raises the event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LumosControls.Controls;

namespace Lumos.GUI.Controls.MasterCtrl
{
    /// <summary>
    /// A push button that is active while it is held down (mouse or space key); each press and
    /// each release raises ActiveChanged, so the kernel is told of both.
    /// </summary>
    public class MasterButton : LumosButton
    {
        private bool _active;

        public event EventHandler ActiveChanged;

        public bool Active
        {
            get { return _active; }
            private set
            {
                // Repeated values return early, so holding space sends many auto-repeated KeyDowns
                // but raises ActiveChanged only once.
                if (_active == value)
                    return;
                _active = value;
                BackColor = value ? Color.Orange : SystemColors.Control;
                // Visual-style painting would hide BackColor, so it is switched off while active
                // and restored afterwards.
                UseVisualStyleBackColor = !value;
                if (ActiveChanged != null)
                    ActiveChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            if (mevent.Button == MouseButtons.Left)
                Active = true;
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            if (mevent.Button == MouseButtons.Left)
                Active = false;
        }

        protected override void OnKeyDown(KeyEventArgs kevent)
        {
            base.OnKeyDown(kevent);
            if (kevent.KeyCode == Keys.Space)
                Active = true;
        }

        protected override void OnKeyUp(KeyEventArgs kevent)
        {
            base.OnKeyUp(kevent);
            if (kevent.KeyCode == Keys.Space)
                Active = false;
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Focus can leave while the key or button is still down, so the matching release would
            // never arrive here; clearing keeps the button from staying active.
            Active = false;
        }
    }
}
