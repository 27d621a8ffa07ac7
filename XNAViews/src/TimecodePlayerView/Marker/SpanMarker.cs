/*
 * A marker that covers a range from Ticks to Ticks_End. It draws lines and outward-fading handles
 * at both ends, with shaded header and body fills between them. The user can drag the left handle,
 * the right handle or the middle. OnMouseDown records which part is under the pointer in moveMode.
 * OnMouseMove changes Ticks and Ticks_Span according to that mode while the base class reports
 * InAction, and OnMouseUp clears the mode. The pixel width X_Span follows Ticks_Span only when
 * Zoom is assigned, through OnZoomChange.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static org.symefen.lumos.XNAViews.TimecodePlayerView.Timecode;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tools;
using System;
using System.Drawing;
using System.Linq;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Marker
{
    public class SpanMarker : Marker
    {

        #region Properties

        private float ticks_Span;

        private float x_span;

        public override float Width
        {
            get
            {
                // The 20-pixel base width plus the span's pixel width.
                return base.Width + this.X_Span;
            }
        }

        protected override bool Selfdraw
        {
            get
            {
                // Returning true suppresses the base class's single line and triangle; Draw below
                // paints both ends instead.
                return true;
            }
        }

        protected override System.Drawing.Color DefaultColor
        {
            get
            {
                return System.Drawing.Color.YellowGreen;
            }
        }

        /// <summary>
        /// Recomputed from XnaColor each time Color is set.
        /// </summary>
        protected Microsoft.Xna.Framework.Color XnaColorHeader { get; set; }

        public float Ticks_Span
        {
            get { return ticks_Span; }
            set { ticks_Span = value; }
        }
        /// <summary>
        /// Derived rather than stored, so moving Ticks also moves the end unless Ticks_Span is
        /// adjusted.
        /// </summary>
        public float Ticks_End
        {
            get { return this.Ticks + this.ticks_Span; }
        }

        public float X_Span
        {
            get { return x_span; }
            set { x_span = value; }
        }

        internal object Tag { get; set; }

        /// <summary>
        /// Gibt an welche Element gerade per Maus bewegt wird
        /// </summary>
        private EMoveMode moveMode = EMoveMode.None;

        #endregion Properties

        #region Constructor

        public SpanMarker()
            : base()
        {
            // There is no pixel width until Zoom is assigned and OnZoomChange runs.
            X_Span = 0;
        }

        #endregion Constructor

        #region Draw

        protected override void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice GraphicsDevice, Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.BasicEffect basicEffect, float height)
        {

            // Two vertical lines, one at each end, running from the header bottom to the given
            // height.
            GraphicsDevice.DrawUserPrimitives(
                Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList,
                new VertexPositionColor[] {
                    new VertexPositionColor(new Vector3(X, TimecodePlayerView.HEADERHEIGHT, 0), XnaColor),
                    new VertexPositionColor(new Vector3(X, height, 0), XnaColor),
                    new VertexPositionColor(new Vector3(X + X_Span, TimecodePlayerView.HEADERHEIGHT, 0), XnaColor),
                    new VertexPositionColor(new Vector3(X + X_Span, height, 0), XnaColor),
                },
                0,
                2);


            // Two half triangles. The left one is opaque along X and fades out toward X - 10. The
            // right one is opaque along X + X_Span and fades out toward X + X_Span + 10, so the
            // handles point outward.
            GraphicsDevice.DrawUserPrimitives(
                Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                new VertexPositionColor[] {
                    new VertexPositionColor(new Vector3(X, 26 , 0), XnaColor),
                    new VertexPositionColor(new Vector3(X, TimecodePlayerView.HEADERHEIGHT, 0), XnaColor),
                    new VertexPositionColor(new Vector3(X - 10, 26 , 0), Microsoft.Xna.Framework.Color.Transparent),

                    new VertexPositionColor(new Vector3(X + X_Span + 10, 26 , 0), Microsoft.Xna.Framework.Color.Transparent),
                    new VertexPositionColor(new Vector3(X + X_Span, TimecodePlayerView.HEADERHEIGHT, 0), XnaColor),
                    new VertexPositionColor(new Vector3(X + X_Span, 26 , 0), XnaColor),
                },
                0,
                2);

            // Header fill: X_Span wide and 40 high from y 26, shaded by the transparent header
            // shader with detail alpha 0.1.
            Vector2 origin = new Vector2(X, 26);
            Vector2 scale = new Vector2(X_Span, 40f);
            // Any exception while fetching or configuring the shader or drawing is swallowed. The
            // fill is then skipped, but the lines and handles above stay drawn.
            try
            {
                Effect effectHeader = ShaderManager.getInstance().TransparentHeaderShader;
                effectHeader.Parameters["HEIGHT"].SetValue(TimecodePlayerView.HEADERHEIGHT);
                effectHeader.Parameters["TARGETHEIGHT"].SetValue(14f);
                effectHeader.Parameters["DETAILALPHA"].SetValue(0.1f);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null, effectHeader, ParentView.TransformationMatrix);
                spriteBatch.Draw(ParentView.SimpleTexture, origin, null, XnaColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.End();
            }
            catch (Exception)
            {
            }

            // Body fill: from the header bottom to the given height, with detail alpha 0.2 and
            // both height parameters set to 1.
            origin = new Vector2(X, TimecodePlayerView.HEADERHEIGHT);
            scale = new Vector2(X_Span, height - TimecodePlayerView.HEADERHEIGHT);
            try
            {
                Effect effectdetail = ShaderManager.getInstance().TransparentHeaderShader;
                effectdetail.Parameters["HEIGHT"].SetValue(1);
                effectdetail.Parameters["TARGETHEIGHT"].SetValue(1f);
                effectdetail.Parameters["DETAILALPHA"].SetValue(0.2f);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null, effectdetail, ParentView.TransformationMatrix);
                spriteBatch.Draw(ParentView.SimpleTexture, origin, null, XnaColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.End();
            }
            catch (Exception)
            {
            }

            // SpriteBatch changes device state, so blending, depth and the basic effect settings
            // are set back here for later primitive drawing.
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            basicEffect.Texture = ParentView.SimpleTexture;
            basicEffect.TextureEnabled = false;
            basicEffect.FogEnabled = false;
            basicEffect.LightingEnabled = false;
            basicEffect.VertexColorEnabled = true;

            // Maps pixel coordinates to clip space with y pointing down, after applying the view's
            // transformation matrix.
            basicEffect.Projection = ParentView.TransformationMatrix * Matrix.CreateOrthographicOffCenter(0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, 0, 0, 1);
        }

        #endregion Draw

        #region Methods

        protected override void OnZoomChange()
        {
            // For example, a span of 200000 ticks at zoom 30 gives 60 pixels.
            X_Span = (ticks_Span / 100000) * Zoom;
        }

        protected override void OnXnaColorChange()
        {
            // Runs from the base Color setter, including during construction, so XnaColor is
            // already set when this reads it.
            XnaColorHeader = new Microsoft.Xna.Framework.Color(XnaColor.R, XnaColor.G, XnaColor.B, 66f);
        }

        protected override bool intersectsWith(System.Drawing.RectangleF rectangle)
        {
            // A hit on any one of the three header parts counts as a hit on the marker.
            return this.intersectsWithLeftMark(rectangle) || this.intersectsWithRightMark(rectangle) || this.intersectsWithCenterMark(rectangle);
        }

        private bool intersectsWithLeftMark(System.Drawing.RectangleF rectangle)
        {
            float y = Marker.TRIANGLESIZEHEIGHT;
            float width = Marker.TRIANGLESIZEWIDTH;
            // A box TRIANGLESIZEWIDTH wide that ends at the scrolled start position, just above
            // the header bottom, covering the left handle.
            var r = new System.Drawing.RectangleF(((float)(Ticks - this.ParentView.ScrolledTicks)) / 100000 * ParentView.Zoom - width, (TimecodePlayerView.HEADERHEIGHT - y), width, y);
            return rectangle.IntersectsWith(r);
        }

        private bool intersectsWithRightMark(System.Drawing.RectangleF rectangle)
        {
            float y = Marker.TRIANGLESIZEHEIGHT;
            float width = Marker.TRIANGLESIZEWIDTH;
            // A box TRIANGLESIZEWIDTH wide that starts at the scrolled end position.
            var r = new System.Drawing.RectangleF(((float)Ticks + Ticks_Span - this.ParentView.ScrolledTicks) / 100000 * ParentView.Zoom, (TimecodePlayerView.HEADERHEIGHT - y), width, y);
            return rectangle.IntersectsWith(r);
        }

        private bool intersectsWithCenterMark(System.Drawing.RectangleF rectangle)
        {
            float y = Marker.TRIANGLESIZEHEIGHT;
            float span = Ticks_Span / 100000 * ParentView.Zoom;
            // This runs exactly from the start to the end in pixels: the midpoint minus half the
            // width. For example, Ticks 100000, span 200000, ScrolledTicks 0 and zoom 10 give
            // midpoint 20 and width 20, so x runs from 10 to 30.
            var r = new System.Drawing.RectangleF(((float)Ticks + Ticks_Span / 2 - this.ParentView.ScrolledTicks) / 100000 * ParentView.Zoom - span / 2, (TimecodePlayerView.HEADERHEIGHT - y), span, y);
            return rectangle.IntersectsWith(r);
        }

        protected override void OnMouseDown(Microsoft.Xna.Framework.Point point)
        {
            // A one-pixel rectangle at the pointer is tested against each part.
            System.Drawing.RectangleF mousePointer = new System.Drawing.RectangleF(point.X, point.Y, 1, 1);

            // The parts are tested in the order left, right, middle, and the first hit decides the
            // mode.
            if (this.intersectsWithLeftMark(mousePointer))
                this.moveMode = EMoveMode.Move | EMoveMode.Left;
            else if (this.intersectsWithRightMark(mousePointer))
                this.moveMode = EMoveMode.Move | EMoveMode.Right;
            else if (this.intersectsWithCenterMark(mousePointer))
                this.moveMode = EMoveMode.Move;
            else
                this.moveMode = EMoveMode.None;
        }

        protected override void OnMouseUp(Microsoft.Xna.Framework.Point point)
        {
            // Clears the mode; the base class has already cleared InAction before calling this.
            this.moveMode = EMoveMode.None;
        }

        protected override void OnMouseMove(Microsoft.Xna.Framework.Point point)
        {
            // Replaces the base drag without calling it, so only the chosen part moves.
            if (this.InAction && this.moveMode != EMoveMode.None)
            {
                // Moving the middle keeps the span length and centres the range on the pointer.
                if (this.moveMode == EMoveMode.Move)
                    this.Ticks = TimecodePlayerView.ScreenToTicks(this.ParentView, point.X + TimecodePlayerView.TRACKDEFAULTWIDTH) - (this.Ticks_Span / 2);
                else if (this.moveMode == (EMoveMode.Move | EMoveMode.Left))
                {
                    // The end stays fixed, and Ticks is clamped to it so the span never goes
                    // negative. For example, with Ticks 100000 and span 50000, a pointer at 170000
                    // gives Ticks 150000 and span 0.
                    float end = this.Ticks_End;
                    this.Ticks = Math.Min(end, TimecodePlayerView.ScreenToTicks(this.ParentView, point.X + TimecodePlayerView.TRACKDEFAULTWIDTH));
                    this.Ticks_Span = end - this.Ticks;
                }
                else if (this.moveMode == (EMoveMode.Move | EMoveMode.Right))
                {
                    // Only the span changes, and it is clamped at 0. For example, a pointer at
                    // 180000 with Ticks 100000 gives span 80000.
                    long ticks_pos = TimecodePlayerView.ScreenToTicks(this.ParentView, point.X + TimecodePlayerView.TRACKDEFAULTWIDTH);
                    this.Ticks_Span = Math.Max(0, ticks_pos - this.Ticks);
                }
            }
        }

        public override Marker Clone()
        {
            // Copies the range and colour; X and X_Span stay zero until Zoom is assigned on the
            // copy.
            SpanMarker m = new SpanMarker();
            m.Ticks = Ticks;
            m.Ticks_Span = Ticks_Span;
            m.Color = Color;
            return m;
        }

      

        #endregion Methods
    }
}
