/*
 * Hosts a draw mode in a graphics-device control that repaints it on demand. Updates go through
 * UpdateInternal, which asks the draw mode to refresh and then invalidates, and painting goes
 * through Draw. Both take the same lock, so an update never interleaves with a draw. The doUpdate
 * flag gates idle-driven refreshes, and RedrawOnlyOnChange switches that gate to the needUpdate
 * flag. A pixel-space orthographic matrix is rebuilt on each resize, and the font and effect are
 * reloaded whenever the graphics device changes.
 */
using System;
using System.Windows.Forms.Design;
using Lumos.GUI.Themes;
using LumosLIB.Tools;
using LumosLIB.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.ListView.Mode;
using LumosControls.Theme;
using System.Windows.Forms;
using org.symefen.lumos.XNAViews.Modules;
using System.ComponentModel;

namespace org.symefen.lumos.XNAViews.ListView {
    public class ListView : GraphicsDeviceControl, IThemingControl {
        #region ------------------------ logging ------------------------

        private static readonly LumosLIB.Kernel.Log.ILumosLog log = LumosLIB.Kernel.Log.LumosLogger.getInstance(typeof(ListView));

        #endregion

        #region constants

        public const string LISTVIEW_CONTROLS_EFFECT = "listViewControlsEffect";

        #endregion

        #region FONTS

        internal SpriteFont scaleFont;
        #endregion

        #region EFFECTS

        internal Effect ControlsEffect { get; private set; }

        #endregion

        #region UPDATES
        /// <summary>
        /// Shared by UpdateInternal and Draw so the draw mode is never refreshed while it is being
        /// drawn.
        /// </summary>
        private object objectLocker = new object();

        private bool _doUpdate = true;
        /// <summary>
        /// With RedrawOnlyOnChange set, the getter reports needUpdate and ignores _doUpdate. In
        /// that mode SuspendUpdate and ResumeUpdate change nothing the getter sees.
        /// </summary>
        bool doUpdate {
            get {
                if (RedrawOnlyOnChange)
                    return needUpdate;
                else
                    return this._doUpdate;
            }
            set {
                this._doUpdate = value;
            }
        }
        /// <summary>
        /// Cleared at the end of every UpdateInternal, even when the update threw.
        /// </summary>
        internal bool needUpdate = false;
        internal bool needDraw = false;

        public bool RedrawOnlyOnChange { get; set; }

        #endregion

        #region VIEWPORT
        private Matrix ortographic;
        public Matrix Ortographic => this.ortographic;

        #endregion

        #region TIMING
        public long DrawStartTime { get; private set; }
        #endregion

        #region DRAWING

        private AbstractDrawMode drawMode;

        internal SpriteFont ScaleFont { get => scaleFont; private set => scaleFont = value; }
        /// <summary>
        /// Null is accepted. A non-null mode is bound to this control and gets its current theme,
        /// so the mode can draw immediately.
        /// </summary>
        public AbstractDrawMode DrawMode {
            get => this.drawMode;
            set {
                this.drawMode = value;

                if (this.drawMode != null) {
                    this.drawMode.Owner = this;
                    this.drawMode.Theme = this.Theme;
                }
            }
        }

        #endregion

        #region Theming

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [DefaultValue(null)]
        public override IGUITheme Theme {
            get => base.Theme;
            // Passes the new theme on to the current draw mode so mode and control stay
            // consistent.
            set {
                base.Theme = value;
                if (this.drawMode != null)
                    this.drawMode.Theme = value;
            }
        }

        #endregion

        #region initialize
        ~ListView() {
            Application.Idle -= IDLE_Tick;
        }

        protected override void Initialize() {
            this.RunTests();
            this.Start();
        }

        private void Start() {
        }
        #endregion

        #region UPDATE and DRAW

        private long lastIdleTick = 0;
        private void DrawTimer_Tick(object sender, EventArgs e) {
            if (!Visible)
                return;

            // Fires the idle refresh only when more than 50 ms have passed since the last one. If
            // the last tick was 60 ms ago, 60 > 50 and it runs; at exactly 50 ms it does not.
            long ticks = DateTime.Now.Ticks;

            if (((ticks - lastIdleTick) / TimeSpan.TicksPerMillisecond) > 50)
                if (this.drawMode != null)
                    if (this.doUpdate)
                        IDLE_Tick(sender, e);
        }

        private void IDLE_Tick(object sender, EventArgs e) {
            // The timestamp is taken before the visibility and doUpdate checks, so a skipped call
            // still delays the next timer-driven refresh.
            lastIdleTick = DateTime.Now.Ticks;

            if (this.drawMode != null && this.Visible)
                if (this.doUpdate) {
                    this.UpdateInternal();
                    this.Invalidate();
                }
        }

        #endregion

        #region TestCases

        /// <summary>
        /// Only when the control runs as its own instance does it install a TreeGridMode and run
        /// its test.
        /// </summary>
        private bool RunTests() {
            if (GraphicsDeviceControl.IsRunAsOwnInstance) {
                this.DrawMode = new TreeGridMode();
                this.DrawMode.RunTest();

                return true;
            }
            return false;
        }

        #endregion

        #region DrawList

        public void SuspendUpdate() {
            this.doUpdate = false;
        }

        /// <summary>
        /// Refreshes and repaints right away, so changes made while suspended become visible
        /// without waiting for the next tick.
        /// </summary>
        public void ResumeUpdate() {
            this.doUpdate = true;

            UpdateInternal();
            this.Invalidate();
        }

        internal void UpdateInternal() {
            try {
                lock (this.objectLocker)
                    if (drawMode != null)
                        this.DrawMode.RaiseUpdate();

                // needDraw is set even when there is no draw mode, and Draw clears it again.
                this.needDraw = true;
                this.Invalidate();
            } catch (Exception ex) {
                log.Error(ex.Message, ex);
            }
            this.needUpdate = false;
        }
        #endregion


        protected override bool Draw(Rectangle clipingRectangle) {
            this.DrawStartTime = DateTime.UtcNow.Ticks;

            // Uses the theme's back colour when a theme is set, otherwise black.
            this.GraphicsDevice.Clear((Theme != null) ? Theme.BackColorTools.FromWindowsColor() : Color.Black);

            lock (this.objectLocker)
                try {
                    // SpriteBatch.Begin throws if a batch is already open. In that case End is
                    // tried so the batch is closed before the draw mode starts its own.
                    try {
                        this.SpriteBatch.Begin();
                        this.SpriteBatch.End();
                    } catch {
                        try {
                            this.SpriteBatch.End();
                        } catch {
                        }
                    }

                    if (this.drawMode != null)
                        this.DrawMode.Draw(clipingRectangle);
                } catch (Exception ex) {
                    log.Error(ex.Message, ex);
                }

            this.needDraw = false;

            return true;
        }

        protected override void OnSizeChanged(EventArgs e) {
            //render size changed
            this.ortographic = Matrix.CreateOrthographicOffCenter(0f, this.Width, this.Height, 0f, 0f, 1f);

            base.OnSizeChanged(e);

            // The draw mode is refreshed after the base resize handling, so it sees the new size.
            this.UpdateInternal();
            this.Invalidate();
        }

        protected override void GraphicsDeviceChanged(GraphicsDevice newGraphicsDevice) {
            // Device-bound resources are reloaded on every device change, because the old ones
            // belong to the previous device.
            this.ScaleFont = StandartFont;
            this.ControlsEffect = this.ContentManager.Load<Effect>(LISTVIEW_CONTROLS_EFFECT);
        }
    }
}
