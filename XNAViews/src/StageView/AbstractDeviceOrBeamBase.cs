/*
 * Holds the lighting state shared by device and beam icons in the stage view (shutter, dimmer,
 * strobe and colour temperature) and turns it into shader parameters. Each state setter ignores an
 * unchanged value and otherwise calls Invalidate(true) so the icon is redrawn. getStrobe is a
 * per-call timing check: it keeps a scheduled flash start and end against the base class's TIME
 * and reports whether the light is lit at that moment. OnGetIconEffect fills the device-image
 * effect and the status-overlay effect and returns null for any other effect name;
 * DeviceOrBeamIcon falls back to it for effects it does not handle itself.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LumosLIB.Tools;

namespace org.symefen.lumos.XNAViews.StageView {
    public abstract class AbstractDeviceOrBeamBase : AbstractIconBase {

        #region BasicProperties

        /// <summary>
        /// Shared by all instances and used only to jitter the strobe interval for random strobe
        /// types.
        /// </summary>
        private static Random RANDOM = new Random();

        private bool shutter;

        public virtual bool Shutter {
            get { return this.shutter; }

            set {
                if (this.shutter == value) return;

                this.shutter = value;
                this.Invalidate(true);
            }
        }

        /// <summary>
        /// HasShutter, HasDimmer and HasBlades are plain flags without invalidation; in
        /// DeviceOrBeamIcon, HasShutter drives DrawShutter and HasBlades gates the blade
        /// parameters.
        /// </summary>
        public virtual bool HasShutter { get; set; }

        public virtual bool HasDimmer { get; set; }

        public virtual bool HasBlades { get; set; }

        private float strobe;

        /// <summary>
        /// Flashes per second; getStrobe treats 0 as no strobing, and Interval caps values of
        /// MaxStrobe and above at MaxStrobe.
        /// </summary>
        public virtual float Strobe {
            get { return this.strobe; }
            set {
                if (this.strobe == value) return;

                this.strobe = value;
                this.Invalidate(true);
            }
        }

        private float strobeDuration;

        /// <summary>
        /// Time a flash stays lit after its scheduled start, in the same units as TIME.
        /// </summary>
        public virtual float StrobeDuration {
            get { return this.strobeDuration; }
            set {
                if (this.strobeDuration == value) return;

                this.strobeDuration = value;
                this.Invalidate(true);
            }
        }

        private string strobeType = string.Empty;

        public virtual string StrobeType {
            get { return this.strobeType; }

            set {
                // A change of type also clears the flash schedule, so getStrobe starts a fresh
                // cycle with the new timing.
                if (!this.strobeType.EqualsIgnoreCase(value, true)) {
                    this.strobeType = value;

                    this.endFlashTime = this.startFlashTime = null;
                    this.Invalidate(true);
                }
            }
        }

        /// <summary>
        /// Upper limit in flashes per second; at 30 the shortest interval is 1/30, about 0.033.
        /// </summary>
        public float MaxStrobe {
            get {
                return 30f;
            }
        }

        private float dimmer;

        public virtual float Dimmer {
            get { return this.dimmer; }
            set {
                if (this.dimmer == value) return;

                this.dimmer = value;
                this.Invalidate(true);
            }
        }

        /// <summary>
        /// Kelvin value; 0 means no colour temperature, which XNAColorTemp reports as white.
        /// </summary>
        private float colorTemp { get; set; }

        private Color _XNAColorTemp;

        public Color XNAColorTemp {
            // The 0 check matters because the constructor's ColorTemp = 0 never reaches the setter
            // body, so the backing colour stays at its default until a nonzero temperature is set.
            get { return colorTemp == 0 ? Color.White : this._XNAColorTemp; }
            private set {
                this._XNAColorTemp = value;
            }
        }

        public virtual float ColorTemp {
            get { return this.colorTemp; }
            set {
                if (this.colorTemp == value) return;

                this.colorTemp = value;
                // Converted once here and read by XNAColorTemp when drawing; for example 2700
                // gives roughly (255, 167, 87).
                this.XNAColorTemp = value == 0 ? Color.White : ColorTempCalculator.GetXNAColorTemprature(value);
                this.Invalidate(true);
            }
        }

        #endregion BasicProperties

        #region SetStrobe

        protected AbstractDeviceOrBeamBase(string id) : base(id) {
            this.StrobeDuration = 0.01f;
            // colorTemp already defaults to 0, so this returns early in the setter; XNAColorTemp
            // still yields white through its own 0 check.
            this.ColorTemp = 0f;
        }

        /// <summary>
        /// Interval between Strobes in Seconds.
        /// </summary>
        private float Interval {
            get {
                // Example: Strobe 10 gives 0.1, Strobe 30 or more keeps 1/30, and Strobe 0 divides
                // to +Infinity, which getStrobe handles.
                var intervall = 1 / this.MaxStrobe;
                //Maximumstrobe trifft breits eine Entscheidung.
                if (Strobe < this.MaxStrobe) intervall = 1 / this.Strobe;

                // Random types scale the interval by a factor in [0.8, 1.2), drawn anew on every
                // read, so 0.1 becomes 0.08 to 0.12.
                if (this.StrobeType != null && this.StrobeType.ContainsIgnoreCase("Random")) {
                    intervall = intervall * (float)(RANDOM.NextDouble() * 0.4 - 0.2 + 1);
                }
                return intervall;
            }
        }

        /// <summary>
        /// Start and end of the next flash in TIME units; null means nothing is scheduled.
        /// </summary>
        private float? startFlashTime;

        private float? endFlashTime;

        /// <summary>
        /// Interval the current schedule was built with, used to shift the start when the interval
        /// changes.
        /// </summary>
        private float intervalBackup;

        /// <summary>
        /// Reads Interval once per call, so random types get a new jitter on each call.
        /// </summary>
        internal bool getStrobe() {
            var interval = this.Interval;
            // With strobing off the schedule is dropped on every call, so the method keeps
            // returning true and the light reads as constantly lit.
            if (this.Strobe == 0) {
                this.startFlashTime = null;
            }

            if (this.endFlashTime != null && this.endFlashTime <= TIME)
                this.startFlashTime = null;

            // Infinity comes from Interval when Strobe is 0. A new schedule places the next start
            // one interval ahead and returns true for this call.
            if (this.startFlashTime == null || float.IsInfinity((float)this.startFlashTime)) {
                this.startFlashTime = TIME + interval;
                this.endFlashTime = this.startFlashTime + this.StrobeDuration;
                this.intervalBackup = interval;

                return true;
            } else {
                // If the interval changed, the pending start moves by the difference: backup 0.1
                // and new 0.05 pull the start 0.05 earlier, and the end follows so the window
                // stays StrobeDuration long.
                if (this.intervalBackup != interval) {
                    this.startFlashTime = this.startFlashTime - (this.intervalBackup - interval);
                    this.endFlashTime = this.startFlashTime + this.StrobeDuration;
                    this.intervalBackup = interval;
                }

                // False before the start; from the start until endFlashTime passes the method
                // returns true, after which the next call reschedules.
                if (TIME < this.startFlashTime)
                    return false;
            }
            return true;
        }

        #endregion

        public override Effect OnGetIconEffect(Effect effect) {
            // For image display, a missing image texture switches off DrawDeviceImage, and the
            // NoIcon parameters give the fallback colour and pixel size.
            if (effect.Name.Equals("Group-./DeviceImage") && this.DisplayType == EDeviceIconDisplayType.Image) {
                effect.Parameters["NoIconFoundColor"].SetValue(Color.DarkRed.ToVector4());
                effect.Parameters["NoIconPixelSize"].SetValue(0.05f);

                var gobo = this.ImageTexture;

                effect.Parameters["deviceImage"].SetValue(gobo);
                effect.Parameters["DrawDeviceImage"].SetValue(gobo != null);

                return effect;
            } else if (effect.Name.Equals("DeviceStatusOverlay")) {
                var icons = StatusOverlayManager.getInstance();
                // Each status icon i writes its own numbered parameter set (DrawTexture0, Texture0
                // and so on), following the order of StatusIcons.
                for (byte i = 0; i < icons.StatusIcons.Count; i++) {
                    var icon = StatusOverlayManager.getInstance().StatusIcons.ToList()[i];
                    var show = false;
                    switch (icon.IconType) {
                        case StatusOverlayIcon.StatusIconType.Disabled:
                            show = this.ShowForbidden;
                            break;

                        case StatusOverlayIcon.StatusIconType.Warning:
                            show = this.ShowWarning;
                            break;

                        case StatusOverlayIcon.StatusIconType.EraseLamp:
                            show = this.ShowEraseLamp;
                            break;

                        case StatusOverlayIcon.StatusIconType.Reset:
                            show = this.ShowReset;
                            break;

                        case StatusOverlayIcon.StatusIconType.StartLamp:
                            show = this.ShowStartLamp;
                            break;

                        case StatusOverlayIcon.StatusIconType.UNKNOWN:
                        // UNKNOWN and any type not listed above share the ShowUnknowns flag.
                        default:
                            show = this.ShowUnknowns;
                            break;
                    }

                    effect.Parameters["DrawTexture" + i].SetValue(show);

                    if (show) {
                        var texture = icon.GetTexture(this.GraphicsDevice);
                        effect.Parameters["Texture" + i].SetValue((Texture)texture);
                        effect.Parameters["TextureIntensity" + i].SetValue(icon.Intensity);
                        effect.Parameters["TextureColor" + i].SetValue(icon.Color);
                        var scaling = icon.GetScalefactor(new Vector2(Size.Width, Size.Height));
                        // Example: a scale of 4 gives 1 - 1/4 = 0.75, so an icon at Position (0,
                        // 0) is offset by -0.375 on each axis.
                        var scalingfactor = Vector2.One - Vector2.One / scaling;
                        effect.Parameters["TexturePosition" + i].SetValue(-scalingfactor * (Vector2.One * 0.5f + icon.Position));
                        effect.Parameters["TextureSize" + i].SetValue(scaling);
                        effect.Parameters["TextureRotation" + i].SetValue(icon.Rotation);
                    } else {
                        // Hidden slots get the manager's empty texture instead of the icon's.
                        effect.Parameters["Texture" + i].SetValue((Texture)TextureManager.getInstance().GetEmpty(this.GraphicsDevice));
                    }
                }

                return effect;
            }

            // Any other effect name returns null, including names starting with DeviceIcon.
            return null;
        }
    }
}
