/*
 * Keeps a 2D view transform for a GraphicsDeviceControl by folding zoom, rotation and scroll steps
 * into one accumulated Matrix, and maps the mouse back through its inverse into world coordinates.
 * Parent mouse and key events drive it: middle-drag scrolls directly, the wheel zooms or scrolls,
 * and a left press on the on-screen overlay or arrow, plus/minus or comma/period keys start a 10
 * ms timer that applies ScrollVector, ZoomVector and RotationVector each tick. Every change goes
 * through UpdateMatrix, which decomposes the matrix back into Zoom, Scroll and Rotation, raises
 * change events and repaints. ResetCameraOverlayPositions must run before the overlay is
 * hit-tested or drawn, because it fills all layout fields.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Timers;
using org.symefen.lumos.XNAViews.Tools;
using LumosLIB.Kernel.Log;
using LumosLIB.XNA;
using StageView = org.symefen.lumos.XNAViews.StageView.StageView;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Color = Microsoft.Xna.Framework.Color;

namespace org.symefen.lumos.XNAViews.Modules
{
    public class Camera
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(Camera));
        /// <summary>
        /// Used for the overlay-reset message, which DrawControlOverlay can trigger from inside a
        /// draw pass.
        /// </summary>
        private static readonly ILumosLog singleLog = new SingleLogDecorator(log) { ReLogCount = 100 };

        /// <summary>
        /// Screen point of the last middle-button position while dragging, null otherwise;
        /// MouseMove moves it to the current point after each step so every scroll uses only the
        /// increment.
        /// </summary>
        private Point? _mouseStartPointMiddleButton;
        /// <summary>
        /// Null when no continuous processing runs; StartProcessingTimer creates it only when null,
        /// and ProcessCameraChanges stops it and sets it back to null.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Bounds for LogZoom, checked by DoZoom; MINZOOM also serves as the smallest step for
        /// wheel zoom, overlay zoom and keyboard rotation.
        /// </summary>
        private const float MINZOOM = 0.01f;
        private const float MAXZOOM = 1000;

        public GraphicsDeviceControl Parent { get; private set; }
        public GraphicsDevice GraphicsDevice { get { return Parent.GraphicsDevice; } }

        public Point MousePosition { get; private set; }
        public float Zoom { get; private set; }
        /// <summary>
        /// Raises the raw matrix scale to the power e and clamps it to 0.01..1000, e.g. Zoom 2
        /// gives about 6.58 and Zoom 0.5 about 0.152.
        /// </summary>
        public float LogZoom
        {
            get
            {
                return Math.Max(MINZOOM, Math.Min(MAXZOOM, (float)Math.Pow(Zoom, Math.E)));
            }
        }
        public float Rotation { get; private set; }
        public Vector2 Scroll { get; private set; }
        /// <summary>
        /// Accumulated world-to-screen transform; UpdateMatrix multiplies each new step on the
        /// right, so the step acts in screen space after everything applied so far.
        /// </summary>
        public Matrix TransformMatrix { get; private set; }
        /// <summary>
        /// Re-entrancy guard: while UpdateMatrix runs, for instance inside a ZoomChanged handler, a
        /// nested DoZoom, DoScroll or DoRotation call is dropped.
        /// </summary>
        public bool IsProcessingMatrix { get; private set; }
        /// <summary>
        /// Mouse position mapped through the inverse of TransformMatrix, i.e. the world point under
        /// the mouse.
        /// </summary>
        public Vector2 Cursor { get; private set; }
        public bool IsProcessingCursor { get; private set; }

        private bool _showCameraControlOverlay = false;
        public bool ShowCameraControlOverlay
        {
            get
            {
                return _showCameraControlOverlay;
            }
            set
            {
                // Layout is recomputed only on the off-to-on switch, so the invalidated area below
                // uses bounds that match the current viewport.
                if (!_showCameraControlOverlay & value)
                    ResetCameraOverlayPositions();
                _showCameraControlOverlay = value;
                // The rectangle starts at the top-left of the position control and takes
                // lockBounds' right and bottom edges as width and height, so it reaches past the
                // lock button at the bottom-right.
                Parent.InvalidateTransform(new RectangleF(
                    positionBounds.Left, positionBounds.Top,
                    lockBounds.Right, lockBounds.Bottom).ToRectangle());

                if (_showCameraControlOverlay)
                    log.Debug("Switch Camera Controls on");
                else
                    log.Debug("Switch Camera Controls off");
            }
        }

        /// <summary>
        /// Each overlay texture is looked up in TextureManager on every access;
        /// ResetCameraOverlayPositions checks these for null and falls back to a 32x32 size.
        /// </summary>
        internal Texture2D SimpleTexture
        {
            get
            {
                return TextureManager.getInstance().GetEmpty(GraphicsDevice);
            }
        }
        internal Texture2D ArrowTexture
        {
            get
            {
                return TextureManager.getInstance().GetTexture(GraphicsDevice, "arrow_left_blue");
            }
        }
        internal Texture2D ArrowTexture2
        {
            get
            {
                return TextureManager.getInstance().GetTexture(GraphicsDevice, "arrow_up_left_blue");
            }
        }
        internal Texture2D CenterTexture
        {
            get
            {
                return TextureManager.getInstance().GetTexture(GraphicsDevice, "bullet_ball_glass_blue");
            }
        }
        internal Texture2D ZoomInTexture
        {
            get
            {
                return TextureManager.getInstance().GetTexture(GraphicsDevice, "zoom_in");
            }
        }

        internal Texture2D ZoomOutTexture
        {
            get
            {
                return TextureManager.getInstance().GetTexture(GraphicsDevice, "zoom_out");
            }
        }

        internal Texture2D LockTexture
        {
            get
            {
                return TextureManager.getInstance().GetTexture(GraphicsDevice, "lock_closed");
            }
        }

        internal Texture2D UnlockTexture
        {
            get
            {
                return TextureManager.getInstance().GetTexture(GraphicsDevice, "lock_open");
            }
        }

        public event EventHandler<ZoomEventArgs> ZoomChanged;
        public event EventHandler<RotationEventArgs> RotationChanged;
        public event EventHandler<ScrollEventArgs> ScrollChanged;
        public event EventHandler<CursorEventArgs> CursorChanged;

        /// <summary>
        /// Keys win over the mouse. With keys each axis is -1, 0 or 1, Up being -1 because screen y
        /// grows downward. With the mouse the offset inside positionBounds is divided by half its
        /// size and clamped to 0..2, then 1 is subtracted: with Left 10 and Width 138.6, mouse X
        /// 113.95 gives 103.95 / 69.3 = 1.5, hence 0.5. The overlay also uses this to shift the
        /// centre ball.
        /// </summary>
        public Vector2 ScrollVector
        {
            get
            {
                if (IsKeyOnPositionControl)
                    return new Vector2(
                        (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Left) ? -1 : 0) +
                        (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Right) ? 1 : 0),
                        (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Down) ? 1 : 0) +
                        (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Up) ? -1 : 0));
                if (IsMouseDownOnPositionControl)
                {
                    float x = (MousePosition.X - positionBounds.Left) / (positionBounds.Width / 2);
                    float y = (MousePosition.Y - positionBounds.Top) / (positionBounds.Height / 2);
                    return new Vector2(Math.Min(2, Math.Max(0, x)), Math.Min(2, Math.Max(0, y))) - Vector2.One;
                }
                return Vector2.Zero;
            }
        }
        public bool IsCursorOnPositionControl { get; private set; }
        public bool IsMouseDownOnPositionControl { get; private set; }
        /// <summary>
        /// XOR per axis: holding both Up and Down cancels that axis, and the result is true only if
        /// at least one axis has exactly one key held; ^ binds tighter than ||.
        /// </summary>
        public bool IsKeyOnPositionControl
        {
            get
            {
                return Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Up) ^
                    Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Down) ||
                    Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Left) ^
                    Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Right);
            }
        }

        /// <summary>
        /// Minus gives +1 and plus -1, scaled by 5 with Shift, else 1 with Ctrl, else 0.1, then
        /// divided by 10; Shift+minus gives 0.5 and plain plus -0.01. DoZoom scales by 1 - value,
        /// so negative enlarges. On the overlay, the left half (zoom-in icon) gives -MINZOOM, the
        /// right half +MINZOOM, and the exact middle 0 through Math.Sign.
        /// </summary>
        public float ZoomVector
        {
            get
            {
                if (IsKeyOnZoomControl)
                    return (
                        (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.OemMinus) ? 1 : 0) +
                        (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Oemplus) ? -1 : 0)) *
                        (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.ShiftKey) ? 5.0f :
                        Parent.PressedKeys.Contains(System.Windows.Forms.Keys.ControlKey) ? 1.0f : 0.1f) / 10;
                if (IsMouseDownOnZoomControl)
                {
                    float x = (MousePosition.X - zoomBounds.Left) / (zoomBounds.Width / 2);
                    return Math.Sign(Math.Min(2, Math.Max(0, x)) - 1) * MINZOOM;
                }
                return 0;
            }
        }
        public bool IsCursorOnZoomControl { get; private set; }
        public bool IsMouseDownOnZoomControl { get; private set; }
        public bool IsKeyOnZoomControl
        {
            get
            {
                return Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Oemplus) ^
                    Parent.PressedKeys.Contains(System.Windows.Forms.Keys.OemMinus);
            }
        }

        /// <summary>
        /// Period gives +1 and comma -1, in degrees per call: Ctrl+Shift 0.5, Ctrl alone 0.1,
        /// otherwise 0.01. Only keys are read here.
        /// </summary>
        public float RotationVector
        {
            get
            {
                if (IsKeyOnRotationControl)
                {
                    float x = (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.OemPeriod) ? 1 : 0) +
                        (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Oemcomma) ? -1 : 0);
                    if (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.ControlKey))
                    {
                        if (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.ShiftKey))
                        {
                            x *= 0.5f;
                        }
                        else
                        {
                            x *= 0.1f;
                        }
                    }
                    else
                    {
                        x *= MINZOOM;
                    }
                    return x;
                }
                return 0;
            }
        }
        public bool IsCursorOnRotationControl { get; private set; }
        public bool IsMouseDownOnRotationControl { get; private set; }
        /// <summary>
        /// True only when exactly one of period and comma is held.
        /// </summary>
        public bool IsKeyOnRotationControl
        {
            get
            {
                return Parent.PressedKeys.Contains(System.Windows.Forms.Keys.OemPeriod) ^
                    Parent.PressedKeys.Contains(System.Windows.Forms.Keys.Oemcomma);
            }
        }

        public bool IsCursorOnLockControl { get; private set; }
        public bool IsMouseDownOnLockControl { get; private set; }

        /// <summary>
        /// When true the plain wheel scrolls and Ctrl+wheel zooms; when false the wheel always
        /// zooms.
        /// </summary>
        public bool MouseWheeAndCtrlToZoom
        {
            get;
            set;
        }

        /// <summary>
        /// Subscribes to the parent's input events, sets the identity view and overlay layout
        /// through ResetCameraView, and registers F7 to reset the view and F10 to toggle the
        /// overlay.
        /// </summary>
        public Camera(GraphicsDeviceControl parent)
        {
            Parent = parent;
            Parent.AddDebugOverlayDelegateLeft(debugStringCursor);
            Parent.AddDebugOverlayDelegateLeft(debugStringTransformation);
            Parent.MouseWheel += Parent_MouseWheel;
            Parent.MouseDown += Parent_MouseDown;
            Parent.MouseUp += Parent_MouseUp;
            Parent.MouseClick += Parent_MouseClick;
            Parent.MouseDoubleClick += Parent_MouseDoubleClick;
            Parent.MouseMove += Parent_MouseMove;
            Parent.MouseEnter += Parent_MouseEnter;
            Parent.KeyDown += Parent_KeyDown;

            ResetCameraView();
            UpdateMatrix();

            Parent.AvailableShortcuts.Add(new Shortcut(() =>
            {
                log.Debug("Press F7");
                ResetCameraView();
            }, System.Windows.Forms.Keys.F7));
            Parent.AvailableShortcuts.Add(new Shortcut(() =>
            {
                log.Debug("Press F10");
                ShowCameraControlOverlay = !ShowCameraControlOverlay;
            }, System.Windows.Forms.Keys.F10));
        }

        /// <summary>
        /// Only starts the timer; the held keys are read on its next tick.
        /// </summary>
        private void Parent_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            StartProcessingTimer();
        }

        private void Parent_MouseEnter(object sender, EventArgs e)
        {
            UpdateCursor();
        }

        /// <summary>
        /// The IsCursorOn flags stay true only while the same control was pressed and the mouse is
        /// still inside it. For middle-drag the delta is start minus current, so moving right by 5
        /// px gives DoScroll(-5, 0), a +5 translation that keeps the content under the mouse.
        /// </summary>
        private void Parent_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            MousePosition = e.Location;
            UpdateCursor();
            IsCursorOnPositionControl = IsMouseDownOnPositionControl && ShowCameraControlOverlay && positionBounds.Contains(new PointF(e.Location.X, e.Location.Y));
            IsCursorOnZoomControl = IsMouseDownOnZoomControl && ShowCameraControlOverlay && zoomBounds.Contains(new PointF(e.Location.X, e.Location.Y));

            if (_mouseStartPointMiddleButton != null && e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                int deltaX = _mouseStartPointMiddleButton.Value.X - e.Location.X;
                int deltaY = _mouseStartPointMiddleButton.Value.Y - e.Location.Y;
                _mouseStartPointMiddleButton = e.Location;
                DoScroll(deltaX, deltaY);
            }
        }

        /// <summary>
        /// Clearing the pressed flags lets the next timer tick stop the timer and reset the
        /// overlay.
        /// </summary>
        private void Parent_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            MousePosition = e.Location;
            UpdateCursor();
            IsCursorOnPositionControl = IsMouseDownOnPositionControl = false;
            IsCursorOnZoomControl = IsMouseDownOnZoomControl = false;
            IsCursorOnRotationControl = IsMouseDownOnRotationControl = false;
            if (e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                _mouseStartPointMiddleButton = null;
            }
        }

        /// <summary>
        /// Reuses MouseUp so a click leaves the same cleared state.
        /// </summary>
        private void Parent_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            Parent_MouseUp(sender, e);
        }

        private void Parent_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            
        }

        /// <summary>
        /// Middle press only records the drag start. Left press hit-tests the overlay, only while
        /// it is shown, and starts the timer so a held control keeps acting.
        /// </summary>
        private void Parent_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                _mouseStartPointMiddleButton = e.Location;
            }
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                MousePosition = e.Location;
                UpdateCursor();
                IsCursorOnPositionControl = IsMouseDownOnPositionControl = ShowCameraControlOverlay && positionBounds.Contains(new PointF(e.Location.X, e.Location.Y));
                IsCursorOnZoomControl = IsMouseDownOnZoomControl = ShowCameraControlOverlay && zoomBounds.Contains(new PointF(e.Location.X, e.Location.Y));
                IsCursorOnLockControl = IsMouseDownOnLockControl = ShowCameraControlOverlay && lockBounds.Contains(new PointF(e.Location.X, e.Location.Y));
                if (IsMouseDownOnLockControl)
                {
                    ((StageView.StageView)Parent).LockMove = !((StageView.StageView)Parent).LockMove;
                    Parent.Invalidate(lockBounds.ToRectangle());
                }
                StartProcessingTimer();
            }
        }

        private void Parent_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            MousePosition = e.Location;

            // Forward wheel (positive Delta) gives z = -1, a negative zoom step and a scale above
            // 1, i.e. zoom in.
            int z = -Math.Sign(e.Delta);

            // Scroll mode: the raw Delta is the scroll distance, horizontal by default and
            // vertical with Shift.
            if (MouseWheeAndCtrlToZoom && !Parent.PressedKeys.Contains(System.Windows.Forms.Keys.ControlKey))
            {
                float x = e.Delta;
                if (MouseWheeAndCtrlToZoom && !Parent.PressedKeys.Contains(System.Windows.Forms.Keys.ShiftKey))
                    DoScroll(x, 0);
                else
                    DoScroll(0, x);
            }
            else
            {
                // Step sizes match the keyboard rotation rule: Ctrl+Shift 0.5, Ctrl 0.1, otherwise
                // 0.01; a forward notch with Ctrl gives -0.1 and a scale of 1.1.
                float zoom = 0f;
                if (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.ControlKey))
                {
                    if (Parent.PressedKeys.Contains(System.Windows.Forms.Keys.ShiftKey))
                    {
                        zoom += z * 0.5f;
                    }
                    else
                    {
                        zoom += z * 0.1f;
                    }
                }
                else
                {
                    zoom += z * MINZOOM;
                }
                DoZoom(zoom);
            }
        }

        /// <summary>
        /// Zooming in (zoom &lt;= 0) is allowed only while LogZoom is below MAXZOOM and zooming out
        /// only while above MINZOOM, so once the clamped LogZoom reaches a bound, further steps
        /// that way are ignored. The scale factor is 1 - zoom, pivoting at the mouse or, when
        /// useMousePosition is false, at the control's centre.
        /// </summary>
        public void DoZoom(float zoom, bool useMousePosition = true)
        {
            if ((zoom <= 0 && LogZoom < MAXZOOM) || (zoom >= 0 && LogZoom > MINZOOM))
            {
                UpdateMatrix(1 - zoom, useMousePosition: useMousePosition);
            }
        }

        public void DoScroll(float x, float y, bool useMousePosition = true)
        {
            UpdateMatrix(scrollX: x, scrollY: y, useMousePosition: useMousePosition);
        }

        /// <summary>
        /// Rotation is in degrees; UpdateMatrix converts it to radians.
        /// </summary>
        public void DoRotation(float rotation, bool useMousePosition = true)
        {
            UpdateMatrix(rotation: rotation, useMousePosition: useMousePosition);
        }

        /// <summary>
        /// Identity first; the following UpdateMatrix with default arguments re-derives Zoom,
        /// Scroll and Rotation from it and raises the change events where they differed.
        /// </summary>
        public void ResetCameraView()
        {
            log.Debug("Reset CameraView");
            TransformMatrix = Matrix.Identity;
            UpdateMatrix();
            ResetCameraOverlayPositions();
            Parent.Invalidate();
        }

        /// <summary>
        /// SynchronizingObject set to the control makes Elapsed run on the control's UI thread, so
        /// ProcessCameraChanges can touch the control and the matrix without locking.
        /// </summary>
        private void StartProcessingTimer()
        {
            if (timer == null)
            {
                timer = new System.Timers.Timer(10);
                timer.Elapsed += (s, e) =>
                {
                    ProcessCameraChanges();
                };
                timer.Enabled = true;
                timer.SynchronizingObject = Parent;
                timer.Start();
            }
        }

        /// <summary>
        /// Scroll moves 10 px per unit per tick, so full deflection scrolls 10 px every 10 ms.
        /// Overlay zoom pivots at the control centre, as the mouse sits on the button, while key
        /// zoom pivots at the mouse.
        /// </summary>
        public void ProcessCameraChanges()
        {
            if ((ShowCameraControlOverlay && IsMouseDownOnPositionControl) || IsKeyOnPositionControl)
            {
                DoScroll(ScrollVector.X * 10, ScrollVector.Y * 10);
            }
            if ((ShowCameraControlOverlay && IsMouseDownOnZoomControl) || IsKeyOnZoomControl)
            {
                DoZoom(ZoomVector, !IsMouseDownOnZoomControl);
            }
            if ((ShowCameraControlOverlay && IsMouseDownOnRotationControl) || IsKeyOnRotationControl)
            {
                DoRotation(RotationVector);
            }
            // Stops as soon as no overlay button is held, even while keys are down, so keyboard
            // motion advances one step per KeyDown, auto-repeat included; resetting the layout and
            // repainting positionBounds puts the centre ball back in the middle.
            if (!IsMouseDownOnPositionControl && !IsMouseDownOnRotationControl && !IsMouseDownOnZoomControl && timer != null)
            {
                timer?.Stop();
                timer = null;
                ResetCameraOverlayPositions();
                Parent.Invalidate(positionBounds.ToRectangle());
            }
        }

        /// <summary>
        /// The step moves the pivot to the origin, rotates about Z, scales uniformly, moves back,
        /// then translates by minus the scroll. XNA uses row vectors, so the old matrix applies
        /// first: with scale 1.1 at pivot (100,50), screen point (100,50) stays put and (200,50)
        /// goes to (210,50). The result is decomposed so Zoom, Scroll and Rotation always describe
        /// the whole matrix, and events fire only for values that changed.
        /// </summary>
        private void UpdateMatrix(float zoom = 1, float scrollX = 0, float scrollY = 0, float rotation = 0, bool useMousePosition = true)
        {
            if (!IsProcessingMatrix)
            {
                IsProcessingMatrix = true;
                Vector2 oldScroll = Scroll;
                float oldRotation = Rotation;
                float oldZoom = Zoom;

                Point posBy = useMousePosition ? MousePosition : new Point(Parent.Width / 2, Parent.Height / 2);

                TransformMatrix = TransformMatrix *
                   Matrix.CreateTranslation(-posBy.X, -posBy.Y, 0) *
                   Matrix.CreateRotationZ((float)Math.PI * (rotation / 180)) *
                   Matrix.CreateScale(zoom, zoom, 1) *
                   Matrix.CreateTranslation(posBy.X, posBy.Y, 0) *
                   Matrix.CreateTranslation(-scrollX, -scrollY, 0);

                // Runs before decomposition but after the new matrix is set, so Cursor already
                // reflects this step.
                UpdateCursor();

                Vector3 transformScale;
                Quaternion transformRot;
                Vector3 transformTrans;

                TransformMatrix.Decompose(out transformScale, out transformRot, out transformTrans);
                Zoom = transformScale.X;
                Scroll = new Vector2(transformTrans.X, transformTrans.Y);
                Rotation = QuaternionToEuclidean(transformRot).Y * (180 / (float)Math.PI);

                if (oldZoom != Zoom && ZoomChanged != null)
                {
                    ZoomChanged(this, new ZoomEventArgs(Zoom, LogZoom));
                }
                if (oldRotation != Rotation && RotationChanged != null)
                {
                    RotationChanged(this, new RotationEventArgs(Rotation));
                }
                if (oldScroll != Scroll && ScrollChanged != null)
                {
                    ScrollChanged(this, new ScrollEventArgs(Scroll));
                }

                IsProcessingMatrix = false;
                Parent.Invalidate();
            }
        }

        /// <summary>
        /// Returns angles in radians. For a pure Z rotation by t the quaternion has X = Y = 0, W =
        /// cos(t/2) and Z = sin(t/2), so the general branch gives Y = atan2(sin t, cos t) = t,
        /// within -pi..pi, and X = Z = 0; this is why UpdateMatrix reads the Y component.
        /// </summary>
        public static Vector3 QuaternionToEuclidean(Quaternion rotation)
        {
            Vector3 euler = new Vector3();
            euler.X = (float)Math.Asin(2 * (rotation.W * rotation.Y - rotation.Z * rotation.X));

            double test = rotation.X * rotation.Y + rotation.Z * rotation.W;
            // Exact float comparisons: only a product of precisely 0.5 or -0.5 takes these
            // branches.
            if (test == 0.5)
            {
                euler.Y=(2) * (float)Math.Atan2(rotation.X, rotation.W);
                euler.Z = 0;
                return euler;

            }
            if (test == -0.5)
            {
                euler.Y=(-2) * (float)Math.Atan2(rotation.X, rotation.W);
                euler.Z = 0;
                return euler;
            }

            euler.Y = (float)Math.Atan2(2 * (rotation.W * rotation.Z + rotation.X * rotation.Y), 1 - 2 * (rotation.Y * rotation.Y + rotation.Z * rotation.Z));
            euler.Z = (float)Math.Atan((double)(2 * (rotation.W * rotation.X + rotation.Y * rotation.Z) / (1 - 2 * (rotation.X * rotation.X + rotation.Y * rotation.Y))));
            return euler;
        }

        /// <summary>
        /// The inverse transform turns screen into world: with only a scale of 2 in the matrix,
        /// mouse (100,60) gives Cursor (50,30). The guard drops a nested call from a CursorChanged
        /// handler.
        /// </summary>
        internal void UpdateCursor()
        {
            if (!IsProcessingCursor)
            {
                IsProcessingCursor = true;
                Vector2 oldCursor = Cursor;
                Vector2 mousePosition = new Vector2(MousePosition.X, MousePosition.Y);
                Matrix inverseMatrix = Matrix.Invert(TransformMatrix);
                Cursor = Vector2.Transform(mousePosition, inverseMatrix);

                if (oldCursor != Cursor && CursorChanged != null)
                {
                    CursorChanged(this, new CursorEventArgs(Cursor));
                }

                IsProcessingCursor = false;
            }
        }

        #region Control Overlay

        internal void DrawControlOverlay(SpriteBatch spriteBatch)
        {
            // Layout is rebuilt when the control was resized or the position control's bottom-left
            // corner has left the client area; the pressed state is dropped because the old hit
            // areas no longer hold.
            if (!oldParentBounds.Equals(Parent.Bounds) || !Parent.ClientRectangle.Contains((int)positionBounds.Left, (int)positionBounds.Bottom))
            {
                IsCursorOnPositionControl = IsMouseDownOnPositionControl = false;
                ResetCameraOverlayPositions();
            }
            var drawColor = Color.White;
            spriteBatch.Begin(SpriteSortMode.Deferred,
                   BlendState.NonPremultiplied,
                   SamplerState.LinearClamp,
                   depthStencilState: null,
                   rasterizerState: null);

            // Positions are top-left cell corners plus half a cell, with the origin at the texture
            // centre, so each arrow rotates in place; the four side arrows use angles 0, 90, 270
            // and 180 degrees.
            spriteBatch.Draw(ArrowTexture, arrowLocation1 + arrowCenter, null, drawColor, 0, arrowRelativCenter, arrowScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(ArrowTexture, arrowLocation2 + arrowCenter, null, drawColor, (float)Math.PI / 2, arrowRelativCenter, arrowScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(ArrowTexture, arrowLocation3 + arrowCenter, null, drawColor, 3 * (float)Math.PI / 2, arrowRelativCenter, arrowScale, SpriteEffects.FlipVertically, 0f);
            spriteBatch.Draw(ArrowTexture, arrowLocation4 + arrowCenter, null, drawColor, (float)Math.PI, arrowRelativCenter, arrowScale, SpriteEffects.FlipVertically, 0f);

            spriteBatch.Draw(ArrowTexture2, arrowLocation2_1 + arrowCenter, null, drawColor, 0, arrowRelativCenter, arrowScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(ArrowTexture2, arrowLocation2_2 + arrowCenter, null, drawColor, (float)Math.PI / 2, arrowRelativCenter, arrowScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(ArrowTexture2, arrowLocation2_3 + arrowCenter, null, drawColor, 3 * (float)Math.PI / 2, arrowRelativCenter, arrowScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(ArrowTexture2, arrowLocation2_4 + arrowCenter, null, drawColor, (float)Math.PI, arrowRelativCenter, arrowScale, SpriteEffects.None, 0f);

            // The ball shifts by ScrollVector times half the control size, so it follows the
            // pushed direction; multiplying the colour vector by 0.9 also lowers alpha, which
            // NonPremultiplied blending draws slightly translucent.
            spriteBatch.Draw(CenterTexture, centerControl + arrowCenter + new Vector2(ScrollVector.X * positionBounds.Width / 2, ScrollVector.Y * positionBounds.Height / 2), null, new Color(drawColor.ToVector4() * 0.9f), 0, arrowRelativCenter, arrowScale, SpriteEffects.None, 0f);

            spriteBatch.Draw(ZoomInTexture, zoomInControl, null, drawColor, 0, arrowRelativCenter, zoomScale, SpriteEffects.None, 0f);
            spriteBatch.Draw(ZoomOutTexture, zoomOutControl, null, drawColor, 0, arrowRelativCenter, zoomScale, SpriteEffects.FlipHorizontally, 0f);

            // The lock icon is drawn only for a StageView parent, with its own scale for the
            // locked and unlocked texture.
            if (Parent is StageView.StageView)
            {
                bool lockMove = ((StageView.StageView)Parent).LockMove;
                spriteBatch.Draw(lockMove ? LockTexture : UnlockTexture, lockControl, null, drawColor, 0, Vector2.Zero, lockMove ? lockScale : unlockScale, SpriteEffects.None, 0f);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Overlay layout filled by ResetCameraOverlayPositions; one cell is 46.2 px.
        /// </summary>
        Vector2 arrowLocation1, arrowLocation2, arrowLocation3, arrowLocation4;
        Vector2 arrowLocation2_1, arrowLocation2_2, arrowLocation2_3, arrowLocation2_4;
        Vector2 arrowCenter, arrowRelativCenter, arrowScale;
        Vector2 zoomScale;
        Vector2 lockScale, unlockScale;
        Vector2 centerControl, lockControl, zoomInControl, zoomOutControl;
        RectangleF positionBounds;
        RectangleF zoomBounds, lockBounds;
        Rectangle oldParentBounds = Rectangle.Empty;

        /// <summary>
        /// Lays out a 3x3 grid of 46.2 px cells (138.6 px) at x 10, with its top 140 px above the
        /// viewport bottom: with height 600, positionBounds is (10, 460, 138.6, 138.6). Side arrows
        /// sit mid-edge, diagonal arrows in the corners, the ball in the middle. Lock is in the
        /// bottom-right cell, zoom-out one cell left of it and zoom-in two; zoomBounds covers both
        /// zoom cells and lockBounds the cell to their right.
        /// </summary>
        internal void ResetCameraOverlayPositions()
        {
            singleLog.Debug("Reset CameraOverlay positions");
            oldParentBounds = Parent.Bounds;

            Vector2 frameOrigin = new Vector2(0, GraphicsDevice.Viewport.Height - 140);

            arrowLocation1 = frameOrigin + new Vector2(10, 46.2f);
            arrowLocation2 = frameOrigin + new Vector2(56.2f, 0);
            arrowLocation3 = frameOrigin + new Vector2(56.2f, 92.4f);
            arrowLocation4 = frameOrigin + new Vector2(102.4f, 46.2f);
            arrowLocation2_1 = arrowLocation1 - new Vector2(0, 46.2f);
            arrowLocation2_2 = arrowLocation2 + new Vector2(46.2f, 0);
            arrowLocation2_3 = arrowLocation3 - new Vector2(46.2f, 0);
            arrowLocation2_4 = arrowLocation4 + new Vector2(0, 46.2f);

            centerControl = arrowLocation1 + new Vector2(46.2f, 0);

            arrowCenter = new Vector2(23.1f, 23.1f);
            // Each scale fits its texture to one cell; the 32x32 fallback gives 46.2 / 32 =
            // 1.44375.
            if (ArrowTexture != null)
            {
                arrowRelativCenter = new Vector2(ArrowTexture.Width / 2f, ArrowTexture.Height / 2f);
                arrowScale = new Vector2(46.2f, 46.2f) / new Vector2(ArrowTexture.Width, ArrowTexture.Height);
            }
            else
            {
                arrowRelativCenter = new Vector2(16, 16);
                arrowScale = new Vector2(46.2f, 46.2f) / new Vector2(32, 32);
            }

            if (LockTexture != null)
                lockScale = new Vector2(46.2f, 46.2f) / new Vector2(LockTexture.Width, LockTexture.Height);
            else
                lockScale = new Vector2(46.2f, 46.2f) / new Vector2(32, 32);

            if (UnlockTexture != null)
                unlockScale = new Vector2(46.2f, 46.2f) / new Vector2(UnlockTexture.Width, UnlockTexture.Height);
            else
                unlockScale = new Vector2(46.2f, 46.2f) / new Vector2(32, 32);

            if (ZoomInTexture != null)
                zoomScale = new Vector2(46.2f, 46.2f) / new Vector2(ZoomInTexture.Width, ZoomInTexture.Height);
            else
                zoomScale = new Vector2(46.2f, 46.2f) / new Vector2(32, 32);

            lockControl = new Vector2(
                GraphicsDevice.Viewport.Width - 46.2f,
                GraphicsDevice.Viewport.Height - 46.2f);
            zoomInControl = lockControl - new Vector2(92.4f, 0);
            zoomOutControl = lockControl - new Vector2(46.2f, 0);

            positionBounds = new RectangleF(arrowLocation2_1.X, arrowLocation2_1.Y, 138.6f, 138.6f);
            zoomBounds = new RectangleF(zoomInControl.X, zoomInControl.Y, 92.4f, 46.2f);
            lockBounds = new RectangleF(zoomBounds.Right, zoomBounds.Top, 46.2f, 46.2f);

        }

        #endregion //Control Overlay

        #region DebugTexts
        /// <summary>
        /// LogZoom with six decimals; scroll appears only when non-zero, and rotation when neither
        /// 0 nor exactly 360, shown modulo 360.
        /// </summary>
        private string debugStringTransformation()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Zoom: ");
            sb.Append(LogZoom.ToString("F6"));
            if (Scroll != Vector2.Zero)
            {
                sb.Append(" | ");
                sb.Append("Scroll: ");
                sb.Append(Scroll);
            }
            if (Rotation != 0 && ! (Rotation == 360))
            {
                sb.Append(" | ");
                sb.Append("Rotation: ");
                sb.Append(Rotation % 360);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins the mouse point, passed through Parent.PointToClient, with the world-space Cursor.
        /// </summary>
        private string debugStringCursor()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Mouse: ");
            sb.Append(Parent.PointToClient(MousePosition));
            sb.Append(" | ");
            sb.Append("Cursor: ");
            sb.Append(Cursor);
            return sb.ToString();
        }
        #endregion
    }
}
