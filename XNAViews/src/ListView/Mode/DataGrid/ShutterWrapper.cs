/*
 * Draws a boolean shutter cell through the "shutterValueEffect" shader, animating between closed
 * and open. animatedValue runs between 0, the resting state for true, and 0.5, the resting state
 * for false. OnValueChanging records where the animation stands and the host's DrawStartTime.
 * PreDraw then moves animatedValue toward the target at animationStepWidth units per second of
 * elapsed time, and keeps the column's animation timer enabled until a resting state is reached.
 */
using System;

using LumosLIB.Tools;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid
{
    public class ShutterWrapper : BooleanWrapper
    {
        public const string SHUTTER_VALUE_EFFECT = "shutterValueEffect";

        #region Animation
        private double animationStartTime = 0;
        private float startAnimatedValue = 0;
        private float animatedValue = 0;
        /// <summary>
        /// Units of animatedValue per second; a full 0.5 travel takes 0.0625 s.
        /// </summary>
        private float animationStepWidth = 8; 
        #endregion        

        public ShutterWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate)
        {
        }

        private ShutterWrapper()
            :this(
                    new Random(),
                    v => "ShutterTest",
                    v =>
                    {
                        Random r = (Random)v;
                        // Toggles every half second.
                        return new object[] { 0.5 < DateTime.Now.TimeOfDay.TotalMilliseconds / 1000 % 1 };
                    }
                )
        { }

        internal override void Update(bool force = false)
        {
            if (Owner != null && (Effect == null || Effect?.GraphicsDevice != Owner?.Owner?.Owner?.GraphicsDevice))
            {
                Effect = Owner.Content.Load<Effect>(SHUTTER_VALUE_EFFECT);  
            }
            base.Update(force);
        }

        protected override void PreDraw(bool calculateShaderValues = true)
        {
            base.PreDraw(true);

            if (Effect != null && Technique != null)
            {
                bool current = Boolean;

                //Aninmation
                if (current && animatedValue == 0) animationStartTime = 0;
                else if (!current && animatedValue == 0.5) animationStartTime = 0;
                else
                {
                    Owner.OwnerColumn.AnimationTimerEnabled = true;
                    // DrawStartTime is divided by 10000 to match animationStartTime, and the
                    // difference by 1000. For example, starting from 0.5 with a true value, 0.03
                    // gives 0.5 - 0.24 = 0.26.
                    float animationTime = (float)(Owner.Owner.Owner.DrawStartTime / 10000 - animationStartTime) / 1000;
                    // Moves down toward 0 for true and up toward 0.5 for false, starting from the
                    // value captured at the change, then passed through Limit with 0 and 0.5.
                    animatedValue = LumosTools.Limit(startAnimatedValue + (current ? -(animationTime * animationStepWidth) : animationTime * animationStepWidth), 0, 0.5f);
                }

                Effect.Parameters["Value"].SetValue(animatedValue);
            }
        }

        protected override void OnValueChanging()
        {
            Owner.OwnerColumn.AnimationTimerEnabled = true;
            // Starting from the current animated value lets a change during a running animation
            // reverse smoothly instead of jumping.
            startAnimatedValue = animatedValue;
            animationStartTime = Owner.Owner.Owner.DrawStartTime / 10000;
        }

        internal static CellValueWrapper GetTest()
        {
            return new ShutterWrapper();
        }
    }
}
