/*
 * Full stage icon for a lighting device or beam. It adds iris, four framing blades, a pan/tilt
 * position, a two-colour split and three gobo layers to the base lighting state. It passes all of
 * these to effects whose name starts with "DeviceIcon". As in the base class, setters compare
 * first and invalidate only on a change. Other effects, and a DeviceIcon effect whose gobo texture
 * has been disposed, go to the base OnGetIconEffect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace org.symefen.lumos.XNAViews.StageView {

    public class DeviceOrBeamIcon : AbstractDeviceOrBeamBase {

        #region Dimmer Blades

        private float iris;

        public virtual float Iris {
            get { return this.iris; }
            set {
                if (this.iris == value) return;

                this.iris = value;
                this.Invalidate(true);
            }
        }

        private Vector2[] blades;

        public virtual Vector2[] Blades {
            get { return this.blades; }
            set {
                // Exactly four corners are required; OnGetIconEffect reads them as top-left,
                // top-right, bottom-right and bottom-left.
                if (value.Length != 4) throw new IndexOutOfRangeException();

                // Array Equals compares references, so only the same array instance is skipped; a
                // new array with equal values still invalidates.
                if ((this.blades?.Equals(value)).GetValueOrDefault()) return;
                this.blades = value;
                this.Invalidate(true);
            }
        }

        private float bladesIndex;

        public virtual float BladesIndex {
            get { return this.bladesIndex; }
            set {
                if (this.bladesIndex == value) return;

                this.bladesIndex = value;
                this.Invalidate(true);
            }
        }

        public float Pan { get; private set; }

        public float Tilt { get; private set; }

        /// <summary>
        /// Pan and tilt are also packed into Position as (pan, tilt), the vector the shader
        /// receives.
        /// </summary>
        public void SetPosition(float pan, float tilt) {
            if (this.Pan == pan && this.Tilt == tilt) return;

            this.Pan = pan;
            this.Tilt = tilt;

            this.Position = new Vector2(pan, tilt);
            this.Invalidate(true);
        }

        protected virtual Vector2 Position { get; set; }

        #endregion

        #region Color

        private System.Drawing.Color _colorLeft;

        public System.Drawing.Color ColorLeft {
            get { return this._colorLeft; }
            set {
                if (this._colorLeft == value) return;

                this._colorLeft = value;
                // Keeps an XNA copy with the same channels, alpha included, for the shader
                // parameters.
                this.XnaColorLeft = new Color(value.R, value.G, value.B, value.A);
                this.Invalidate(true);
            }
        }

        protected virtual Color XnaColorLeft { get; set; }

        private System.Drawing.Color _colorRight;

        public System.Drawing.Color ColorRight {
            get { return this._colorRight; }
            set {
                if (this._colorRight == value) return;

                this._colorRight = value;
                this.XnaColorRight = new Color(value.R, value.G, value.B, value.A);
                this.Invalidate(true);
            }
        }

        protected virtual Color XnaColorRight { get; set; }

        private float splitColorPosition;

        public virtual float SplitColorPosition {
            get { return this.splitColorPosition; }
            set {
                if (this.splitColorPosition == value) return;

                this.splitColorPosition = value;
                this.Invalidate(true);
            }
        }

        #endregion

        #region Gobo

        /// <summary>
        /// Three slots, matching the three gobo layers written for the DeviceIcon effect; each is
        /// created in the constructor.
        /// </summary>
        private readonly IconGobo[] _gobos = new IconGobo[3];

        public IconGobo[] Gobos {
            get {
                return this._gobos;
            }
        }

        #endregion

        #region

        protected DeviceOrBeamIcon(string ID, System.Drawing.Point Location, string Name) : base(ID) {
            this.Location = Location;
            this.Name = Name;

            for (int i = 0; i < this._gobos.Length; i++) {
                // Each gobo gets this icon as its parent.
                this._gobos[i] = new IconGobo() {
                    Parent = this
                };
            }
        }

        #endregion

        /// <see cref="AbstractIconBase.OnGetIconEffect(Effect)"/>
        public override Effect OnGetIconEffect(Effect effect) {
            if (effect.Name.StartsWith("DeviceIcon"))
            {
                // Iris is capped at 1 before it reaches the shader.
                effect.Parameters["irisPercent"].SetValue(this.Iris < 1 ? this.Iris : 1);

                // A Dimmer of 0 reaches the shader as 0.000001.
                effect.Parameters["Dimmer"].SetValue(this.Dimmer + 0.000001f);

                effect.Parameters["position"].SetValue(this.Position);

                effect.Parameters["DrawShutter"].SetValue(this.HasShutter);
                // Inverted: Shutter true means the shutter is open.
                effect.Parameters["ShutterClosed"].SetValue(!this.Shutter);

                effect.Parameters["LightColorLeft"].SetValue(this.XnaColorLeft.ToVector4());
                effect.Parameters["LightColorRight"].SetValue(this.XnaColorRight.ToVector4());

                effect.Parameters["SplitColorPosition"].SetValue(this.SplitColorPosition);

                effect.Parameters["ColorTemp"].SetValue(this.XNAColorTemp.ToVector4());

                // Blade parameters are written only when blades exist and HasBlades is set.
                if (this.Blades != null && this.HasBlades) {
                    effect.Parameters["BladeTopLeft"].SetValue(this.Blades[0]);
                    effect.Parameters["BladeTopRight"].SetValue(this.Blades[1]);
                    effect.Parameters["BladeBottumRight"].SetValue(this.Blades[2]);
                    effect.Parameters["BladeBottumLeft"].SetValue(this.Blades[3]);
                }

                // Shader indices run from 1 to 3, while Gobos is 0-based.
                for (var index = 1; index <= 3; index++) {
                    var gobo = this.Gobos[index - 1];

                    // A disposed gobo texture stops the loop and hands the effect to the base
                    // class, which returns null for DeviceIcon names; parameters for earlier gobos
                    // have already been set.
                    if (gobo.XnaGobo?.IsDisposed ?? false) return base.OnGetIconEffect(effect);

                    // The first gobo always draws; the second and third draw only if their name
                    // differs from the first's, so gobo 2 with the same name as gobo 1 is skipped.
                    var drawGobo = index == 1 || !Equals(gobo.GoboName, this.Gobos[0].GoboName);

                    effect.Parameters["goboRotationAngle" + index].SetValue(gobo.CalculateRotation(TIME));
                    effect.Parameters["icon" + index].SetValue(gobo.XnaGobo);
                    // Drawing also requires that the gobo has a texture.
                    effect.Parameters["DrawIcon" + index].SetValue(gobo.XnaGobo != null & drawGobo);
                }

                return effect;
            } else return base.OnGetIconEffect(effect);
        }
    }
}
