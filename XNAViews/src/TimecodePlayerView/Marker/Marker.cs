/*
 * A timeline marker at a tick position. When Zoom is assigned, the marker maps Ticks to a
 * horizontal pixel X. It draws itself as a vertical line with a fading triangle head in the header
 * band. The explicit IMouseInteractive members update shared state (InAction, MouseOver, the
 * Windows cursor) and then call a protected virtual On... hook. Subclasses change behaviour by
 * overriding those hooks and Selfdraw, DefaultColor, Draw and intersectsWith. While InAction is
 * set, mouse moves convert the pointer position back into Ticks.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.symefen.lumos.XNAViews.CustomCursor;
using static org.symefen.lumos.XNAViews.TimecodePlayerView.Timecode;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Marker
{
    public class Marker : ITimecodeChild, IMouseInteractive
    {

        #region Properties

        /// <summary>
        /// These are the half-width and height of the triangle head in pixels. They are also used
        /// for hit boxes and for the cursor clip strip.
        /// </summary>
        protected const float TRIANGLESIZEWIDTH = 10;
        protected const float TRIANGLESIZEHEIGHT = 14;

        private System.Drawing.Color color;
        private float ticks;
        private float zoom;
        private float x;

        /// <summary>
        /// A fixed 20 pixels, twice TRIANGLESIZEWIDTH; subclasses add their own extent.
        /// </summary>
        public virtual float Width
        {
            get
            {
                return 20;
            }
        }

        public float WidthOffset { get { return Marker.TRIANGLESIZEWIDTH; } }

        public System.Drawing.Color Color
        {
            get { return this.color; }
            // Keeps the XNA colour in step and then lets subclasses derive further colours through
            // OnXnaColorChange. The constructor also goes through here, so those overrides run
            // before a subclass constructor body.
            set
            {
                this.color = value;

                this.XnaColor = new Microsoft.Xna.Framework.Color(value.R, value.G, value.B, value.A);
                this.OnXnaColorChange();
            }
        }


        protected Microsoft.Xna.Framework.Color XnaColor { get; set; }

        public float Ticks
        {
            get
            {
                return ticks;
            }
            // Setting Ticks does not move X; X is recomputed only when Zoom is assigned.
            set
            {
                this.ticks = value;
            }
        }

        public float Zoom
        {
            get
            {
                return zoom;
            }
            set
            {
                zoom = value;

                // This is the pixel position without scrolling. For example, ticks 500000 at zoom
                // 20 gives 500000 / 100000 * 20 = 100.
                this.X = this.ticks / 100000 * zoom;

                // Runs after X is updated, so overrides can rescale their own pixel extents.
                this.OnZoomChange();
            }
        }

        public float X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }

        /// <summary>
        /// Gibt an ob der Marker selber die Dreieck oben gezeichnet hat. Der Defauklt Wert ist false.
        /// </summary>
        protected virtual bool Selfdraw
        {
            get
            {
                return false;
            }
        }

        protected virtual System.Drawing.Color DefaultColor
        {
            get
            {
                return System.Drawing.Color.Blue;
            }
        }

        #endregion Properties
        #region Constructor

        public Marker()
        {
            this.CanInteract = true;

            // DefaultColor is virtual, so this picks up the subclass colour (for example red for
            // the cursor marker) before the subclass constructor body runs.
            this.Color = this.DefaultColor;
        }
        #endregion Constructor

        #region Init

        /// <summary>
        /// Sealed and empty, so no marker subclass can hook into Init.
        /// </summary>
        protected sealed override void Init()
        {
        }

        #endregion Init

        #region Draw

        internal void DrawInternal(Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice, Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.BasicEffect basicEffect, float height)
        {
            // Applies the first pass of the effect as the caller configured it; the default line
            // and triangle below are drawn with it.
            basicEffect.CurrentTechnique.Passes[0].Apply();

            if (!this.Selfdraw)
            {
                // A line from the bottom of the header down to the given height at X.
                GraphicsDevice.DrawUserPrimitives(
                    Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList,
                    new VertexPositionColor[] {
                    new VertexPositionColor(new Vector3(X, TimecodePlayerView.HEADERHEIGHT, 0), XnaColor),
                    new VertexPositionColor(new Vector3(X, height, 0), XnaColor),
                },
                    0,
                    1);

                // A triangle with its coloured tip at (X, HEADERHEIGHT) and transparent corners
                // TRIANGLESIZEWIDTH to either side at y 26, so the colour fades outward and
                // upward.
                GraphicsDevice.DrawUserPrimitives(
                    Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                    new VertexPositionColor[] {
                    new VertexPositionColor(new Vector3(X + TRIANGLESIZEWIDTH, 26 , 0), Microsoft.Xna.Framework.Color.Transparent),
                    new VertexPositionColor(new Vector3(X, TimecodePlayerView.HEADERHEIGHT, 0), XnaColor),
                    new VertexPositionColor(new Vector3(X - TRIANGLESIZEWIDTH, 26 , 0), Microsoft.Xna.Framework.Color.Transparent),
                },
                    0,
                    1);
            }
            // Called whether or not Selfdraw is set, so subclasses that draw themselves do it
            // here.
            this.Draw(GraphicsDevice, spriteBatch, basicEffect, height);
        }

        protected virtual void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice, Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.BasicEffect basicEffect, float height)
        {
        }

        #endregion Draw
        #region Methods

        protected virtual void OnZoomChange()
        {
        }

        protected virtual void OnXnaColorChange()
        {
        }

        #endregion Methods
        #region IMouseInteractive Member

        public bool CanInteract { get; protected set; }

        public bool InAction { get; protected set; }

        private bool mouseOver;
        public bool MouseOver
        {
            get
            {
                return this.mouseOver;
            }
            private set
            {
                // Only a change from false to true raises MouseEnter, so repeated moves do not
                // raise it again.
                if (this.mouseOver != value)
                {
                    this.mouseOver = value;
                    if (this.mouseOver)
                        ((IMouseInteractive)this).RaiseMouseEnter();
                }
            }
        }

        void IMouseInteractive.RaiseMouseClick(Microsoft.Xna.Framework.Point point)
        {
            OnMouseClick(point);
        }

        void IMouseInteractive.RaiseMouseDoubleClick(Microsoft.Xna.Framework.Point point)
        {
            this.OnMouseDoubleClick(point);
        }

        void IMouseInteractive.RaiseMouseUp(Microsoft.Xna.Framework.Point point)
        {
            // Ends any drag started in RaiseMouseDown before the hook runs.
            this.InAction = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
            OnMouseUp(point);
        }

        void IMouseInteractive.RaiseMouseDown(Microsoft.Xna.Framework.Point point)
        {
            this.InAction = true;
            // Shows the horizontal-move cursor, looked up by its key in the custom cursor manager.
            System.Windows.Forms.Cursor.Current = CustomCursorManager.getInstance().Cursors.Find(k => String.Equals(k.Key, "MoveHorizontal")).Value;

            // Screen position of the header strip's top-left corner: just right of the track
            // column, TRIANGLESIZEHEIGHT above the header bottom, shifted by the view's render
            // offset.
            System.Drawing.Point postion = this.ParentView.PointToScreen(new System.Drawing.Point(TimecodePlayerView.TRACKDEFAULTWIDTH + 1, (int)(this.ParentView.RenderOffset.Y + TimecodePlayerView.HEADERHEIGHT - Marker.TRIANGLESIZEHEIGHT)));
            // Confines the pointer to that strip. The strip is the view width minus the track
            // column, and 14 pixels high, so a drag can only run horizontally along the header.
            System.Windows.Forms.Cursor.Clip = new System.Drawing.Rectangle(postion.X, postion.Y, this.ParentView.Width - TimecodePlayerView.TRACKDEFAULTWIDTH, (int)Marker.TRIANGLESIZEHEIGHT);
            OnMouseDown(point);
        }

        void IMouseInteractive.RaiseMouseMove(Microsoft.Xna.Framework.Point point)
        {
            // The first move after a leave raises MouseEnter through the MouseOver setter.
            this.MouseOver = true;
            // The hand cursor is set only when no drag is running and the left button is up, so
            // the move cursor stays in place during a drag.
            if (!this.InAction && Mouse.GetState().LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Hand;
            }
            OnMouseMove(point);
        }

        void IMouseInteractive.RaiseMouseLeave()
        {
            this.MouseOver = false;
            // Leaving also ends a drag, so later moves no longer change Ticks.
            this.InAction = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            OnMouseLeave();
        }

        void IMouseInteractive.RaiseMouseEnter()
        {
            this.OnMouseEnter();
        }

        bool IMouseInteractive.IntersectsWith(System.Drawing.RectangleF rectangle, params float[] x)
        {
            // The extra x arguments are ignored; only the rectangle is tested.
            return this.intersectsWith(rectangle);
        }

        protected virtual bool intersectsWith(System.Drawing.RectangleF rectangle)
        {
            float h = Marker.TRIANGLESIZEHEIGHT;
            float w = 20;
            // A 20 by 14 box centred on the scrolled marker position, just above HEADERHEIGHT. For
            // example, Ticks 300000, ScrolledTicks 100000 and zoom 50 give a centre of 100, so the
            // box runs from x 90 to 110.
            RectangleF tmpRectangle = new RectangleF((Ticks - this.ParentView.ScrolledTicks) / 100000.0f * ParentView.Zoom - w / 2, TimecodePlayerView.HEADERHEIGHT - h, w, h);

            return rectangle.IntersectsWith(tmpRectangle);
        }

        protected virtual void OnMouseClick(Microsoft.Xna.Framework.Point point)
        {
        }

        protected virtual void OnMouseDoubleClick(Microsoft.Xna.Framework.Point point)
        {
        }

        protected virtual void OnMouseUp(Microsoft.Xna.Framework.Point point)
        {
        }

        protected virtual void OnMouseDown(Microsoft.Xna.Framework.Point point)
        {
        }

        protected virtual void OnMouseMove(Microsoft.Xna.Framework.Point point)
        {
            // The point's X is offset by TRACKDEFAULTWIDTH before ScreenToTicks converts it; X
            // itself is not updated here.
            if (this.InAction)
                this.Ticks = TimecodePlayerView.ScreenToTicks(this.ParentView, point.X + TimecodePlayerView.TRACKDEFAULTWIDTH);
        }

        protected virtual void OnMouseLeave()
        {

        }

        protected virtual void OnMouseEnter()
        {

        }

        #endregion IMouseInteractive Member

        public virtual Marker Clone()
        {
            // Only Ticks and Color are copied; the copy's Zoom and X stay at zero until Zoom is
            // assigned.
            Marker m = new Marker();
            m.Ticks = Ticks;
            m.Color = Color;
            return m;
        }
    }
}
