/*
 * Draws a pan/tilt position cell through the "positionValueEffect" shader. The value delegate
 * supplies pan and tilt as the first two boxed floats. The four bound properties, -90 to 90 by
 * default, frame the range sent to the shader. Update reloads the effect when it is missing or on
 * another device. PreDraw sets the colours from the host's Theme when there is one, and otherwise
 * from the grid. It then sends pan and tilt, passed through LumosTools.Limit with their bounds,
 * together with the bounds themselves.
 */
using LumosLIB.Tools;
using LumosLIB.XNA;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class PositionWrapper : CellValueWrapper
    {
        public const string POSITION_VALUE_EFFECT = "positionValueEffect";

        #region Properties
        public float Pan
        {
            // Unboxes entry 0 as a float; the delegate must supply a boxed float. Tilt reads entry
            // 1 the same way.
            get { return LumosTools.Empty(LumosTools.NullToEmpty(DrawValues)) ? 0 : (float)DrawValues[0]; }
        }

        /// <summary>
        /// The LB and HB values are the lower and upper bounds for pan and tilt. They can be
        /// changed after construction, and PreDraw reads them on each draw.
        /// </summary>
        public float PanLB { get; set; }

        public float PanHB { get; set; }

        public float Tilt
        {
            get { return LumosTools.Empty(LumosTools.NullToEmpty(DrawValues)) ? 0 : (float)DrawValues[1]; }
        }

        public float TiltLB { get; set; }

        public float TiltHB { get; set; }
        #endregion

        Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);

        public PositionWrapper(
            object value,
            Func<object, string> drawStringDelegate,
            Func<object, object[]> drawValueDelegate,
            float panLB = -90,
            float panHB = 90,
            float tiltLB = -90,
            float tiltHB = 90)
            : base(value, drawStringDelegate, drawValueDelegate)
        {
            PanLB = panLB;
            PanHB = panHB;
            TiltLB = tiltLB;
            TiltHB = tiltHB;
        }

        private PositionWrapper()
            :this(
                    new Random(),
                    v => "PositionTest",
                    v =>
                    {
                        Random r = (Random)v;
                        // Pan and tilt sweep together from -90 to 90 every 1.8 seconds.
                        return new object[] { (float)(DateTime.Now.TimeOfDay.TotalMilliseconds / 10 % 180) - 90, (float)(DateTime.Now.TimeOfDay.TotalMilliseconds / 10 % 180) - 90 };
                    },
                    -90, 90, -90, 90
                )
        { }

        internal override void Update(bool force = false)
        {
            if (Owner != null && (Effect == null || Effect?.GraphicsDevice != Owner?.Owner?.Owner?.GraphicsDevice))
            {
                Effect = Owner.Content.Load<Effect>(POSITION_VALUE_EFFECT);  
            }
            base.Update(force);            
        }

        protected override void PreDraw(bool calculateShaderValues = true)
        {
            base.PreDraw(true);

            // This class never sets Technique, so it keeps the empty string from the base
            // constructor, which is non-null and lets this block run.
            if (Effect != null && Technique != null)
            {           
                float panLb = PanLB;
                float panHb = PanHB;
                float tiltLb = TiltLB;
                float tiltHb = TiltHB;    

                if (Owner.Owner.Owner.Theme != null)
                {
                    Effect.Parameters["ForeColor"].SetValue(Owner.Owner.Owner.Theme.PositionControlForeColor.FromWindowsColor().ToVector4());
                    Effect.Parameters["DotColor"].SetValue(Owner.Owner.Owner.Theme.PositionControlMainDotColor.FromWindowsColor().ToVector4());
                }
                else
                {
                    // Without a theme, the outline uses the grid colour and the dot is drawn red.
                    Effect.Parameters["ForeColor"].SetValue(Owner.Owner.GridColor.ToVector4());
                    Effect.Parameters["DotColor"].SetValue(Color.Red.ToVector4());
                }

                Effect.Parameters["BackColor"].SetValue(this.Owner.Owner.BackColor.ToVector4());
                // The raw value is passed through Limit with the same bounds that are sent
                // alongside it, so the shader receives matching value and range.
                Effect.Parameters["Pan"].SetValue(LumosTools.Limit(Pan, panLb, panHb));
                Effect.Parameters["PanLB"].SetValue(panLb);
                Effect.Parameters["PanHB"].SetValue(panHb);

                Effect.Parameters["Tilt"].SetValue(LumosTools.Limit(Tilt, tiltLb, tiltHb));
                Effect.Parameters["TiltLB"].SetValue(tiltLb);
                Effect.Parameters["TiltHB"].SetValue(tiltHb);
            }
        }

        internal static CellValueWrapper GetTest()
        {
            return new PositionWrapper();
        }
    }
}
