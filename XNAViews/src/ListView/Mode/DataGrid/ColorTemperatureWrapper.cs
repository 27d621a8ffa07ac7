/*
 * Draws a cell whose first draw value is a colour temperature. On the first update that has an
 * owner, it compiles an embedded effect source at runtime. Before each draw, it feeds the
 * temperature to the effect's Kelvin parameter. A private constructor builds a test instance whose
 * value cycles with the clock.
 */
using System;
using LumosLIB.Tools;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.Tools;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid {
    public class ColorTemperatureWrapper : CellValueWrapper {
        public const string COLORTEMPERATURE_VALUE_EFFECT = "colortemperatureValueEffect";
        public float ColorTemperature {
            get {
                if (LumosTools.Empty(LumosTools.NullToEmpty(DrawValues))) return 0f;
                return (float)DrawValues[0];
            }
        }

        public ColorTemperatureWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
        }

        /// <summary>
        /// Test value sweeps from 0 up to 40000 as milliseconds times 4 modulo 40000, e.g. 2500 ms
        /// gives 10000.
        /// </summary>
        private ColorTemperatureWrapper()
            : this(new Random(), (v) => {
                return "ColorTemperatureTest";
            }, (v) => {
                Random random = (Random)v;
                return (new object[] { ((float)(DateTime.Now.TimeOfDay.TotalMilliseconds * 4d % 40000d)) });
            }) {
        }

        internal override void Update(bool force = false) {
            // Effect stays null until an owner is set, so compiling is retried on each update
            // until then and done only once afterwards.
            if (Effect == null && Owner != null) {
                // The lines read from the resource are joined with no separator into one source
                // string.
                string effectCode = String.Join("", Properties.Resources.colortemperatureValueEffect.ToMS().ReadLines());

                // The content pipeline's EffectProcessor compiles the source in debug mode, and
                // the compiled code then builds the Effect on the graphics device reached three
                // owners up.
                EffectProcessor ep = new EffectProcessor();
                ep.DebugMode = EffectProcessorDebugMode.Debug;
                var result = ep.Process(new EffectContent { EffectCode = effectCode }, new MyContext());
                var code = result.GetEffectCode();
                Effect = new Effect(Owner.Owner.Owner.GraphicsDevice, code);
            }
            base.Update(force);
        }

        protected override void PreDraw(bool calculateShaderValues = true) {
            base.PreDraw(true);
            if ((Effect != null) && (Technique != null)) {
                Effect.Parameters["Kelvin"].SetValue(ColorTemperature);
            }
        }

        internal static CellValueWrapper GetTest() {
            return new ColorTemperatureWrapper();
        }
    }
}
