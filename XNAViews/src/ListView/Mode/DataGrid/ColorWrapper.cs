/*
 * Draws a cell's colour value through the "colorValueEffect" shader. The value delegate must yield
 * at least three boxed floats, which are read as red, green and blue. Update reloads the effect
 * when it is missing or was created on another device, and always selects the Colormix technique.
 * PreDraw then sends the colour to the shader in the form that technique expects. The private
 * parameterless constructor builds a time-driven sample for testing.
 */
using LumosLIB.Tools;
using LumosLIB.XNA;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class ColorWrapper : CellValueWrapper
    {
        public const string COLOR_VALUE_EFFECT = "colorValueEffect";

        public const string TECHNIQUE_COLORMIX = "Colormix";
        public const string TECHNIQUE_SINGLE_RGB_PLUS_H = "Single_RGB_Plus_H";
        public const string TECHNIQUE_SINGLE_RGB_PLUS_V = "Single_RGB_Plus_V";
        public const string TECHNIQUE_SINGLE_CMY_H = "Single_CMY_H";
        public const string TECHNIQUE_SINGLE_CMY_V = "Single_CMY_V";

        #region Properties
        public Vector3 Color
        {
            // The casts unbox, so each entry must be a boxed float; a boxed double throws
            // InvalidCastException. A non-empty array with fewer than three entries throws an
            // index error.
            get { return LumosTools.Empty(LumosTools.NullToEmpty(DrawValues)) ? Vector3.Zero : new Vector3((float)DrawValues[0], (float)DrawValues[1], (float)DrawValues[2]); }
        }

        #endregion

        public ColorWrapper(
            object value,
            Func<object, string> drawStringDelegate,
            Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate)
        {
        }

        private ColorWrapper()
            :this(
                    new Random(),
                    v => "ColorTest",
                    v =>
                    {
                        Random r = (Random)v;
                        return new object[] {
                            (float)(DateTime.Now.TimeOfDay.TotalMilliseconds / 1000 % 1),
                            (float)((0.33 + DateTime.Now.TimeOfDay.TotalMilliseconds / 1000) % 1),
                            (float)((0.66 + DateTime.Now.TimeOfDay.TotalMilliseconds / 1000) % 1)
                        };
                    }
                )
        { }

        internal override void Update(bool force = false)
        {
            // Set on every Update, so the Colormix branch of PreDraw is the one normally reached.
            Technique = TECHNIQUE_COLORMIX;
            if (Owner != null && (Effect == null || Effect?.GraphicsDevice != Owner?.Owner?.Owner?.GraphicsDevice))
            {
                Effect = Owner.Content.Load<Effect>(COLOR_VALUE_EFFECT);
            }
            base.Update(force); 
        }

        protected override void PreDraw(bool calculateShaderValues = true)
        {
            base.PreDraw(true);

            // The shader parameters named below must exist in the loaded effect, because the
            // indexer result is used without a null check.
            if (Effect != null && Technique != null)
            {
                switch (Technique)
                {
                    case TECHNIQUE_COLORMIX:
                    case TECHNIQUE_SINGLE_CMY_H:
                    case TECHNIQUE_SINGLE_CMY_V:
                    default:
                        {
                            Effect.Parameters["Color"].SetValue(Color);        
                        }
                        break;

                    // These techniques take a list of three unit RGB vectors and a 12-entry weight
                    // array, of which only the first three entries carry the colour.
                    case TECHNIQUE_SINGLE_RGB_PLUS_H:
                    case TECHNIQUE_SINGLE_RGB_PLUS_V:
                        {
                            Effect.Parameters["SingleColorsLimit"].SetValue(3);
                            Effect.Parameters["SingleColors"].SetValue(
                                new Vector3[]
                                {
                                    new Vector3( 1, 0, 0),
                                    new Vector3( 0, 1, 0),
                                    new Vector3( 0, 0, 1),
                                });
                            Effect.Parameters["SingleColorsValue"].SetValue(
                                new float[12]
                                {
                                    Color.X,
                                    Color.Y,
                                    Color.Z,
                                    0, 0, 0, 0, 0, 0, 0, 0, 0
                                });

                        }
                        break;
                }           
            }
        }

        internal static CellValueWrapper GetTest()
        {
            return new ColorWrapper();
        }
    }
}
