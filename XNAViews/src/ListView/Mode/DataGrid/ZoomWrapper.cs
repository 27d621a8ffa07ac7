/*
 * Draws a numeric cell with a zoom shader. Update loads the effect from content when it is missing
 * or was made on another device. PreDraw passes the value and the 1.5 aspect ratio to the shader.
 * A private constructor makes a test instance whose value swings with the clock.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using LumosLIB.Tools;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid {

    public class ZoomWrapper : NummericWrapper {
        public const string ZOOM_VALUE_EFFECT = "zoomValueEffect";

        public ZoomWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
            ValueBoundsAspectRatio = 1.5f;
        }

        private ZoomWrapper()
            : this(new Random(), (v) => {
                return "ZoomTest";
            }, (v) => {
                Random random = (Random)v;
                // Test value is a triangle wave from 85 down to -10 and back over 19 seconds, e.g.
                // 9500 ms gives |95-95|-10 = -10.
                return (new object[] { Math.Abs((float)(DateTime.Now.TimeOfDay.TotalMilliseconds / 100d % 190d) - 95f) - 10f });
            }) {
        }

        internal override void Update(bool force = false) {
            if ((Owner != null) && ((Effect == null) || (Effect?.GraphicsDevice != Owner?.Owner?.Owner?.GraphicsDevice))) {
                Effect = Owner.Content.Load<Effect>(ZOOM_VALUE_EFFECT);
            }
            base.Update(force);
        }

        protected override void PreDraw(bool calculateShaderValues = true) {
            base.PreDraw(true);
            if ((Effect != null) && (Technique != null)) {
                Effect.Parameters["Value"].SetValue(Numeric);
                Effect.Parameters["AspectRatio"].SetValue(ValueBoundsAspectRatio);
            }
        }

        internal static CellValueWrapper GetTest() {
            return new ZoomWrapper();
        }
    }
}
