/*
 * Holds one grid cell's value and turns it into a text label and an optional shader-drawn graphic.
 * Setting Value only marks the wrapper dirty. Update then calls the two delegates given at
 * construction to produce DrawString and DrawValues, and lays out ValueBounds and StringBounds
 * from the owning cell's size. Draw and DrawValueExpansion read that state. Subclasses load an
 * Effect and fill its parameters in PreDraw, which runs before anything is drawn. A graphics
 * device change on the owner's host triggers Update, and Draw forces one when the Effect belongs
 * to another device.
 */
using LumosLIB.Tools;
using LumosLIB.XNA;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid;

using System;
using System.Linq;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public abstract class CellValueWrapper
    {
        /// <summary>
        /// Backing field of Owner. Assigning it directly skips the device-change subscription made
        /// in the Owner setter.
        /// </summary>
        public Cell owner;
        /// <summary>
        /// Set when Value changes; Update clears it so the delegates run only once per change.
        /// </summary>
        private bool needUpdate;
        private object value;
        private readonly Func<object, string> getDrawString;
        private readonly Func<object, object[]> getDrawValue;


        #region Properties
        public Effect Effect { get; protected set; }

        public string Technique { get; protected set; }

        protected virtual Texture2D Texture { get { return Owner.SimpleTexture; } }

        public GraphicsDevice GraphicsDevice { get { return Owner.Owner.Owner.GraphicsDevice; } }


        public Cell Owner
        {
            get { return owner; }
            // Removing the handler before adding it keeps a single subscription when the same
            // owner is assigned more than once.
            internal set
            {
                owner = value;
                if (owner?.Owner?.Owner != null)
                {
                    owner.Owner.Owner.GraphicsDeviceChangedEvent -= OwnerOnGraphicsDeviceChangedEvent;
                    owner.Owner.Owner.GraphicsDeviceChangedEvent += OwnerOnGraphicsDeviceChangedEvent;
                }
            }
        }

        private void OwnerOnGraphicsDeviceChangedEvent(object sender, EventArgs e)
        {
            Update();
        }

        public object Value
        {
            get { return value; }
            set
            {
                // On object this is a reference comparison, so assigning a newly boxed copy of an
                // equal value (two boxed 5s) still marks the wrapper for update.
                if (this.value != value)
                {
                    this.value = value;
                    needUpdate = true;
                }
            }
        }

        public string DrawString { get; private set; }

        public object[] DrawValues { get; private set; }


        public int StringWidth { get; private set; }

        public Rectangle StringBounds { get; private set; }

        public Rectangle ValueBounds { get; private set; }

        protected float ValueBoundsAspectRatio { get; set; }


        protected virtual bool DrawStringOnly { get { return false; } }
        #endregion

        #region Constructors
        protected CellValueWrapper(
            object value,
            Func<object, string> drawStringDelegate,
            Func<object, object[]> drawValueDelegate)
        {
            // Both delegates are required because Update calls them without null checks whenever
            // Value is non-null.
            if (drawStringDelegate == null) throw new NullReferenceException();
            if (drawValueDelegate == null) throw new NullReferenceException();
            DrawString = string.Empty;
            DrawValues = new object[0];

            getDrawString = drawStringDelegate;
            getDrawValue = drawValueDelegate;

            // Goes through the property so needUpdate starts true and the first Update computes
            // the draw data.
            Value = value;
            Technique = string.Empty;
            ValueBoundsAspectRatio = 1;
        }
        #endregion

        internal virtual void Update(bool force = false)
        {
            // Runs only when the value changed, when GraphicsDeviceControl.IsRunAsOwnInstance is
            // set, or when forced.
            if (!needUpdate && !GraphicsDeviceControl.IsRunAsOwnInstance && !force) return;
            needUpdate = false;

            try
            {
                if (Value != null)
                {
                    // The value delegate runs before the string delegate. StringWidth is measured
                    // only when the owner has a ScaleFont; otherwise it keeps its previous value.
                    DrawValues = getDrawValue(Value);
                    DrawString = getDrawString(Value);

                    if (Owner?.ScaleFont != null) StringWidth = (int)Owner.ScaleFont.MeasureString(DrawString).X;
                }
                else
                {
                    DrawString = string.Empty;
                    DrawValues = new object[0];
                }

                if (Owner != null)
                {
                    var rect = Owner.Bounds;
                    // A cell that has not been laid out yet (height 0) uses MinHeight instead. For
                    // example, with MinHeight 20, XValueOffset 4 and aspect ratio 1, ValueBounds
                    // becomes (4, 0, 20, 20).
                    var height = rect.Height == 0 ? Owner.MinHeight : rect.Height;
                    ValueBounds = DrawStringOnly ? Rectangle.Empty : new Rectangle(Owner.XValueOffset, 0, (int)(height * ValueBoundsAspectRatio), height);

                    // In string-only mode ValueBounds is empty, so its Right is 0 and the text
                    // starts at the cell's left edge with the measured StringWidth.
                    StringBounds = new Rectangle(ValueBounds.Right, 0, DrawStringOnly ? StringWidth : ValueBounds.Right - height, height); 
                }
            }
            catch (Exception ex) { Owner.Owner.Log.Error(ex.Message, ex); }
        }

        protected virtual void PreDraw(bool calculateShaderValues = true)
        {
        }

        internal virtual void Draw(Matrix transformMatrix)
        {
            // StringWrapper never uses an Effect, so it skips the device check. For other
            // wrappers, an Effect created on a different device than the SpriteBatch causes a
            // forced Update, and this frame is skipped.
            if (!(this is StringWrapper))
                if (Effect != null)
                    if (Effect.GraphicsDevice != Owner.SpriteBatch.GraphicsDevice)
                    {
                        Update(true);
                        return;
                    }

            PreDraw();

            if (!string.IsNullOrWhiteSpace(DrawString))
            {
                Node node = Owner.OwnerRow as Node;
                Owner.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, transformMatrix);
                Owner.SpriteBatch.DrawString(
                            Owner.StandartFont,
                            DrawString,
                            Owner.Position + new Vector2(StringBounds.X, StringBounds.Y - 1),
                            Owner.DrawForeColor);
                Owner.SpriteBatch.End();
            }

            // NullToEmpty lets a null DrawValues, as StringWrapper produces, count as empty, so no
            // graphic is drawn.
            if (!LumosTools.Empty(LumosTools.NullToEmpty(DrawValues)))
            {
                Rectangle dest = ValueBounds;
                Vector3 scale;
                Quaternion r;
                Vector3 v3;

                // Only the scale component is used. It converts the cell-space size into the
                // on-screen size sent as ShaderSize; for example, a 20x20 dest at scale 2 gives
                // (40, 40).
                transformMatrix.Decompose(out scale, out r, out v3);

                Vector2 parentTransform = Vector2.One;
                
                // Moves the value rectangle from cell-relative coordinates into the grid's
                // coordinate space.
                dest.Offset((int)Owner.Position.X, (int)Owner.Position.Y);

                if (Effect != null)
                {
                    // The technique is matched by name, ignoring case. If no name matches, the
                    // effect's first technique is used.
                    var technique = Effect.Techniques.FirstOrDefault(t => string.Equals(Technique.ToLower(), t.Name.ToLower()));
                    Effect.CurrentTechnique = technique ?? Effect.Techniques.First();

                    var MatrixTransformParameter = Effect.Parameters.FirstOrDefault(p => string.Equals(p.Name, "MatrixTransform"));
                    if (MatrixTransformParameter != null)
                    {
                        MatrixTransformParameter.SetValue(transformMatrix * Owner.Owner.Owner.Ortographic);
                    }


                    var ShaderSizeParameter = Effect.Parameters.FirstOrDefault(p => string.Equals(p.Name, "ShaderSize"));
                    if (ShaderSizeParameter != null)
                    {
                        ShaderSizeParameter.SetValue(new Vector2(dest.Width * scale.X, dest.Height * scale.Y));
                    }


                    var ShaderPositionParameter = Effect.Parameters.FirstOrDefault(p => string.Equals(p.Name, "ShaderPosition"));
                    if (ShaderPositionParameter != null)
                    {
                        Vector2 location = new Vector2(dest.X, dest.Y);
                        location = Vector2.Transform(location, transformMatrix);
                        // The top-left corner is transformed and converted to screen coordinates,
                        // and only its X is passed on; Y is sent as 0.
                        var p = Owner.Owner.Owner.PointToScreen(new System.Drawing.Point((int)location.X, (int)location.Y));
                        ShaderPositionParameter.SetValue(new Vector2(p.X, 0));
                    }

                    try
                    {
                        Owner.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, Effect, transformMatrix);
                        Owner.SpriteBatch.Draw(Texture, dest, Color.White);
                        Owner.SpriteBatch.End();
                    }
                    catch (Exception e)
                    {
                        // An InvalidOperationException may leave the batch begun, so it is ended
                        // here. The Effect is then replaced by a clone for the next draw.
                        if (e is InvalidOperationException)
                        {
                            Owner.SpriteBatch.End();
                        }

                        Effect = Effect.Clone();
                    }
                }
            }
        }

        internal virtual void DrawValueExpansion(Point location, Matrix transformMatrix)
        {
            PreDraw(false);

            if (!LumosTools.Empty(LumosTools.NullToEmpty(DrawValues)))
            {
                // Draws a fixed 128-pixel-high version of the value graphic at the given point,
                // with width 128 times the aspect ratio. It uses no cell transform, so the
                // projection is Ortographic alone.
                Rectangle dest = new Rectangle(0, 0, (int)(128 * ValueBoundsAspectRatio), 128);
                dest.Location = location;

                if (Effect != null)
                {
                    // Unlike Draw, this matches the technique name with case.
                    var technique = Effect.Techniques.FirstOrDefault(t => string.Equals(Technique, t.Name));
                    Effect.CurrentTechnique = technique ?? Effect.Techniques.First();

                    var MatrixTransformParameter = Effect.Parameters.FirstOrDefault(p => string.Equals(p.Name, "MatrixTransform"));
                    if (MatrixTransformParameter != null)
                    {
                        MatrixTransformParameter.SetValue(Owner.Owner.Owner.Ortographic);
                    }

                    var ShaderSizeParameter = Effect.Parameters.FirstOrDefault(p => string.Equals(p.Name, "ShaderSize"));
                    if (ShaderSizeParameter != null)
                    {
                        ShaderSizeParameter.SetValue(new Vector2(dest.Width, dest.Height));
                    }

                    var ShaderPositionParameter = Effect.Parameters.FirstOrDefault(p => string.Equals(p.Name, "ShaderPosition"));
                    if (ShaderPositionParameter != null)
                    {
                        Vector2 l = new Vector2(dest.X, dest.Y);
                        var p = Owner.Owner.Owner.PointToScreen(new System.Drawing.Point((int)l.X, (int)l.Y));
                        // Here the screen position passes both X and Y.
                        ShaderPositionParameter.SetValue(new Vector2(p.X, p.Y));
                    }

                    // Tracks whether Begin succeeded and Draw has not finished, so End is called
                    // on failure only while the batch is open. It is cleared before End so a
                    // failing End is not retried.
                    bool begun = false;
                    try
                    {
                        Owner.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, Effect, Matrix.Identity);
                        begun = true;
                        Owner.SpriteBatch.Draw(Texture, dest, Color.White);
                        begun = false;
                        Owner.SpriteBatch.End();
                        // Recorded on the grid only after a successful draw.
                        Owner.Owner.LastExpansionRectangle = dest;
                    }
                    catch (Exception ex)
                    {
                        if (begun) Owner.SpriteBatch.End();
                        Owner.Owner.Log.Error(ex.Message, ex);
                        Effect = Effect.Clone();
                    }
                }
            }
        }
    }
}
