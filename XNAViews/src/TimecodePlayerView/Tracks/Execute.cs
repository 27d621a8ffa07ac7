/*
 * Represents a zero-length execution marker (GO, GOBACK or STOP) at a tick on a track, and lets it
 * react to the mouse. The explicit IMouseInteractive methods update the InAction and MouseOver
 * flags and the Windows Forms cursor, then forward to protected virtual hooks, which are empty
 * here. A press starts an action only when the marker is Selected, and a release or leaving ends
 * it.
 */
using Microsoft.Xna.Framework;
using System;
using System.Drawing;
using Point = Microsoft.Xna.Framework.Point;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks {
    public class Execute : AbstracktTrackBase.TrackChild, IMouseInteractive {

        /// <summary>
        /// Side length for the hit box; IntersectsWith uses the diagonal of a SIZE-by-SIZE square,
        /// about 24.04 for 17.
        /// </summary>
        internal const int SIZE = 17;

        public enum EExecutionType { GO, GOBACK, STOP }

        public override long Ticks { get; set; }

        /// <summary>
        /// A marker has no duration, so its end always equals its start and cannot be set
        /// separately.
        /// </summary>
        public override long TicksEnd {
            get { return Ticks; }
            set { throw new NotSupportedException(); }
        }

        public ExecutorTrack Parent { get; internal set; }

        public EExecutionType ExecutionType { get; private set; }

        public Execute(long ticks, EExecutionType executionType) {
            Ticks = ticks;
            SetExecutionType(executionType);
        }

        public void SetExecutionType(EExecutionType executionType) {
            ExecutionType = executionType;
        }

        public override string ToString() {
            return string.Format("Execute | Ticks: {0} | ExecutionType: {1}", Ticks, ExecutionType);
        }

        #region Körperlichkeit

        public bool CanInteract { get; protected set; }
        public bool InAction { get; protected set; }
        private bool mouseOver = false;
        public bool MouseOver {
            get { return mouseOver; }
            private set {
                // Only a change from false to true raises the enter event, so repeated moves over
                // the marker fire it once; leaving is reported by RaiseMouseLeave.
                if (mouseOver != value) {
                    mouseOver = value;
                    if (mouseOver) ((IMouseInteractive)this).RaiseMouseEnter();
                }
            }
        }

        void IMouseInteractive.RaiseMouseClick(Point point) {
            OnMouseClick(point);
        }
        void IMouseInteractive.RaiseMouseDoubleClick(Point point) {
            OnMouseDoubleClick(point);
        }
        void IMouseInteractive.RaiseMouseUp(Point point) {
            InAction = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
            OnMouseUp(point);
        }
        void IMouseInteractive.RaiseMouseDown(Point point) {
            // Presses on an unselected marker are ignored, leaving InAction false and the cursor
            // unchanged.
            if (Selected) {
                InAction = true;
                System.Windows.Forms.Cursor.Current = CustomCursor.CustomCursorManager.getInstance().Cursors.Find(k => string.Equals(k.Key, "MoveHorizontal")).Value;
                OnMouseDown(point);
            }
        }
        void IMouseInteractive.RaiseMouseMove(Point point) {
            MouseOver = true;
            // The hand cursor is set only while no action is running and the left button is up, so
            // during a drag the horizontal-move cursor is kept.
            if (!InAction && Microsoft.Xna.Framework.Input.Mouse.GetState().LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released) {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
            }
            OnMouseMove(point);
        }
        void IMouseInteractive.RaiseMouseLeave() {
            MouseOver = false;
            InAction = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            OnMouseLeave();
        }
        void IMouseInteractive.RaiseMouseEnter() {
            OnMouseEnter();
        }
        protected virtual void OnMouseClick(Point point) { }
        protected virtual void OnMouseDoubleClick(Point point) { }
        protected virtual void OnMouseUp(Point point) { }
        protected virtual void OnMouseDown(Point point) { }
        protected virtual void OnMouseMove(Point point) { }
        protected virtual void OnMouseLeave() { }
        protected virtual void OnMouseEnter() { }

        bool IMouseInteractive.IntersectsWith(RectangleF rectangle, params float[] x) {
            // x[0] is the vertical centre and x[1] a horizontal size, so at least two values are
            // needed; with x[1]=10 the width is about 14.14 and the box spans Ticks±7.07.
            float height = (float)Math.Sqrt(SIZE * SIZE * 2);
            float width = (float)Math.Sqrt(x[1] * x[1] + x[1] * x[1]);
            RectangleF r = new RectangleF(Ticks - width / 2, x[0] - height / 2, width, height);
            return rectangle.IntersectsWith(r);
        }

        #endregion
    }
}
