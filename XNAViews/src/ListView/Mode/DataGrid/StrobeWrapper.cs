/*
 * Animates a strobe cell with a shader whose draw values give speed, pattern type and an optional
 * open duration. Update loads the effect when there is none or its device differs from the
 * owner's. PreDraw starts a loop clock once speed is nonzero, measures how far the current cycle
 * has run, and sets either a Pulse value or a Default open flag. Reading Type resets the loop
 * clock when the type string changes, and the clock restarts each time a cycle ends.
 */
using System;
using LumosLIB.Tools;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.Tools;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace org.symefen.lumos.XNAViews.ListView.Mode.DataGrid {
    public class StrobeWrapper : CellValueWrapper {
        public const string STROBE_VALUE_EFFECT = "strobeValueEffect";

        /// <summary>
        /// Draw start time at which the current cycle began; 0 means no cycle is running.
        /// </summary>
        private long loopStartTicks = 0;
        private static Random RANDOM = new Random();
        /// <summary>
        /// Open time in ms at the end of each cycle when Duration is null.
        /// </summary>
        private double minDuration = 10d;

        public float Speed {
            get {
                if (LumosTools.Empty(LumosTools.NullToEmpty(DrawValues))) return 0f;
                return (float)DrawValues[0];
            }
        }

        public float? Duration {
            get {
                if (LumosTools.Empty(LumosTools.NullToEmpty(DrawValues))) return null;
                // Third draw value; the cast accepts a boxed float or null.
                return (float?)DrawValues[2];
            }
        }

        public string Type {
            get {
                if (LumosTools.Empty(LumosTools.NullToEmpty(DrawValues))) return string.Empty;
                string result = ((string)DrawValues[1]);

                // A new type string zeroes the loop start, so the cycle begins again.
                if (oldType == result) return oldType;
                loopStartTicks = 0;

                return oldType = result;
            }
        }

        private string oldType;
        /// <summary>
        /// Last open state, reused when PreDraw runs without recalculating shader values.
        /// </summary>
        private bool open = true;

        public StrobeWrapper(object value, Func<object, string> drawStringDelegate, Func<object, object[]> drawValueDelegate)
            : base(value, drawStringDelegate, drawValueDelegate) {
        }

        private StrobeWrapper()
            : this(new Random(), (v) => {
                return "StrobeTest";
            }, (v) => {
                Random random = (Random)v;
                // Test values: speed is (seconds mod 100) times 0.3, so 0 to 30, with type linear
                // and duration 10.
                return (new object[] { ((float)((DateTime.Now.TimeOfDay.TotalMilliseconds / 1000d) % 100d * 0.3f)), 
                    "linear", 10f });
            }) {
        }

        internal override void Update(bool force = false) {
            if ((Owner != null) && ((Effect == null) || (Effect?.GraphicsDevice != Owner?.Owner?.Owner?.GraphicsDevice))) {
                Effect = Owner.Content.Load<Effect>(STROBE_VALUE_EFFECT);
            }
            base.Update(force);
        }

        protected override void PreDraw(bool calculateShaderValues = true) {
            base.PreDraw(true);
            if ((Effect != null)) {
                if(Speed != 0f) {
                    Owner.OwnerColumn.AnimationTimerEnabled = true;
                    // The first draw with nonzero speed fixes the cycle start at this draw's start
                    // time.
                    if (loopStartTicks == 0) {
                        loopStartTicks = Owner.Owner.Owner.DrawStartTime;
                    }
                }
                if (loopStartTicks != 0) {
                    double speed = Speed;
                    // Normalises the type string, e.g. "Ramp Up/Down" becomes "rampupdown".
                    string type = Type.ToLowerInvariant().Replace(" ", String.Empty).Replace("/", String.Empty).Replace("_", String.Empty);
                    if (type.Contains("random")) {
                        // Random types scale the speed by a factor in [0.9, 1.1), drawn anew on
                        // each draw, and then match as the plain type.
                        speed *= (float)(RANDOM.NextDouble() * 0.2d - 0.1d + 1d);
                        type = type.Replace("random", String.Empty);
                    }
                    var currentTicks = Owner.Owner.Owner.DrawStartTime - loopStartTicks;
                    // Divides by 10000 to turn 100 ns ticks into ms; one cycle lasts 1000/speed
                    // ms, e.g. speed 4 gives 250 ms.
                    double currentTicksInMS = currentTicks / 10000d;
                    double durationMS = (1f / speed) * 1000d;

                    switch (type) {
                        case "rampdown":
                        case "pulsedown":
                            // Falls from 1 to 0 across the cycle.
                            Effect.Parameters["Value"].SetValue(1f - (float)(currentTicksInMS / durationMS));
                            Technique = "Pulse";
                            break;
                        case "rampupdown":
                        case "pulseupdown":
                            // Goes from 1 down to 0 at mid-cycle and back to 1, e.g. a quarter
                            // through gives |0.25-0.5|*2 = 0.5.
                            Effect.Parameters["Value"].SetValue(Math.Abs((float)(currentTicksInMS / durationMS) - 0.5f) * 2f);
                            Technique = "Pulse";
                            break;
                        case "ramp":
                        case "rampup":
                        case "pulse":
                        case "pulseup":
                            // Rises from 0 to 1 across the cycle.
                            Effect.Parameters["Value"].SetValue(((float)(currentTicksInMS / durationMS)));
                            Technique = "Pulse";
                            break;

                        case "linear":
                        default:
                            if (calculateShaderValues) {
                                open = true;
                                // Closed up to durationMark and open for the last Duration ms,
                                // e.g. a 250 ms cycle with Duration 10 stays closed until 240 ms;
                                // a Duration of the cycle length or more leaves it open after the
                                // first instant.
                                double durationMark = Math.Max(0, (durationMS - (Duration.HasValue ? Duration.Value : minDuration)));
                                if (currentTicksInMS <= durationMark) {
                                    open = false;
                                }
                            }
                            Effect.Parameters["Open"].SetValue(open);
                            Technique = "Default";
                            break;
                    }
                    // At the end of a cycle the clock restarts from this draw's start time, so any
                    // overshoot is dropped rather than carried into the next cycle.
                    if (currentTicksInMS >= durationMS) loopStartTicks = loopStartTicks = Owner.Owner.Owner.DrawStartTime;
                }
            }
        }


        protected virtual void OnValueChanging() {
        }

        internal static CellValueWrapper GetTest() {
            return new StrobeWrapper();
        }
    }
}
