/*
 * Represents one timed cue on a cuelist track and draws it into the track's area. Its times are
 * kept in ticks: Start, Delay and Fade are stored, and Duration (Delay + Fade) and End (Start +
 * Duration) are derived from them. DrawInternal turns those ticks into pixels with the parent
 * view's Zoom and then draws in several sprite batch passes: a flat fill, a shaded delay/fade
 * shape, a header and label, and a strip past the right edge. It then draws black edge lines and
 * finally calls the virtual Draw hook. Mouse events reach the cue through explicit
 * IMouseInteractive members, which update the cursor, InAction and MouseOver before calling the
 * matching virtual On* hook. Parent must be set before drawing, because every size and shader in
 * DrawInternal comes from it.
 */
namespace org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks.Cuelist
{
    using CustomCursor;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using Tools;

    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework;

    using System.Windows.Forms;
    using Microsoft.Xna.Framework.Input;

    using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks.Cuelist;

    public class Cue : AbstracktTrackBase.TrackChild, IMouseInteractive
    {
        /// <summary>
        /// Times are in ticks of 100 ns, as ToString shows by dividing by
        /// TimeSpan.TicksPerMillisecond; all three start at zero until a subclass sets them.
        /// </summary>
        private long start = 0;
        private long delay = 0;
        private long fade = 0;
        private string name;
        private int index;
        private Boolean mouseOver = false;

        /// <summary>
        /// Only the name and index are set here; Parent stays null until the owning track assigns
        /// it.
        /// </summary>
        public Cue(String name, int index)
        {
            this.name = name;
            this.index = index;
        }

        /// <summary>
        /// Builds a new instance on each access, so callers never share one. Fade is one second,
        /// which is 10,000,000 ticks, so Duration is also one second. Index is int.MinValue, which
        /// is even, so the cue draws with EvenBackColor.
        /// </summary>
        internal static Cue EMPTY
        {
            get
            {
                Cue c = new Cue("New Cue", int.MinValue);
                c.Fade = new TimeSpan(0, 0, 1).Ticks;
                return c;
            }
        }

        public CuelistTrack Parent { get; internal set; }

        public virtual long Start
        {
            get
            {
                return this.start;
            }
            protected set
            {
                this.start = value;
            }
        }

        /// <summary>
        /// Maps the base class's tick position onto Start. Setting it moves the whole cue and
        /// leaves Duration unchanged.
        /// </summary>
        public override long Ticks
        {
            get
            {
                return Start;
            }
            set
            {
                Start = value;
            }
        }

        public virtual long Delay
        {
            get
            {
                return this.delay;
            }
            protected set
            {
                this.delay = value;
            }
        }

        public virtual long Fade
        {
            get
            {
                return this.fade;
            }
            protected set
            {
                this.fade = value;
            }
        }

        /// <summary>
        /// For example, a Delay of 2 s and a Fade of 3 s give a Duration of 5 s (50,000,000 ticks).
        /// </summary>
        public virtual long Duration
        {
            get
            {
                return this.Delay + this.Fade;
            }
        }

        public virtual long End
        {
            get
            {
                return Start + Duration;
            }
        }

        /// <summary>
        /// The end is always derived from Start, Delay and Fade, so setting it directly throws.
        /// </summary>
        public override long TicksEnd
        {
            get
            {
                return End;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        private static Microsoft.Xna.Framework.Color EvenBackColor
        {
            get
            {
                return Microsoft.Xna.Framework.Color.DarkRed;
            }
        }

        private static Microsoft.Xna.Framework.Color OddBackColor
        {
            get
            {
                return Microsoft.Xna.Framework.Color.DarkBlue;
            }
        }

        public virtual string Name
        {
            get
            {
                return name;
            }
            protected set
            {
                name = value;
            }
        }

        public virtual int Index
        {
            get
            {
                return index;
            }
            protected set
            {
                index = value;
            }
        }

        /// <summary>
        /// Returns true when the cue overlaps bounds and was drawn, and false when it lies outside
        /// bounds or any step threw. One pixel at Zoom 1 equals 100,000 ticks, which is 10 ms.
        /// </summary>
        internal Boolean DrawInternal(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch, Microsoft.Xna.Framework.Matrix matrix, RectangleF bounds, int negY)
        {
            try
            {
                // Example: Start of 1 s (10,000,000 ticks) at Zoom 2 gives x = 100 × 2 = 200.
                float x = (this.Start / 100000.0f) * Parent.ParentView.Zoom;
                float width = (this.Duration / 100000.0f) * Parent.ParentView.Zoom;
                RectangleF cueBounds = new RectangleF(x, 0, width, Parent.Height);

                List<VertexPositionColor> verPosColors = new List<VertexPositionColor>();

                if (bounds.IntersectsWith(cueBounds))
                {
                    // Alternates colours by index parity. A negative odd index gives -1 from %,
                    // which is not 0, so it gets OddBackColor.
                    Microsoft.Xna.Framework.Color backColor = (this.index % 2 == 0) ? EvenBackColor : OddBackColor;
                    Microsoft.Xna.Framework.Color textBackColor = ColorTools.Blend(backColor, Parent.ParentView.XnaBackgroundColor, 0.23529411764705882);
                    Microsoft.Xna.Framework.Color timeColor = ColorTools.Blend(backColor, Parent.ParentView.XnaBackgroundColor, 0.7058823529411765);

                    // From here cueBounds is only the visible part of the cue, while x and width
                    // still describe the whole cue.
                    cueBounds.Intersect(bounds);

                    // negY shifts only the vertical position of the fill and header passes.
                    Vector2 topLeftPosition = new Vector2(cueBounds.X, cueBounds.Y + negY);
                    Vector2 drawSize = new Vector2(cueBounds.Width, cueBounds.Height);

                    // First pass: a flat timeColor fill over the visible part of the cue.
                    spriteBatch.Begin(
                        SpriteSortMode.Deferred,
                        BlendState.NonPremultiplied,
                        null,
                        null,
                        null,
                        null,
                        matrix);

                    spriteBatch.Draw(
                        Parent.SimpleTexture,
                        topLeftPosition,
                        null,
                        timeColor,
                        0,
                        Vector2.Zero,
                        drawSize,
                        SpriteEffects.None,
                        0);

                    spriteBatch.End();

                    // DELAY and FADE are passed as fractions of Duration; for example, a 2 s delay
                    // and a 3 s fade give 0.4 and 0.6. With a zero Duration these float divisions
                    // give NaN instead of throwing.
                    Effect effect = ShaderManager.getInstance().CuelistLandscapeShader;
                    effect.Parameters["DELAY"].SetValue(((float)Delay / (float)Duration));
                    effect.Parameters["FADE"].SetValue((((float)Fade) / (float)Duration));
                    effect.Parameters["HEIGHT"].SetValue(Parent.Height);
                    effect.Parameters["WIDTH"].SetValue(width);
                    effect.Parameters["BRUSHCOLOR"].SetValue(backColor.ToVector4());

                    spriteBatch.Begin(
                        SpriteSortMode.Deferred,
                        BlendState.NonPremultiplied,
                        null,
                        null,
                        null,
                        effect,
                        matrix);

                    // Drawn at the unclipped x and width, so the shader's fractions line up with
                    // the whole cue and not just its visible part.
                    spriteBatch.Draw(
                        Parent.SimpleTexture,
                        new Vector2(x, cueBounds.Y),
                        null,
                        timeColor,
                        0,
                        Vector2.Zero,
                        new Vector2(width, cueBounds.Height),
                        SpriteEffects.None,
                        0);

                    spriteBatch.End();

                    // Edge lines are added only when the visible width exceeds 2 pixels. They are
                    // two vertical segments at the left and right edges, two vertices each, in
                    // LineList order.
                    if (drawSize.X > 2)
                    {
                        verPosColors.Add(new VertexPositionColor(new Vector3(cueBounds.Left, cueBounds.Top, 0), Microsoft.Xna.Framework.Color.Black));
                        verPosColors.Add(new VertexPositionColor(new Vector3(cueBounds.Left, cueBounds.Bottom, 0), Microsoft.Xna.Framework.Color.Black));

                        verPosColors.Add(new VertexPositionColor(new Vector3(cueBounds.Right, cueBounds.Top, 0), Microsoft.Xna.Framework.Color.Black));
                        verPosColors.Add(new VertexPositionColor(new Vector3(cueBounds.Right, cueBounds.Bottom, 0), Microsoft.Xna.Framework.Color.Black));
                    }

                    // Header shader setup; TARGETHEIGHT and DETAILALPHA are fixed values passed
                    // straight to the shader.
                    Effect headerEffect = ShaderManager.getInstance().TransparentHeaderShader;
                    headerEffect.Parameters["HEIGHT"].SetValue(Parent.Height);
                    headerEffect.Parameters["TARGETHEIGHT"].SetValue(16f);
                    headerEffect.Parameters["DETAILALPHA"].SetValue(0.3f);

                    #region Draw Title
                    spriteBatch.Begin(
                        SpriteSortMode.Deferred,
                        BlendState.NonPremultiplied,
                        SamplerState.LinearClamp,
                        null,
                        null,
                        headerEffect,
                        matrix);

                    spriteBatch.Draw(
                        Parent.SimpleTexture,
                        topLeftPosition,
                        null,
                        textBackColor,
                        0,
                        Vector2.Zero,
                        drawSize,
                        SpriteEffects.None,
                        0);

                    spriteBatch.End();

                    // The name's width in pixels decides both whether the label is drawn and how
                    // far the extra strip reaches.
                    float labelSizeX = FontManager.getInstance().LabelFont.MeasureString(this.Name).X;

                        // Example with a 100 px label: a width of 20 gives 200 > 100, so it is
                        // drawn with alpha min(1, 40/100) = 0.4. A width of 50 or more gives alpha
                        // 1. A width of 10 gives 100, which is not greater than 100, so the label
                        // is skipped.
                        if ((drawSize.X * 10) > labelSizeX)
                        {
                            float alpha = Math.Min(1, drawSize.X * 2 / labelSizeX);
                            spriteBatch.Begin(
                                SpriteSortMode.Deferred,
                                BlendState.Additive,
                                SamplerState.LinearClamp,
                                null,
                                null,
                                null,
                                matrix);

                            spriteBatch.DrawString(
                                FontManager.getInstance().LabelFont,
                                this.Name,
                                topLeftPosition,
                                new Microsoft.Xna.Framework.Color(new Vector4(Microsoft.Xna.Framework.Color.White.ToVector3(), alpha)),
                                0,
                                Vector2.Zero,
                                Vector2.One,
                                SpriteEffects.None,
                                0.1f);
                            spriteBatch.End();
                        }


                    #endregion


                    #region DrawExtraLandscape
                    // When the label is wider than the visible cue, a strip of the missing width
                    // is painted just right of the cue with the landscape shader. Because it is
                    // drawn after the label with opaque blending, it paints over whatever already
                    // lies in that strip.
                    float extraWidth = labelSizeX - drawSize.X;
                    if (extraWidth > 0)
                    {
                        spriteBatch.Begin(
                                SpriteSortMode.Deferred,
                                BlendState.Opaque,
                                SamplerState.LinearClamp,
                                null,
                                null,
                                ShaderManager.getInstance().LandscapeShader,
                                matrix);

                        spriteBatch.Draw(
                            Parent.SimpleTexture,
                                new Vector2(cueBounds.Right, topLeftPosition.Y),
                                null,
                                Parent.XnaBackgroundColorLandscape,
                                0,
                                Vector2.Zero,
                                new Vector2(extraWidth, drawSize.Y),
                                SpriteEffects.None,
                                0
                            );

                        spriteBatch.End();
                    }

                    #endregion

                    // True only when the four edge vertices were added; Count / 2 then draws two
                    // lines.
                    if (verPosColors.Count > 1)
                    {
                        // These device states are set directly and stay in force after this method
                        // returns.
                        Parent.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                        Parent.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                        Parent.BasicEffect.Texture = Parent.SimpleTexture;
                        Parent.BasicEffect.TextureEnabled = false;
                        Parent.BasicEffect.FogEnabled = false;
                        Parent.BasicEffect.LightingEnabled = false;
                        Parent.BasicEffect.VertexColorEnabled = true;
                        // The orthographic projection maps viewport pixels to clip space with y
                        // pointing down, matching sprite batch coordinates, and then applies the
                        // same view matrix.
                        Parent.BasicEffect.Projection = matrix * Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(0f, Parent.GraphicsDevice.Viewport.Width, (float)Parent.GraphicsDevice.Viewport.Height, 0f, 0f, 1f);
                        ((Effect)Parent.BasicEffect).CurrentTechnique.Passes[0].Apply();

                        Parent.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, verPosColors.ToArray(), 0, verPosColors.Count / 2);
                    }

                    verPosColors.Clear();
                    verPosColors = null;

                    // Runs after all built-in passes, so a subclass's drawing lands on top.
                    this.Draw(GraphicsDevice, spriteBatch);

                    return true;
                }
                else
                {
                    verPosColors.Clear();
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected virtual void Draw(GraphicsDevice GraphicsDevice, SpriteBatch spriteBatch)
        {
        }

        public override string ToString()
        {
            // Integer division truncates: 15,999 ticks shows as 1ms.
            return string.Format("Start: {0:0}ms | Delay: {1:0}ms | Fade: {2:0}ms | End: {3:0}ms", this.Start / TimeSpan.TicksPerMillisecond, this.Delay / TimeSpan.TicksPerMillisecond, this.Fade / TimeSpan.TicksPerMillisecond, this.End / TimeSpan.TicksPerMillisecond);
        }

        //@INTERACTIVES

        #region implemented abstract members of IMouseInteractive
        public bool CanInteract
        {
            get;
            protected set;
        }

        public bool InAction
        {
            get;
            protected set;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Only a change from false to true raises the enter event. Repeated moves while already
        /// over the cue do not raise it again, and leaving does not raise anything from here.
        /// </summary>
        public bool MouseOver
        {
            get
            {
                return mouseOver;
            }
            private set
            {
                if (mouseOver != value)
                {
                    mouseOver = value;
                    if (mouseOver)
                        ((IMouseInteractive)this).RaiseMouseEnter();
                }
            }
        }
        #endregion

        #region implemented abstract members of IMouseInteractive
        /// <summary>
        /// Each explicit interface member forwards to a protected virtual hook so subclasses can
        /// react without reimplementing the interface.
        /// </summary>
        void IMouseInteractive.RaiseMouseClick(Microsoft.Xna.Framework.Point point)
        {
            OnMouseClick(point);
        }

        void IMouseInteractive.RaiseMouseDoubleClick(Microsoft.Xna.Framework.Point point)
        {
            OnMouseDoubleClick(point);
        }

        /// <summary>
        /// Releasing the button ends any move action and restores the hand cursor before the hook
        /// runs.
        /// </summary>
        void IMouseInteractive.RaiseMouseUp(Microsoft.Xna.Framework.Point point)
        {
            this.InAction = false;
            Cursor.Current = Cursors.Hand;
            OnMouseUp(point);
        }

        /// <summary>
        /// A press counts only while Selected is true. Otherwise InAction, the cursor and
        /// OnMouseDown are all left untouched.
        /// </summary>
        void IMouseInteractive.RaiseMouseDown(Microsoft.Xna.Framework.Point point)
        {
            if (Selected)
            {
                this.InAction = true;
                // Looks up the custom cursor whose key is "MoveHorizontal".
                Cursor.Current = CustomCursorManager.getInstance().Cursors.Find(k => string.Equals(k.Key, "MoveHorizontal")).Value;
                OnMouseDown(point);
            }
        }

        /// <summary>
        /// Setting MouseOver on every move raises the enter event on the first one only.
        /// </summary>
        void IMouseInteractive.RaiseMouseMove(Microsoft.Xna.Framework.Point point)
        {
            this.MouseOver = true;
            // The hand cursor is shown only when no action is running and the left button is up,
            // so the move cursor stays during a drag.
            if (!this.InAction && Microsoft.Xna.Framework.Input.Mouse.GetState().LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released)
            {
                Cursor.Current = Cursors.Hand;
            }
            OnMouseMove(point);
        }

        /// <summary>
        /// Leaving ends any action, even with the button still held, and resets the cursor before
        /// the hook runs.
        /// </summary>
        void IMouseInteractive.RaiseMouseLeave()
        {
            this.MouseOver = false;
            this.InAction = false;
            Cursor.Current = Cursors.Default;
            OnMouseLeave();
        }

        void IMouseInteractive.RaiseMouseEnter()
        {
            OnMouseEnter();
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
        }

        protected virtual void OnMouseLeave()
        {
        }

        protected virtual void OnMouseEnter()
        {
        }

        /// <summary>
        /// Compares in raw ticks on the X axis, not zoomed pixels, with x[0] as the height. Calling
        /// it without an extra argument throws IndexOutOfRangeException.
        /// </summary>
        bool IMouseInteractive.IntersectsWith(RectangleF rectangle, params float[] x)
        {
            RectangleF me = new RectangleF(Start, 0, Duration, x[0]);
            return rectangle.IntersectsWith(me);
        }
        #endregion
    }
}
