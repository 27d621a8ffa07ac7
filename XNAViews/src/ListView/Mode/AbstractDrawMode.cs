/*
 * Abstract base for a list view display mode that draws into an XNA-backed WinForms owner: it
 * hooks the owner's mouse, resize, parent and graphics-device events, keeps a pan/zoom transform
 * matrix, and paints a drag-selection rectangle plus a scroll bar. Owner must be set first, since
 * its setter creates the ScrollBar that RaiseUpdate and Draw use. Each update pass, RaiseUpdate
 * syncs the theme, detects size changes, grows the selection rectangle from the left-button press
 * point, then runs the subclass Update and ScrollBar.Update; Draw paints the selection fill and
 * outline, then the scroll bar. Private handlers wrap protected virtual hooks, log their
 * exceptions and invalidate the owner.
 */
using Lumos.GUI.Themes;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.symefen.lumos.XNAViews.Modules;
using org.symefen.lumos.XNAViews.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using Point = System.Drawing.Point;
using Keys = System.Windows.Forms.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using Shortcut = org.symefen.lumos.XNAViews.Tools.Shortcut;
using ScrollBar = org.symefen.lumos.XNAViews.Modules.ScrollBar;

namespace org.symefen.lumos.XNAViews.ListView.Mode
{
    public abstract class AbstractDrawMode
    {
        /// <summary>
        /// Named after the runtime type, so log entries carry the concrete subclass name rather
        /// than this base class.
        /// </summary>
        internal readonly ILumosLog Log;
        public readonly string Name;

        /// <summary>
        /// Chains to the private constructor so the defaults are in place before Name is stored.
        /// </summary>
        public AbstractDrawMode(string name)
            : this()
        {
            Name = name;
        }

        private AbstractDrawMode()
        {
            Log = LumosLogger.getInstance(GetType().Name);
            // The setter does nothing here because MultiSelect is still false, so its change
            // handler, which reads Owner, is not reached while Owner is null.
            SelectionRectangle = Rectangle.Empty;
            MultiSelect = true;
            // Opaque red until a theme supplies XNASelectionRectangleColor in themeChanged.
            SelectionRectangleColor = new Color(1f, 0f, 0f, 1f);
        }

        private ListView owner;
        private Shortcut[] _AvailableShortcuts;

        /// <summary>
        /// Each assignment builds a fresh ScrollBar, so any MaxScroll or colors set on the previous
        /// one are lost until the next theme change or subclass update.
        /// </summary>
        public ListView Owner
        {
            get
            {
                return owner;
            }
            internal set
            {
                owner = value;
                // The scroll bar reads and writes the view through these closures; its writes go
                // through the TransformMatrix setter and are clamped like any other. MaxScroll
                // starts at zero, which pins the translation to 0 until something raises it.
                this.ScrollBar = new ScrollBar(owner, () => TransformMatrix, (Matrix m) => TransformMatrix = m);
                this.ScrollBar.MaxScroll = Vector2.Zero;

                // Each handler is removed before it is added, so assigning the same owner again
                // leaves one subscription per event instead of two.
                owner.MouseDown -= new MouseEventHandler(mouseDown);
                owner.MouseDown += new MouseEventHandler(mouseDown);
                owner.MouseUp -= new MouseEventHandler(mouseUp);
                owner.MouseUp += new MouseEventHandler(mouseUp);
                owner.MouseMove -= new MouseEventHandler(mouseMove);
                owner.MouseMove += new MouseEventHandler(mouseMove);
                owner.MouseClick -= new MouseEventHandler(mouseClick);
                owner.MouseClick += new MouseEventHandler(mouseClick);
                owner.MouseDoubleClick -= new MouseEventHandler(mouseDoubleClick);
                owner.MouseDoubleClick += new MouseEventHandler(mouseDoubleClick);
                owner.MouseWheel -= new MouseEventHandler(mouseWheel);
                owner.MouseWheel += new MouseEventHandler(mouseWheel);
                owner.MouseHover -= new EventHandler(mouseHover);
                owner.MouseHover += new EventHandler(mouseHover);
                owner.MouseLeave -= new EventHandler(mouseLeave);
                owner.MouseLeave += new EventHandler(mouseLeave);
                owner.Resize -= new EventHandler(resize);
                owner.Resize += new EventHandler(resize);

                // Once the owner has a parent, resize is hooked to three of the parent's size
                // events, each remove-then-add; one parent resize can therefore call resize
                // several times.
                this.Owner.ParentChanged += (object sender, EventArgs e) =>
                {
                    if (owner.Parent == null)
                        return;
                    owner.Parent.Resize -= resize;
                    owner.Parent.Resize += resize;
                    owner.Parent.SizeChanged -= resize;
                    owner.Parent.SizeChanged += resize;
                    owner.Parent.ClientSizeChanged -= resize;
                    owner.Parent.ClientSizeChanged += resize;
                };

                // Ctrl+A calls SelectAll, which is empty here and does something only in
                // subclasses that override it.
                owner.AvailableShortcuts.Add(new Shortcut(
                     () =>
                     {
                         SelectAll();
                     },
                     Keys.ControlKey, Keys.A));

                owner.GraphicsDeviceChangedEvent -= Owner_GraphicsDeviceChangedEvent;
                owner.GraphicsDeviceChangedEvent += Owner_GraphicsDeviceChangedEvent;

                InvalidateOwner();
            }
        }

        /// <summary>
        /// The control effect is reloaded from the owner's ContentManager before the subclass hook
        /// runs, since an Effect is bound to the graphics device it was made on.
        /// </summary>
        private void Owner_GraphicsDeviceChangedEvent(object sender, EventArgs e)
        {
            ControlEffect = owner.ContentManager.Load<Effect>("listViewControlsEffect");
            OnGraphicsDeviceChangedEvent(sender, e);
        }

        /// <summary>
        /// Called after ControlEffect has been reloaded, so subclasses can rebuild their own device
        /// resources here.
        /// </summary>
        protected abstract void OnGraphicsDeviceChangedEvent(object sender, EventArgs e);

        /// <summary>
        /// The owner's polled mouse state, which RaiseUpdate uses to follow the left button between
        /// mouse events.
        /// </summary>
        public MouseState MouseState
        {
            get { return owner.MouseState; }
        }

        /// <summary>
        /// Assigning this field directly skips themeChanged; only the Theme setter propagates
        /// colors.
        /// </summary>
        public IGUITheme theme;

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DefaultValue(null)]
        public IGUITheme Theme
        {
            get
            {
                return theme;
            }
            internal set
            {
                // Compared by reference; RaiseUpdate assigns Owner.Theme on every pass, and this
                // check keeps themeChanged from running each time.
                if (theme != value)
                {
                    theme = value;
                    themeChanged();
                }
            }
        }

        /// <summary>
        /// Press point in content coordinates as a 1x1 rectangle; null when no left-button drag is
        /// in progress.
        /// </summary>
        private Rectangle? start;
        private Rectangle selectionRectangleForDraw;
        private Rectangle selectionRectangle;
        /// <summary>
        /// The outline effect and its line-list buffer, rebuilt together in
        /// selectionRectanglChanged and drawn by DrawVerticesLineList.
        /// </summary>
        private BasicEffect selectionEffect;
        private VertexBuffer selectionVertexBuffer;

        #region Properties

        public Color SelectionRectangleColor { get; private set; }

        public ScrollBar ScrollBar { get; private set; }

        /// <summary>
        /// Gates the SelectionRectangle setter: when false, both new rectangles and the reset to
        /// Empty on mouse up are ignored.
        /// </summary>
        public bool MultiSelect { get; set; }

        public Rectangle SelectionRectangle
        {
            get
            {
                return selectionRectangle;
            }
            private set
            {
                // Object.Equals compares the boxed rectangles by value, so repeating the same
                // rectangle on every pass does not rebuild the outline buffers.
                if (MultiSelect && !Object.Equals(selectionRectangle, value))
                {
                    selectionRectangle = value;
                    selectionRectanglChanged();
                    InvalidateOwner();
                }
            }
        }

        private Matrix _transformMatrix = Matrix.Identity;

        public Matrix TransformMatrix
        {
            get
            {
                return _transformMatrix;
            }
            // Identity is stored unclamped; with the default zoom limits it would pass the clamp
            // unchanged anyway (scale 1, translation 0).
            protected set
            {
                _transformMatrix = value;
                if (value != Matrix.Identity)
                    limitMatrixTransform();
                InvalidateOwner();
            }
        }

        /// <summary>
        /// These three accessors forward to Owner and so need Owner set.
        /// </summary>
        protected GraphicsDevice GraphicsDevice
        {
            get
            {
                return Owner.GraphicsDevice;
            }
        }

        protected SpriteBatch SpriteBatch
        {
            get
            {
                return Owner.SpriteBatch;
            }
        }

        protected Texture2D SimpleTexture
        {
            get
            {
                return Owner.SimpleTexture;
            }
        }

        /// <summary>
        /// Loaded on each graphics device change and handed to ScrollBar.Draw; null until the first
        /// such event.
        /// </summary>
        private Effect ControlEffect;
        #endregion

        #region Invalidation

        /// <summary>
        /// Without an owner this is a no-op; otherwise it flags the owner for an update and
        /// requests a repaint.
        /// </summary>
        protected void InvalidateOwner()
        {
            if (Owner != null)
            {
                owner.needUpdate = true;
                Owner.Invalidate();
            }
        }

        #endregion Invalidation

        #region Update Mode

        private IList<Shortcut> activeShortcuts = new List<Shortcut>();

        /// <summary>
        /// Per-axis zoom bounds enforced in limitMatrixTransform; subclasses may change them.
        /// </summary>
        protected Vector3 MinZoom = new Vector3(0.5f, 0.5f, 0.5f);
        protected Vector3 MaxZoom = new Vector3(3, 3, 3);

        protected Rectangle TranslatebleArea = Rectangle.Empty;

        /// <summary>
        /// Both zero means no size has been recorded yet, which forces a resize on the first pass.
        /// </summary>
        private int _BackupWidth = 0;
        private int _BackupHeight = 0;

        /// <summary>
        /// Exceptions from any step, including the subclass Update, are logged and not rethrown, so
        /// one bad pass does not stop later ones.
        /// </summary>
        public void RaiseUpdate()
        {
            try
            {
                Theme = Owner.Theme;

                // An owner sized 0x0 keeps both backups at zero, so resize then runs on every
                // pass.
                if ((_BackupWidth == 0 && _BackupHeight == 0) || _BackupWidth != Owner.Width || _BackupHeight != Owner.Height)
                {
                    resize(this, new EventArgs());
                    _BackupWidth = Owner.Width;
                    _BackupHeight = Owner.Height;
                }

                // Maps the current mouse position into content space through the inverse
                // transform; msc is empty, so it adds no offset. Example: scale 2 with translation
                // (-100,0) and the mouse at (300,50) gives content point (200,25).
                if (start != null && MouseState.LeftButton == ButtonState.Pressed)
                {
                    Point msc = Point.Empty;
                    Vector2 coeffs = Vector2.Transform(new Vector2(MouseState.X - msc.X, MouseState.Y - msc.Y),
                        Matrix.Invert(TransformMatrix));

                    // The union spans the press point and the current point in any drag direction.
                    // Example: start (10,10,1,1) and current (4,20) give (4,10,7,11).
                    var newRect = Rectangle.Union(start.Value, new Rectangle((int)coeffs.X, (int)coeffs.Y, 1, 1));

                    // A press that has not moved (a click, also with Ctrl) builds no rectangle.
                    if (newRect != start.Value)
                        SelectionRectangle = newRect;
                }

                // Subclass work runs after selection tracking and before the scroll bar updates.
                Update();

                ScrollBar.Update();
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, ex);
            }
        }

        #region Helper functions

        /// <summary>
        /// Builds a write-only buffer from the vertices, or null when there are none, stores it
        /// through the ref and then disposes the old one. The sequence is enumerated up to three
        /// times, so pass a materialized collection.
        /// </summary>
        protected void UpdateVertexBuffer(ref VertexBuffer vertexBuffer, IEnumerable<VertexPositionColor> vertexArray)
        {
            VertexBuffer oldVertexBuffer = vertexBuffer;

            VertexBuffer buffer = null;
            if (!vertexArray.Empty())
            {
                buffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColor), vertexArray.Count(), BufferUsage.WriteOnly);
                buffer.SetData(vertexArray.ToArray());
            }
            vertexBuffer = buffer;

            if (oldVertexBuffer != null)
            {
                oldVertexBuffer.Dispose();
            }
        }

        #endregion
        /// <summary>
        /// Called by RaiseUpdate inside its try block on every pass.
        /// </summary>
        protected abstract void Update();

        #endregion Update Mode

        #region Drawing

        /// <summary>
        /// The selection fill uses SelectionRectangleColor at 0.4 alpha under the current
        /// transform, then the outline is drawn on top. Selection errors are logged and the scroll
        /// bar is still drawn; its result is returned.
        /// </summary>
        public virtual bool Draw(Rectangle clipingRectangle)
        {
            if (SelectionRectangle != Rectangle.Empty)
            {
                try
                {
                    SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                        null, null, null, null, TransformMatrix);
                    try
                    {
                        SpriteBatch.Draw(SimpleTexture, SelectionRectangle, Color.FromNonPremultiplied(new Vector4(SelectionRectangleColor.ToVector3(), 0.4f)));
                    }
                    finally
                    {
                        // End runs in finally so Begin and End stay paired even if Draw throws.
                        SpriteBatch.End();
                    }
                    GraphicsDevice.BlendState = BlendState.Opaque;

                    // The buffer is null when the rectangle was built while the owner lacked
                    // focus; then only the fill shows.
                    DrawVerticesLineList(TransformMatrix, selectionVertexBuffer);
                }
                catch (Exception ex)
                {
                    Log.Error(string.Empty, ex);
                }
            }
            return ScrollBar.Draw(SpriteBatch, SimpleTexture, ControlEffect);
        }

        /// <summary>
        /// Lines are given in content coordinates, so the view transform is combined with the
        /// owner's orthographic projection. VertexCount/2 primitives: the eight outline vertices
        /// make four edges.
        /// </summary>
        private void DrawVerticesLineList(Matrix matrix, VertexBuffer buffer)
        {
            if (buffer == null) return;
            if (buffer.IsDisposed) return;
            lock (buffer)
            {
                selectionEffect.Projection = matrix * Owner.Ortographic;

                GraphicsDevice.SetVertexBuffer(buffer);

                foreach (EffectPass pass in selectionEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0,
                        buffer.VertexCount / 2);
                }
            }
        }

        #endregion Drawing

        #region Control / Settings Handling

        /// <summary>
        /// No-op by default; modes that hold items override it.
        /// </summary>
        internal virtual void Sort(IComparer<object> comparer)
        {
        }

        /// <summary>
        /// Rebuilds the transform from scale and translation only, so any rotation is dropped. Each
        /// translation axis is clamped to [-MaxScroll*scale, 0] using the scale before it is
        /// limited. Example: MaxScroll.X 500, scale 2, X -1200 gives -1000; Y +30 gives 0.
        /// </summary>
        private void limitMatrixTransform()
        {
            Vector3 scale;
            Quaternion q;
            Vector3 trans;

            _transformMatrix.Decompose(out scale, out q, out trans);

            trans = new Vector3(
                Math.Min(0, Math.Max(-ScrollBar.MaxScroll.X * scale.X, trans.X)),
                Math.Min(0, Math.Max(-ScrollBar.MaxScroll.Y * scale.Y, trans.Y)),
                trans.Z);

            // Each scale component is passed through Limit with the matching MinZoom and MaxZoom
            // components.
            _transformMatrix = Matrix.Identity * Matrix.CreateScale(new Vector3(
                scale.X.Limit(MinZoom.X, MaxZoom.X),
                scale.Y.Limit(MinZoom.Y, MaxZoom.Y),
                scale.Z.Limit(MinZoom.Z, MaxZoom.Z)));
            _transformMatrix.Translation = trans;
        }

        #endregion Control Handling

        #region Getter / Setter

        /// <summary>
        /// Computes the area visible on a given rectangle.
        /// </summary>
        /// <param name="clipingRectangle">The rectangle to map.</param>
        /// <returns>The visible area on the given rectangle with the actual translation / zoom properties</returns>
        public Rectangle GetVisibleArea(Rectangle clipingRectangle)
        {
            // Both corners are mapped to content space through the inverse transform; the
            // bottom-right is first capped so the scroll bar tracks are left out.
            Vector2 topLeft = Vector2.Transform(new Vector2(clipingRectangle.X, clipingRectangle.Y), Matrix.Invert(TransformMatrix));
            Vector2 bottomRight = Vector2.Transform(new Vector2(
                Math.Min(clipingRectangle.Right, Owner.Width - ScrollBar.TrackV.Width),
                Math.Min(clipingRectangle.Bottom, Owner.Height - ScrollBar.TrackH.Height)),
                Matrix.Invert(TransformMatrix));
            // The union of two 1x1 rectangles reaches one unit past the bottom-right. Example:
            // identity, clip (0,0,800,600), owner 800x600, 16-pixel tracks give (0,0,785,585).
            return Rectangle.Union(new Rectangle((int)topLeft.X, (int)topLeft.Y, 1, 1), new Rectangle((int)bottomRight.X, (int)bottomRight.Y, 1, 1));
        }

        #endregion

        #region EventHandling
        /// <summary>
        /// A left press stores its content-space start point for RaiseUpdate; the hook's return
        /// value is ignored.
        /// </summary>
        private void mouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Vector2 coeffs = Vector2.Transform(new Vector2(e.X, e.Y), Matrix.Invert(TransformMatrix));
                start = new Rectangle((int)coeffs.X, (int)coeffs.Y, 1, 1);
            }
            try
            {
                MouseDown(sender, e);
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, ex);
            }
            InvalidateOwner();
        }

        private Matrix? _startScrollMatrix;
        private Point? _mouseLastLocation;

        /// <summary>
        /// A middle press begins a pan by saving the transform and the screen location.
        /// </summary>
        protected virtual bool MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                _startScrollMatrix = TransformMatrix;
                _mouseLastLocation = e.Location;
                return true;
            }
            return false;
        }

        private void mouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                MouseMove(sender, e);

            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, ex);
            }
            InvalidateOwner();
        }

        /// <summary>
        /// The pan step is multiplied after the current transform, so it moves by screen pixels
        /// whatever the zoom. When either pan field is null, both are cleared and true is returned;
        /// otherwise false.
        /// </summary>
        protected virtual bool MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                if (_startScrollMatrix != null && _mouseLastLocation != null)
                {
                    TransformMatrix = TransformMatrix * Matrix.CreateTranslation(e.Location.X - _mouseLastLocation.Value.X, e.Location.Y - _mouseLastLocation.Value.Y, 0);
                    _mouseLastLocation = e.Location;
                    return true;
                }
            }
            if (_startScrollMatrix == null || _mouseLastLocation == null)
            {
                _startScrollMatrix = null;
                _mouseLastLocation = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ends any left-button drag before the hook runs; clearing the rectangle disposes the
        /// outline buffers.
        /// </summary>
        private void mouseUp(object sender, MouseEventArgs e)
        {
            start = null;
            SelectionRectangle = Rectangle.Empty;
            try
            {
                MouseUp(sender, e);
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, ex);
            }
            InvalidateOwner();
        }

        /// <summary>
        /// On a middle release both pan fields are cleared only when one of them is already null.
        /// </summary>
        protected virtual bool MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                if (_startScrollMatrix == null || _mouseLastLocation == null)
                {
                    _startScrollMatrix = null;
                    _mouseLastLocation = null;
                    return true;
                }
            }
            return false;
        }

        private void mouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                MouseClick(sender, e);
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, ex);
            }
            InvalidateOwner();
        }

        protected virtual bool MouseClick(object sender, MouseEventArgs e)
        {
            return false;
        }

        private void mouseDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                MouseDoubleClick(sender, e);
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, ex);
            }
            InvalidateOwner();
        }

        /// <summary>
        /// A middle double-click restores the identity view.
        /// </summary>
        protected virtual bool MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                TransformMatrix = Matrix.Identity;
                return true;
            }
            return false;
        }

        private void mouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                MouseWheel(sender, e);
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, ex);
            }
            InvalidateOwner();
        }

        /// <summary>
        /// Without Ctrl, the raw wheel delta pans in screen pixels (with Shift horizontally,
        /// otherwise vertically), then the setter clamps. With Ctrl, it zooms around the cursor:
        /// delta +120 gives direction -1 and a scale of 1.1, or 1.5 with Shift; delta -120 gives
        /// 0.9 or 0.5. A zero delta changes nothing.
        /// </summary>
        protected virtual bool MouseWheel(object sender, MouseEventArgs e)
        {
            int direction = -Math.Sign(e.Delta);
            float coeff = 0;
            Matrix m = TransformMatrix;
            if (!Owner.PressedKeys.Contains(Keys.ControlKey))
            {
                float delta = e.Delta;
                if (Owner.PressedKeys.Contains(Keys.ShiftKey))
                    m *= Matrix.CreateTranslation(delta, 0, 0);
                else
                    m *= Matrix.CreateTranslation(0, delta, 0);

                TransformMatrix = m;
                return true;
            }
            else
            {
                if (Owner.PressedKeys.Contains(Keys.ShiftKey))
                    coeff += direction * 0.5f;
                else
                    coeff += direction * 0.1f;

                // Moving the cursor point to the origin, scaling, and moving it back keeps the
                // point under the cursor fixed, unless the clamp shifts it afterwards.
                m *= Matrix.CreateTranslation(-e.Location.X, -e.Location.Y, 0);
                m *= Matrix.CreateScale(1 - coeff, 1 - coeff, 1);
                m *= Matrix.CreateTranslation(e.Location.X, e.Location.Y, 0);

                TransformMatrix = m;
                return true;
            }
        }

        private void mouseHover(object sender, EventArgs e)
        {
            try
            {
                MouseHover(sender, e);
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, ex);
            }
            InvalidateOwner();
        }

        protected virtual bool MouseHover(object sender, EventArgs e)
        {
            return false;
        }

        private void mouseLeave(object sender, EventArgs e)
        {
            try
            {
                MouseLeave(sender, e);
            }
            catch (Exception ex)
            {
                Log.Error(string.Empty, ex);
            }
            InvalidateOwner();
        }

        protected virtual bool MouseLeave(object sender, EventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Not wrapped in try, so exceptions from Resize reach whoever raised the event; only
        /// RaiseUpdate's call is logged.
        /// </summary>
        private void resize(object sender, EventArgs e)
        {
            Resize(sender, e);
            InvalidateOwner();
        }

        protected virtual bool Resize(object sender, EventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Reached only from the SelectionRectangle setter, so only for real changes while
        /// MultiSelect is on. With focus and a non-empty rectangle, it builds a fresh effect and
        /// four edges as vertex pairs; otherwise it disposes both and sets them to null.
        /// </summary>
        private void selectionRectanglChanged()
        {
            if (Owner.Focused && SelectionRectangle != Rectangle.Empty)
            {
                if (selectionEffect != null)
                    selectionEffect.Dispose();
                selectionEffect = new BasicEffect(GraphicsDevice);
                selectionEffect.VertexColorEnabled = true;
                List<VertexPositionColor> lines = new List<VertexPositionColor>();
                var topLeft = new VertexPositionColor(new Vector3(SelectionRectangle.Left, SelectionRectangle.Top, 0), SelectionRectangleColor);
                var topRight = new VertexPositionColor(new Vector3(SelectionRectangle.Right, SelectionRectangle.Top, 0), SelectionRectangleColor);
                var bottomLeft = new VertexPositionColor(new Vector3(SelectionRectangle.Left, SelectionRectangle.Bottom, 0), SelectionRectangleColor);
                var bottomRight = new VertexPositionColor(new Vector3(SelectionRectangle.Right, SelectionRectangle.Bottom, 0), SelectionRectangleColor);
                lines.Add(topLeft);
                lines.Add(topRight);
                lines.Add(topRight);
                lines.Add(bottomRight);
                lines.Add(bottomRight);
                lines.Add(bottomLeft);
                lines.Add(bottomLeft);
                lines.Add(topLeft);

                UpdateVertexBuffer(ref selectionVertexBuffer, lines);
            }
            else
            {
                if (selectionEffect != null)
                    selectionEffect.Dispose();
                selectionEffect = null;

                if (selectionVertexBuffer != null)
                {
                    selectionVertexBuffer.Dispose();
                    selectionVertexBuffer = null;
                }
            }

            SelectionRectanglChanged(this, EventArgs.Empty);
            InvalidateOwner();
        }

        protected virtual bool SelectionRectanglChanged(object sender, EventArgs e)
        {
            return false;
        }

        /// <summary>
        /// A null theme leaves the current colors in place. The fill picks up the new selection
        /// color on the next Draw, but the outline keeps its baked vertex colors until the
        /// rectangle next changes.
        /// </summary>
        private void themeChanged()
        {
            if (Theme != null)
            {
                ScrollBar.TrackColor = Theme.XNATrackColor.FromWindowsColor();
                ScrollBar.ThumbColor = Theme.XNAThumbColor.FromWindowsColor();
                ScrollBar.ThumbHoveredColor = Theme.XNAThumbHoveredColor.FromWindowsColor();
                ScrollBar.ThumbPressedColor = Theme.XNAThumbPressedColor.FromWindowsColor();
                ScrollBar.ScrollBarButtonColor = Theme.XNAScrollBarButtonColor.FromWindowsColor();
                ScrollBar.ScrollBarButtonHoveredColor = Theme.XNAScrollBarButtonHoveredColor.FromWindowsColor();
                ScrollBar.ScrollBarButtonPressedColor = Theme.XNAScrollBarButtonPressedColor.FromWindowsColor();
                ScrollBar.ScrollBarButtonForeColor = Theme.XNAScrollBarButtonForeColor.FromWindowsColor();
                ScrollBar.ScrollBarButtonHoveredForeColor = Theme.XNAScrollBarButtonHoveredForeColor.FromWindowsColor();
                ScrollBar.ScrollBarButtonPressedForeColor = Theme.XNAScrollBarButtonPressedForeColor.FromWindowsColor();
                ScrollBar.ScrollBarGabFillerColor = Theme.XNAScrollBarGabFillerColor.FromWindowsColor();

                SelectionRectangleColor = Theme.XNASelectionRectangleColor.FromWindowsColor();
            }

            ThemeChanged(Theme);
            InvalidateOwner();
        }

        protected virtual bool ThemeChanged(IGUITheme theme)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Target of the Ctrl+A shortcut; empty unless overridden.
        /// </summary>
        public virtual void SelectAll()
        {
        }

        internal abstract void RunTest();
    }
}
