/*
 * Draws a numeric cell value as a dimmer level through the "dimmerValueEffect" shader. Update
 * loads the effect when it is missing or on another device, choosing the Dim technique at the same
 * time. PreDraw passes Numeric divided by 100 to the shader's Value parameter.
 */
using LumosLIB.Tools;
using LumosLIB.XNA;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class DimmerWrapper : NummericWrapper
    {
        public const string DIMMER_VALUE_EFFECT = "dimmerValueEffect";

        public const string TECHNIQUE_DIM = "Dim";
        public const string TECHNIQUE_BAR_H = "Bar_H";
        public const string TECHNIQUE_BAR_V = "Bar_V";

        public DimmerWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate)
        {
        }

        private DimmerWrapper()
            :this(
                    new Random(),
                    v => "DimmerTest",
                    v =>
                    {
                        Random r = (Random)v;
                        // Ramps from 0 to just under 100 once per second.
                        return new object[] { (float)(DateTime.Now.TimeOfDay.TotalMilliseconds / 10 % 100) };
                    }
                 )
        { }

        internal override void Update(bool force = false)
        {
            if (Owner != null && (Effect == null || Effect?.GraphicsDevice != Owner?.Owner?.Owner?.GraphicsDevice))
            {
                Effect = Owner.Content.Load<Effect>(DIMMER_VALUE_EFFECT);
                // The technique is set only alongside a fresh load, so a technique chosen later
                // survives ordinary updates.
                Technique = TECHNIQUE_DIM;
            }
            base.Update(force);
        }

        protected override void PreDraw(bool calculateShaderValues = true)
        {
            base.PreDraw(true);

            if (Effect != null && Technique != null)
            {
                // Scales a percentage to the 0–1 range; for example, Numeric 75 gives 0.75.
                Effect.Parameters["Value"].SetValue(((float)Numeric / 100));
            }
        }

        internal static CellValueWrapper GetTest()
        {
            return new DimmerWrapper();
        }
    }
}
