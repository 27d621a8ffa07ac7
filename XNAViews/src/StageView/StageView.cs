/*
 * Hosts a two-dimensional stage of icons, with their slave beams and alias icons, on an XNA
 * graphics control, and handles drawing, mouse selection and icon layout. Each frame, Draw clears
 * the device and then paints the background, grid, text labels, icon shader passes, the selection
 * rectangle and the camera overlay, all under the camera's transform matrix. Mouse handlers turn
 * presses and drags into rubber-band selection, plain dragging, or fan, matrix and circle layouts,
 * depending on held keys and LockMove. Selection changes go into the locked selectedIcons list,
 * set a dirty flag, and raise one SelectionChanged when OnSelectionChanged runs unsuspended. A
 * background thread and an idle handler periodically invalidate strobing or gobo-rotating icons so
 * they keep animating.
 */
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.Modules;
using org.symefen.lumos.XNAViews.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Point = System.Drawing.Point;
using ScrollEventArgs = org.symefen.lumos.XNAViews.Modules.ScrollEventArgs;

namespace org.symefen.lumos.XNAViews.StageView
{
    public class StageView : GraphicsDeviceControl, IShortcutInteractive
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(StageView));

        public static readonly System.Drawing.Color SELECTIONCOLOR = System.Drawing.Color.SteelBlue;
        /// <summary>
        /// default back color for Icons
        /// </summary>
        public static readonly System.Drawing.Color ICONBACKCOLOR = System.Drawing.Color.FromArgb(180, 25, 25, 112);
        /// <summary>
        /// These defaults are applied by Initialize only when the matching property is still an
        /// empty color, so values set before initialization are kept.
        /// </summary>
        public static readonly System.Drawing.Color ICONBACKCOLORSELECTED = System.Drawing.Color.FromArgb(150, 139, 0, 0);
        public static readonly System.Drawing.Color ICONBACKCOLORRELATEDSELECTED = System.Drawing.Color.FromArgb(150, 139, 112, 0);
        public static readonly System.Drawing.Color ICONFORECOLOR = System.Drawing.Color.White;
        public static readonly System.Drawing.Color ICONFORECOLORSELECTED = System.Drawing.Color.White;

        /// <summary>
        /// Set by WndProc while the window is being sized or moved and cleared when that ends; Draw
        /// skips clearing and painting while it is true.
        /// </summary>
        private bool isResizing = false;

        /// <summary>
        /// Throttles the abort warnings in Draw: each logged warning raises it, warnings stop once
        /// it reaches 200, and each successfully drawn frame lowers it by one.
        /// </summary>
        private ushort killCounter = 0;

        private bool lockMove = false;
        /// <summary>
        /// Raised by every change to selectedIcons and cleared only by an unsuspended
        /// OnSelectionChanged, so a pending notification survives until some later caller flushes
        /// it.
        /// </summary>
        private bool selectionChangedDirty = false;
        /// <summary>
        /// While true, OnSelectionChanged refreshes selection IDs but neither clears the dirty flag
        /// nor raises SelectionChanged; ResumeSelectionChange releases it.
        /// </summary>
        private bool selectionChangedSuspended = false;
        /// <summary>
        /// SelectIcon and DeselectIcon take this lock first and then selectedIcons, always in that
        /// order, so the two never lock in opposite order against each other.
        /// </summary>
        private readonly object selectionChangeLocker = new object();
        private bool _showName;
        private bool _showDeviceNumber;
        private bool _showSelectionId;
        private bool _showIntensity;
        private bool _showGrid;
        /// <summary>
        /// System.Drawing colors exposed to callers; each setter also stores an XNA copy in the
        /// matching Xna* property, which is what the drawing code reads.
        /// </summary>
        private System.Drawing.Color _backgroundColor;
        private System.Drawing.Color _selectionColor;
        private System.Drawing.Color _iconForeColor;
        private System.Drawing.Color _iconForeColorSeleced;
        private System.Drawing.Color _iconBackColor;
        private System.Drawing.Color _iconBackColorSeleced;
        private System.Drawing.Color _iconBackColorRelatedSeleced;
        private TimeSpan mouseDownTime = TimeSpan.Zero;
        /// <summary>
        /// World-space cursor position where the current left-button gesture began; null between
        /// gestures. Drag deltas are measured from it, and circle layout uses it as the centre.
        /// </summary>
        private Vector2? _cursorStartPointLeftButton;

        /// <summary>
        /// Grid spacing in world units, 16 by default. A value of 0 turns off grid drawing and the
        /// grid snapping in circle and matrix layout.
        /// </summary>
        private float gridSpace = 16;
        /// <summary>
        /// _fanIconNodes holds the anchor icons of a fan layout in selection order, and
        /// _fanMoveIcon is the anchor that follows the cursor; null nodes mean no fan is in
        /// progress.
        /// </summary>
        private IIcon _fanMoveIcon = null;
        private List<IIcon> _fanIconNodes;

        /// <summary>
        /// Master list of top-level icons. It is locked when adding, removing and snapshotting for
        /// the animation worker, but the drawing and hit-test paths enumerate it unlocked.
        /// </summary>
        private readonly IList<IIcon> icons = new List<IIcon>();
        /// <summary>
        /// Order matters: selection IDs are 1-based positions in this list, and new selections are
        /// appended, so the most recently selected icon gets the highest number.
        /// </summary>
        private readonly List<IIcon> selectedIcons = new List<IIcon>();
        /// <summary>
        /// Snapshot of the selection taken at left mouse down and cleared at mouse up; Ctrl
        /// rubber-band selection toggles icons relative to it.
        /// </summary>
        public IIcon[] SelectedIconsBackup;

        /// <summary>
        /// Start locations of the selected icons, captured on the first drag move in the same order
        /// as SelectedIcons and cleared at mouse up, so each move applies the total delta to the
        /// original position.
        /// </summary>
        private PointF[] SelectedIconssMovStartLocation;

        /// <summary>
        /// IntensityEffect draws the dimmer text, and IconStatus draws the status overlay on device
        /// icons.
        /// </summary>
        private Effect IntensityEffect;
        private Effect IconStatus;

        private SelectionGrid _selection;

        /// <summary>
        /// Shader passes per icon class. drawIcon looks up the icon's runtime base type here, so
        /// the keys are the base classes of the concrete icon types, not the concrete types
        /// themselves.
        /// </summary>
        private readonly Dictionary<Type, EffectBag> effects = new Dictionary<Type, EffectBag>();
        private bool TESTMODE = false;
        private SpriteFont scaleFont;
        private String _background;
        /// <summary>
        /// Number of icons, including aliases, drawn in the last frame; shown only in the debug
        /// overlay.
        /// </summary>
        private int drawedIcons = 0;

        public event EventHandler SelectionChanged;
        public event EventHandler<IconEventArgs> IconClicked;
        public event EventHandler<IconCancelEventArgs> IconSelecting;
        public event EventHandler<IconEventArgs> IconSelected;
        public event EventHandler<IconCancelEventArgs> IconDeselecting;
        public event EventHandler<IconEventArgs> IconDeselected;
        public event EventHandler LockMoveChanged;

        /// <summary>
        /// Each display flag below invalidates the control only when its value actually changes, so
        /// repeated assignments of the same value don't trigger repaints.
        /// </summary>
        public bool ShowName
        {
            get { return _showName; }
            set
            {
                if (!(_showName == value))
                {
                    _showName = value;
                    Invalidate();
                }
            }
        }
        public bool ShowDeviceNumber
        {
            get { return _showDeviceNumber; }
            set
            {
                if (!(_showDeviceNumber == value))
                {
                    _showDeviceNumber = value;
                    Invalidate();
                }
            }
        }
        public bool ShowSelectionID
        {
            get { return _showSelectionId; }
            set
            {
                if (!(_showSelectionId == value))
                {
                    _showSelectionId = value;
                    Invalidate();
                }
            }
        }
        public bool ShowIntensity
        {
            get { return _showIntensity; }
            set
            {
                if (!(_showIntensity == value))
                {
                    _showIntensity = value;
                    Invalidate();
                }
            }
        }
        public bool ShowGrid
        {
            get { return _showGrid; }
            set
            {
                if (!(_showGrid == value))
                {
                    _showGrid = value;
                    Invalidate();
                }
            }
        }
        public bool ShowCameraControlOverlay
        {
            // Stored on the Camera, so reading or writing it before the graphics device has
            // created the Camera dereferences null.
            get { return Camera.ShowCameraControlOverlay; }
            set { Camera.ShowCameraControlOverlay = value; }
        }

        public System.Drawing.Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                // ColorsEqual guards against needless repaints; the XNA copy keeps all four
                // components, including alpha, and is the value Draw clears the device with.
                if (ColorTools.ColorsEqual(_backgroundColor, value)) return;
                _backgroundColor = value;
                XnaBackgroundColor = new Color(value.R, value.G, value.B, value.A);
                Invalidate();
            }
        }

        public System.Drawing.Color IconBackColor
        {
            get { return _iconBackColor; }
            set
            {
                if (ColorTools.ColorsEqual(_iconBackColor, value)) return;
                _iconBackColor = value;
                XnaIconBackColor = new Color(value.R, value.G, value.B, value.A);
                Invalidate();
            }
        }

        public System.Drawing.Color IconBackColorSelected
        {
            get { return _iconBackColorSeleced; }
            set
            {
                if (ColorTools.ColorsEqual(_iconBackColorSeleced, value)) return;
                _iconBackColorSeleced = value;
                XnaIconBackColorSelected = new Color(value.R, value.G, value.B, value.A);
                Invalidate();
            }
        }

        public System.Drawing.Color IconBackColorRelatedSelected
        {
            get { return _iconBackColorRelatedSeleced; }
            set
            {
                if (ColorTools.ColorsEqual(_iconBackColorRelatedSeleced, value)) return;
                _iconBackColorRelatedSeleced = value;
                XnaIconBackColorRelatedSelected = new Color(value.R, value.G, value.B, value.A);
                Invalidate();
            }
        }

        public System.Drawing.Color IconForeColor
        {
            get { return _iconForeColor; }
            set
            {
                if (ColorTools.ColorsEqual(_iconForeColor, value)) return;
                _iconForeColor = value;
                XnaIconForeColor = new Color(value.R, value.G, value.B, value.A);
                Invalidate();
            }
        }

        public System.Drawing.Color IconForeColorSelected
        {
            get { return _iconForeColorSeleced; }
            set
            {
                if (ColorTools.ColorsEqual(_iconForeColorSeleced, value)) return;
                _iconForeColorSeleced = value;

                XnaIconForeColorSelected = new Color(value.R, value.G, value.B, value.A);
                Invalidate();
            }
        }

        /// <summary>
        /// Written only by the matching public color setters, so they hold default colors until
        /// Initialize or the caller assigns those.
        /// </summary>
        internal Color XnaBackgroundColor { get; private set; }
        internal Color XnaIconForeColor { get; private set; }
        internal Color XnaIconForeColorSelected { get; private set; }
        internal Color XnaIconBackColor { get; private set; }
        internal Color XnaIconBackColorSelected { get; private set; }
        internal Color XnaIconBackColorRelatedSelected { get; private set; }

        /// <summary>
        /// determines the Beam Visibility
        /// </summary>
        public EBeamDisplayType BeamDisplay { get; set; }

        /// <summary>
        /// The spcing og the gridlines in Pixels 1 pixel = 1 unit
        /// </summary>
        public float GridSpace
        {
            get { return gridSpace; }
            set { gridSpace = value; }
        }

        /// <summary>
        /// True while a left-button press that began on an icon is dragging the selection;
        /// OnMouseUp clears it.
        /// </summary>
        private bool Moving { get; set; }

        /// <summary>
        /// Can be used for external tracking
        /// </summary>
        public PointF AbsolutSize { get; private set; }

        public ICollection<IIcon> Icons
        {
            // The wrapper reads the live list, so it reflects later additions; callers that
            // enumerate while icons change should copy it first.
            get { return new ReadOnlyCollection<IIcon>(icons); }
        }
        public ICollection<IIcon> IconsWithAlias
        {
            // Builds a new list each call: all top-level icons first, then every alias icon of
            // each AbstractIconBase, which matters for the First/Last hit tests in the mouse
            // handlers.
            get { return new ReadOnlyCollection<IIcon>(icons.Concat(icons.OfType<AbstractIconBase>().SelectMany(i => i.AliasIcons)).ToList()); }
        }
        public ICollection<IIcon> SelectedIcons
        {
            get { return new ReadOnlyCollection<IIcon>(selectedIcons); }
        }
        public ICollection<IIcon> SelectedDevicesOrGroups
        {
            // A fresh list in selection order, holding only IMasterBeam icons; the layout methods
            // cast it to IList to index into it.
            get { return new ReadOnlyCollection<IIcon>(selectedIcons.Where(i => i is IMasterBeam).ToList()); }
        }
        public ICollection<IIcon> SelectedBeams
        {
            get { return new ReadOnlyCollection<IIcon>(selectedIcons.Where(i => i is ISlaveBeam).ToList()); }
        }

        private SpriteFont ScaleFont
        {
            get { return scaleFont; }
            set
            {
                scaleFont = value;
                // Pushes the font to every current icon, which is how zoom-dependent fonts reach
                // icons added earlier with the standard font.
                icons.OfType<AbstractIconBase>().ForEach(i => i.Font = value);
            }
        }

        /// <summary>
        /// The Path to the Background File
        /// </summary>
        public String Background
        {
            get { return _background; }
            set
            {
                if (_background == value) return;
                _background = value;
                Invalidate();
            }
        }
        /// <summary>
        /// the texture of the background or null when theres no texture loaded
        /// </summary>
        private Texture2D _backgroundTexture
        {
            // Falls back to SimpleTexture when no path is set or the texture manager doesn't have
            // the file, so DrawBackground can treat SimpleTexture as meaning there is no
            // background.
            get { return String.IsNullOrEmpty(Background)||!TextureManager.getInstance().HasTexture(GraphicsDevice, Background, true) ? SimpleTexture : TextureManager.getInstance().GetTexture(GraphicsDevice, Background); }
        }

        /// <summary>
        /// The current Camera of the View
        /// </summary>
        public Camera Camera { get; private set; }

        public override Matrix TransformMatrix
        {
            // Until the graphics device has created the Camera, all coordinate conversions use the
            // identity matrix, so screen and world coordinates coincide.
            get { return Camera?.TransformMatrix ?? Matrix.Identity; }
        }

        org.symefen.lumos.XNAViews.Tools.Shortcut[] IShortcutInteractive.AvailableShortcuts => AvailableShortcuts.ToArray();

        public RectangleF VisibleTransformedBounds { get; private set; }

        private Vector2 Cursor
        {
            // The camera's cursor in world coordinates; every hit test and layout in the mouse
            // handlers uses this rather than the control-space mouse position.
            get { return Camera.Cursor; }
        }
        private Vector2 DragDropCursor { get; set; }

        private Vector2 ZoomTarget
        {
            get { return Vector2.Zero; }
        }
        public Vector2 Scroll
        {
            get { return Camera.Scroll; }
        }
        public float Zoom
        {
            get { return Camera.Zoom; }
        }
        public float Rotation
        {
            get { return Camera.Rotation; }
        }

        public int VisibleIcons
        {
            get
            {
                // Counts only top-level icons, not beams or aliases, whose surrounding bounds
                // intersect the world-space area last computed by processVisibleTransformedBounds.
                return Icons.Count(icon => icon.SurroundingBounds.IntersectsWith(VisibleTransformedBounds));
            }
        }

        public static string GetTitle()
        {
            return typeof(StageView).Name;
        }

        protected override void Initialize()
        {
            BeamDisplay = EBeamDisplayType.ENABLED;
            // The defaults are applied through the public setters so that the XNA color copies get
            // filled as well; an already assigned color is reassigned unchanged.
            BackgroundColor = BackgroundColor.IsEmpty ? DefaultBackColor : BackgroundColor;
            IconForeColor = IconForeColor.IsEmpty ? ICONFORECOLOR : IconForeColor;
            IconForeColorSelected = IconForeColorSelected.IsEmpty ? ICONFORECOLORSELECTED : IconForeColorSelected;
            IconBackColor = IconBackColor.IsEmpty ? ICONBACKCOLOR : IconBackColor;
            IconBackColorSelected = IconBackColorSelected.IsEmpty ? ICONBACKCOLORSELECTED : IconBackColorSelected;
            IconBackColorRelatedSelected = IconBackColorRelatedSelected.IsEmpty ? ICONBACKCOLORRELATEDSELECTED : IconBackColorRelatedSelected;
            // Starts the animation refresh before _selection exists; doWork doesn't touch
            // _selection, so this order is harmless.
            DoWorkAsyncInfiniteLoop();
            TESTMODE = RunTests();
            // The mouse handlers and Draw's debug overlay read _selection, so it must be created
            // here before any input arrives.
            _selection = new SelectionGrid(this);
            //add the debug hud in the leftover Area
            AddDebugOverlayDelegateLeft(debugStringIconCount);
            AddDebugOverlayDelegateRight(debugStringLockMode);
            AddDebugOverlayDelegateRight(debugStringBackgroundLayout);
        }

        protected override void OnThemeChanged()
        {
            BackgroundColor = Theme.StageViewBackColor;
        }

        void StageView_OnGraphicDeviceChanged(object sender, EventArgs e)
        {
            log.Debug("Try initialize/change GraphicDevice");

            // Up to ten attempts. Failures are logged at rising severity: attempt 1 at debug, 2 to
            // 4 as warnings, 5 to 9 as errors followed by a 1.5 s wait, and 10 as fatal. Every
            // failure also waits another 0.5 s, so attempts 5 to 9 pause 2 s each.
            for (byte i = 1; i <= 10; ++i)
            {
                try
                {
                    // The Camera is created and subscribed only once; later device changes reuse
                    // it, so its handlers are never attached twice.
                    if (Camera == null)
                    {
                        Camera = new Camera(this);
                        Camera.ZoomChanged += Camera_ZoomChanged;
                        Camera.RotationChanged += Camera_RotationChanged;
                        Camera.ScrollChanged += Camera_ScrollChanged;
                        Camera.CursorChanged += Camera_CursorChanged;
                    }
                    Camera.ResetCameraOverlayPositions();
                    //lding all effects
                    IntensityEffect = ContentManager.Load<Effect>("drawText");
                    // The bag below receives these in the order image, shutter, icon, blades, so
                    // EffectsToDo indexes 0 to 3 map to those passes, and ContinuePredicate relies
                    // on that order.
                    Effect iconEffect = ContentManager.Load<Effect>("drawIconImage"),
                        iconEffect2 = ContentManager.Load<Effect>("drawIcon"),
                        iconEffect3 = ContentManager.Load<Effect>("drawIconShutter"),
                        iconEffect4 = ContentManager.Load<Effect>("drawIconBlades");
                        IconStatus = ContentManager.Load<Effect>("drawDeviceStatus");

                    IntensityEffect.Name = "IntensityEffect";
                    iconEffect.Name = "Group-./DeviceImage";
                    iconEffect2.Name = "DeviceIcon";
                    iconEffect3.Name = "DeviceIconShutter";
                    iconEffect4.Name = "DeviceIconBlades";
                    IconStatus.Name = "DeviceStatusOverlay";

                    // ContinuePredicate runs after each pass with the index of the pass just done;
                    // false stops further passes. Image-display icons stop after pass 0. For a
                    // device or beam, passes stop after 1 if it has a closed shutter or
                    // getStrobe() is false, and after 2 if it has no blades. Other icon types only
                    // get the image rule, so they run all four passes.
                    var effectBagDevs =
                        new EffectBag(iconEffect, iconEffect3, iconEffect2, iconEffect4)
                    {
                        ContinuePredicate = (int currentDoneEffectsCount, AbstractIconBase icon) =>
                        {
                            if (currentDoneEffectsCount == 0 && icon.DisplayType == EDeviceIconDisplayType.Image)
                                return false;
                            if (icon is AbstractDeviceOrBeamBase)
                            {
                                var deviceOrBeam = (AbstractDeviceOrBeamBase)icon;
                                if (currentDoneEffectsCount == 1 && ((deviceOrBeam.HasShutter && !deviceOrBeam.Shutter) || !deviceOrBeam.getStrobe()))
                                    return false;
                                if (currentDoneEffectsCount == 2)
                                    if (!deviceOrBeam.HasBlades)
                                        return false;
                            }
                            return true;
                        }
                    };

                    // Clearing drops effects loaded for the previous device before re-registering.
                    // The three device-like types share one bag instance, and the two matrix types
                    // share the single-effect bag.
                    effects.Clear();
                    effects[typeof(DeviceOrBeamIcon)] = effects[typeof(GroupOrGroupBeamIcon)] = effects[typeof(TestDeviceIcon)] = effectBagDevs;

                    var EffectMat = ContentManager.Load<Effect>("drawGenerateIcon");
                    EffectMat.Name = "DeviceMatrix";

                    effects[typeof(DeviceOrBeamMatrix)] = new EffectBag(EffectMat);
                    effects[typeof(TestDeviceMatrix)] = effects[typeof(DeviceOrBeamMatrix)];

                    // Runs on every successful attempt, so a device change also resets pan, zoom
                    // and rotation.
                    Camera.ResetCameraView();
                    if (i > 1)
                        log.Debug("Successfully initialized/changed GraphicDevice in try {0} / {1}", i, 10);
                    else
                        log.Debug("Successfully initialized/changed GraphicDevice");
                    break;
                }
                catch (Exception ex)
                {
                    string informationString = "Try {0} / {1}: {2} Exception in StageView_OnGraphicDeviceChanged: {3}";
                    // The exception is passed as the first argument after the format string, ahead
                    // of the attempt number, maximum, newline and message used by the
                    // placeholders.
                    if (i <= 1)
                        log.Debug(informationString, ex, i, 10, Environment.NewLine, ex.Message);
                    else if (i < 5)
                        log.Warn(informationString, ex, i, 10, Environment.NewLine, ex.Message);
                    else if (i <= 9)
                    {
                        log.Error(informationString, ex, i, 10, Environment.NewLine, ex.Message);
                        Thread.Sleep(1500);
                    }
                    else
                    {
                        log.Fatal(informationString, ex, i, 10, Environment.NewLine, ex.Message);
                        log.Info(
                            "Please Uninstall BrisaBex 3 and then Reinstall it. If if the issue can't solved please make a report on \"https://issues.example/\"!");
                    }
                    Thread.Sleep(500);
                    continue;
                }
            }
        }
        
        private void processVisibleTransformedBounds()
        {
            // Maps the whole control rectangle through the inverse camera transform and keeps the
            // axis-aligned box around the result, so it remains a world-space superset of the view
            // under rotation.
            VisibleTransformedBounds = CalculateBoundingRectangle(new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height), Matrix.Invert(TransformMatrix));
        }

        private void Camera_CursorChanged(object sender, CursorEventArgs e)
        {
            // Keeps the rubber band's end under the cursor while the camera pans or zooms with the
            // left button held, not only on mouse moves.
            if (MouseState.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed && _selection.StartPoint != null)
            {
                _selection.EndPoint = Cursor;
            }
            processVisibleTransformedBounds();
        }

        private void Camera_ScrollChanged(object sender, ScrollEventArgs e)
        {
            processVisibleTransformedBounds();
        }

        private void Camera_RotationChanged(object sender, RotationEventArgs e)
        {
            processVisibleTransformedBounds();
        }

        void Camera_ZoomChanged(object sender, ZoomEventArgs e)
        {
            // ContentManager can still be null when the camera reports a zoom before content is
            // ready; the visible bounds are refreshed in either case.
            if (ContentManager != null)
            {
                // Fonts are picked by logarithmic zoom. For example, 3.5 loads hudFont33, 1.0
                // loads hudFont11, 0.6 loads hudFont9 and 0.01 loads hudFont5; every value above
                // 1.2 up to 3 uses hudFont22. Assigning ScaleFont also pushes the font to every
                // icon.
                float zoom = e.LogZoom;
                if (zoom >= 14)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont154");
                else if (zoom > 12)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont132");
                else if (zoom > 11)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont121");
                else if (zoom > 10)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont110");
                else if (zoom > 9)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont99");
                else if (zoom > 8)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont88");
                else if (zoom > 7)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont77");
                else if (zoom > 6)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont66");
                else if (zoom > 5)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont55");
                else if (zoom > 4)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont44");
                else if (zoom > 3)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont33");
                else if (zoom > 2)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont22");
                else if (zoom > 1.8)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont22");
                else if (zoom > 1.5)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont22");
                else if (zoom > 1.2)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont22");
                else if (zoom >= 1)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont11");
                else if (zoom >= 0.75)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont10");
                else if (zoom >= 0.55)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont9");
                else if (zoom >= 0.35)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont8");
                else if (zoom >= 0.1)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont7");
                else if (zoom >= 0.05)
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont6");
                else
                    ScaleFont = ContentManager.Load<SpriteFont>("hudFont5");
            }
            processVisibleTransformedBounds();
        }

        private bool RunTests()
        {
            return false;
        }

        /// <summary>
        /// is the selection of StageView locked
        /// </summary>
        public bool LockMove
        {
            // When set, the F, M and C layout gestures and dragging are disabled; selection by
            // click and rubber band still work. LockMoveChanged is raised only on an actual
            // change.
            get { return lockMove; }
            set
            {
                if (value != lockMove)
                {
                    lockMove = value;
                    if (LockMoveChanged != null) LockMoveChanged(this, EventArgs.Empty);
                }
            }
        }

        public void SuspendSelectionChange()
        {
            // Selection changes still happen and mark the dirty flag while suspended; only the
            // SelectionChanged event is held back.
            selectionChangedSuspended = true;
        }

        public void ResumeSelectionChange(bool triggerEvent = true)
        {
            selectionChangedSuspended = false;
            // With triggerEvent false the dirty flag stays set, so the held-back event is raised
            // by the next OnSelectionChanged call or by the mouse-message flush in WndProc.
            if (selectionChangedDirty && triggerEvent) OnSelectionChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (ContentManager != null)
                {
                    // Unloading the content manager releases the effects and fonts loaded in the
                    // device-change handler and the zoom handler.
                    ContentManager.Unload();
                }
                if (SpriteBatch != null && !SpriteBatch.IsDisposed)
                {
                    SpriteBatch.Dispose();
                }
                // Detaching the idle handler stops the UI-thread animation trigger; the background
                // thread exits on its own once IsDisposed or Disposing becomes true.
                Application.Idle -= idleHandler;
                // Clearing the events drops all subscribers, so no selection or lock notifications
                // reach them during or after disposal.
                SelectionChanged = null;
                LockMoveChanged = null;
                IconClicked = null;
                IconDeselected = null;
                IconDeselecting = null;
                IconSelected = null;
                IconSelecting = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sorts the currently selected Icons in StageView
        /// </summary>
        /// <param name="sorter">Lambda-Function for custom sorting, f.e.: (i1, i2) => { return Int32.Parse(i1.Number) - Int32.Parse(i2.Number); }</param>
        public void SortSelectedIcons(Comparison<IIcon> sorter)
        {
            // List.Sort is not stable, so icons that compare equal may swap places. Setting the
            // flag before OnSelectionChanged makes the selection IDs follow the new order and
            // raises the event unless suspended.
            lock (selectedIcons)
            {
                selectedIcons.Sort(sorter);
                selectionChangedDirty = true;
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Shuffles the currently selected Icons in StageView
        /// </summary>
        public void ShuffleSelectedIcons()
        {
            lock (selectedIcons)
            {
                // Same pattern as SortSelectedIcons: reorder, mark dirty, renumber selection IDs
                // and notify.
                selectedIcons.Shuffle();
                selectionChangedDirty = true;
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Turns the order of the currently selected Icons in StageView
        /// </summary>
        public void FlipSelectedIcons()
        {
            lock (selectedIcons)
            {
                // Reversing the list reverses the selection IDs: with three selected icons, "1"
                // and "3" swap and "2" stays.
                selectedIcons.Reverse();
                selectionChangedDirty = true;
                OnSelectionChanged();
            }
        }

        public void AddNewIcon(AbstractIconBase icon)
        {
            AddIcon(icon);
        }

        private void AddIcon(AbstractIconBase icon)
        {
            // A second add of the same icon is ignored. The icon gets StandartFont and keeps it
            // until the next ScaleFont assignment, which happens on the next zoom change.
            lock (icons)
            {
                if (!icons.Contains(icon))
                {
                    icon.ParentStageView = this;
                    icons.Add(icon);
                    icon.Font = StandartFont; // not scaled up here on purpose
                }
            }
        }

        public void RemoveAllIcons()
        {
            // Iterates a copy because RemoveIcon changes the list. The cast assumes every icon is
            // an AbstractIconBase.
            foreach (var icon in Icons.ToList())
                RemoveIcon((AbstractIconBase)icon);
        }

        public bool RemoveIcon(AbstractIconBase icon)
        {
            // Forced deselection removes the icon from the selection even if an IconDeselecting
            // handler cancels. It marks the selection dirty but doesn't raise SelectionChanged;
            // that happens on a later flush.
            DeselectIcon(icon, true);
            icon.ParentStageView = null;
            lock (icons)
            {
                bool ret = icons.Remove(icon);
                // Only the area the icon covered is invalidated, and only when it was actually in
                // the list.
                if (ret)
                {
                    InvalidateTransform(icon.SurroundingBounds.ToRectangle());
                }
                return ret;
            }
        }

        private void ProcessSelectingByMouse()
        {
            // Only acts while a rubber band is active, meaning the mouse went down on empty space;
            // clicks and drags that start on an icon pass through untouched.
            if (_selection.Selecting)
            {
                // A rubber band shorter than 5 units counts as a click; without Ctrl such a click
                // returns early and leaves the selection and the event untouched.
                bool isClickSelect = _selection.Distance < 5;

                // Candidates are visible slave beams, then top-level icons, then alias icons.
                // ENABLED includes every beam, DROPDOWN only the beams of masters with
                // SlavesVisible, and DISABLED none. The Cast requires every icon to implement
                // IMasterBeam.
                List<IIcon> processed = icons.Cast<IMasterBeam>().Where(d => BeamDisplay == EBeamDisplayType.ENABLED || (BeamDisplay == EBeamDisplayType.DROPDOWN && d.SlavesVisible))
                    .SelectMany(i => i.SlaveBeams.NullToEmpty()).Cast<IIcon>().Concat(icons).Concat(icons.OfType<AbstractIconBase>().SelectMany(ai => ai.AliasIcons)).ToList();

                // Without Ctrl the selection becomes exactly the candidates inside the rectangle:
                // unselected ones inside are selected and selected ones outside are deselected.
                if (Control.ModifierKeys != Keys.Control)
                {
                    var selectDevices = processed.Where(d => !d.Selected).Where(d => d.Intersects(_selection.Bounds)).ToList();
                    if (isClickSelect)
                    {
                        return;
                    }
                    selectDevices.ForEach(d => SelectIcon(d));
                    processed.Where(d => d.Selected).Where(d => !d.Intersects(_selection.Bounds)).ToList().ForEach(d => DeselectIcon(d));
                }
                else
                {
                    // With Ctrl, icons that weren't selected at mouse down follow the rectangle,
                    // while icons that were selected are inverted by it. With backup {A} and a
                    // rectangle over A and B, B becomes selected and A deselected; shrinking the
                    // rectangle off A selects A again.
                    if (SelectedIconsBackup != null)
                    {
                        var newProcessed = processed.Except(SelectedIconsBackup).ToList();
                        newProcessed.Where(d => !d.Selected).Where(d => d.Intersects(_selection.Bounds)).ToList().ForEach(d => SelectIcon(d));
                        newProcessed.Where(d => d.Selected).Where(d => !d.Intersects(_selection.Bounds)).ToList().ForEach(d => DeselectIcon(d));

                        SelectedIconsBackup.Where(d => d.Selected).Where(d => d.Intersects(_selection.Bounds)).ToList().ForEach(d => DeselectIcon(d));
                        SelectedIconsBackup.Where(d => !d.Selected).Where(d => !d.Intersects(_selection.Bounds)).ToList().ForEach(d => SelectIcon(d));
                    }
                }
                // Selection IDs are renumbered on every mouse update so the labels track the
                // rectangle live; the event fires only if something changed.
                icons.OfType<AbstractIconBase>().ForEach(i => processSelectionIDs(i));
                if (selectionChangedDirty) OnSelectionChanged();
            }
        }

        private void processSelectionIDs(AbstractIconBase icon)
        {
            // Related-selected icons get a number as well, taken from the position of their alias
            // in the selection.
            if (icon.Selected || icon.RelatedSelected)
            {
                String txt = String.Empty;
                var list = SelectedDevicesOrGroups;
                //removing aliases refering selected source
                list = list.Except(SelectedDevicesOrGroups.OfType<AliasIcon>().Where(i => list.Contains(i.Owner))).ToList();
                //if its not up in the alliases, then its the original
                if (list.IndexOf(icon) < 0)
                    txt = Convert.ToString(list.IndexOf(list.OfType<AliasIcon>().First(ai => ai.Owner == icon)) + 1);
                else
                    txt = Convert.ToString(list.IndexOf(icon) + 1);
                // The ID is only written when it differs, so unchanged icons aren't touched on
                // each mouse move.
                if (icon.SelectionID != txt)
                {
                    icon.SelectionID = txt;
                }
            }
            else
            {
                // Deselected icons lose their number; IDs that are already empty are left alone.
                if (!String.IsNullOrEmpty(icon.SelectionID)) icon.SelectionID = String.Empty;
            }
        }

        public bool SelectIcons(IIcon[] devices, bool isSelectionChangedEvent = false)
        {
            bool ret = false;
            // Only icons not yet selected are processed; each is cast to AbstractIconBase, and
            // SelectionChanged fires once at the end if any icon was added.
            foreach (var d in devices.Where(d => !d.Selected).ToList())
            {
                ret |= SelectIcon((AbstractIconBase)d, isSelectionChangedEvent);
            }
            if (ret) OnSelectionChanged();
            return ret;
        }

        private bool SelectIcon(IIcon _device, bool isSelectionChangedEvent = false)
        {
            // Returns false without raising any event for a null icon.
            if (_device == null) return false;

            lock (selectionChangeLocker)
            {
                lock (selectedIcons)
                {
                    // When the selection comes from feedback rather than the mouse, an icon is
                    // refused if one of its aliases is already selected, so the same icon isn't
                    // numbered twice.
                    if (isSelectionChangedEvent)
                    {
                        if (selectedIcons.OfType<AliasIcon>().Any(i => i.Owner == _device))
                        {
                            log.Debug("Try to select an Icon by Feedback, but a Alias is already Selected");
                            return false;
                        }
                    }
                    if (!selectedIcons.Contains(_device))
                    {
                        // OnIconSelecting returns true when a handler cancels; then nothing
                        // changes and false is returned. IconSelected is raised while both locks
                        // are still held.
                        if (!OnIconSelecting(_device))
                        {
                            // Appending keeps selection order equal to click order;
                            // SelectionChanged is left to the caller, which lets batches raise it
                            // only once.
                            selectedIcons.Add(_device);
                            _device.Select(true);
                            selectionChangedDirty = true;
                            OnIconSelected(_device);
                            return true;
                        }
                    }
                    return false;
                }
            }

        }

        public bool DeselectIcons(params IIcon[] devices)
        {
            bool ret = false;
            // Only currently selected icons are processed; the cast requires AbstractIconBase
            // instances. SelectionChanged fires once if any were removed.
            foreach (var d in devices.Where(d => d.Selected).ToList())
            {
                ret |= DeselectIcon((AbstractIconBase)d);
            }
            if (ret) OnSelectionChanged();
            return ret;
        }

        /// <summary>
        /// Deselects all currently selected devices
        /// </summary>
        public void DeselectAll()
        {
            // Deselection here is not forced, so IconDeselecting handlers can keep some icons
            // selected; the event fires only if at least one was removed.
            var ret = unselectSelected();
            if (ret) OnSelectionChanged();
        }

        private bool unselectSelected()
        {
            bool ret = false;
            // Iterates a copy because DeselectIcon changes the list, and never raises
            // SelectionChanged itself, so callers flush it.
            foreach (var d in SelectedIcons.ToList())
            {
                ret |= DeselectIcon(d);
            }
            return ret;
        }

        private void ToggleSelection(IIcon device)
        {
            // Anything that isn't an AbstractIconBase is ignored.
            if (!(device is AbstractIconBase)) return;
            var d = device as AbstractIconBase;
            if (d.Selected)
                DeselectIcon(d);
            else
                SelectIcon(d);
        }

        private bool DeselectIcon(IIcon _device, bool force = false)
        {
            lock (selectionChangeLocker)
            {
                lock (selectedIcons)
                {
                    if (selectedIcons.Contains(_device))
                    {
                        // The non-short-circuit | always raises IconDeselecting, even when force
                        // is true; force only makes its Cancel result ineffective.
                        if (!OnIconDeselecting(_device) | force)
                        {
                            selectedIcons.Remove(_device);
                            _device.Select(false);
                            OnIconDeselected(_device);
                            selectionChangedDirty = true;
                            return true;
                        }
                    }

                    return false;
                }
            }
        }

        public IIcon GetIconAtPosition(int X, int Y)
        {
            IIcon ret = null;
            // Converts control coordinates to world coordinates and keeps the result in
            // DragDropCursor.
            var point = getVector2FromPoint(new Point(X, Y));
            DragDropCursor = point;
            // Top-level icons win over beams: slave beams are searched only when no icon contains
            // the point.
            ret = icons.FirstOrDefault(d => d.Contains(point.X, point.Y));
            if (ret == null)
                ret = IconsWithAlias.Select(d => ((IMasterBeam)d).SlaveBeams.Cast<AbstractIconBase>().FirstOrDefault(s => s.Contains(point.X, point.Y))).FirstOrDefault(b => b != null);
            return ret;
        }

        private Vector2 getVector2FromPoint(Point point)
        {
            // Convert the mouse position from a screen location to a view location, so we can
            // list which IIcon's (if any) are under the mouse cursor.
            Vector2 mousePosition = new Vector2(point.X, point.Y);

            // Inverting the camera transform undoes pan, zoom and rotation, so a control pixel
            // maps to the stage point drawn under it.
            Matrix inverseViewMatrix = Matrix.Invert(this.TransformMatrix);

            return Vector2.Transform(mousePosition, inverseViewMatrix);
        }

        public void ResetCameraView()
        {
            Camera.ResetCameraView();
        }

        protected override void GraphicsDeviceChanged(GraphicsDevice newGraphicsDevice)
        {
            // The zoom-specific font is reset to the standard one before the new device loads
            // content; the next zoom change picks a scaled font again.
            ScaleFont = StandartFont;
            StageView_OnGraphicDeviceChanged(null, EventArgs.Empty);

        }
        
        protected override bool Draw(Rectangle clipingRectangle)
        {
            // Returns false for a frame that couldn't be drawn. All precondition checks run, so
            // several reasons can each log a warning in the same frame.
            bool toDestroy = false;
            if (Disposing)
            {
                // Warnings are logged only on every tenth dropped frame and only while fewer than
                // 200 have accumulated.
                if (killCounter < 200 && (DropedFrames % 10) == 0)
                {
                    log.Warn("Aborted drawing StageView, because its Disposing!");
                    ++killCounter;
                }
                toDestroy = true;
            }
            if (SpriteBatch.IsDisposed)
            {
                if (killCounter < 200 && (DropedFrames % 10) == 0)
                {
                    log.Warn("Aborted drawing StageView, because spriteBatch isDisposed");
                    ++killCounter;
                }
                toDestroy = true;
            }
            if (SimpleTexture == null)
            {
                if (killCounter < 200 && (DropedFrames % 10) == 0)
                {
                    log.Warn("Aborted drawing StageView, because _simpleTexture aren't loaded!");
                    ++killCounter;
                }
                toDestroy = true;
            }
            if (ScaleFont == null)
            {
                if (killCounter < 200 && (DropedFrames % 10) == 0)
                {
                    log.Warn("Aborted drawing StageView, because ScaleFont aren't loaded!");
                    ++killCounter;
                }
                toDestroy = true;
            }
            if (StandartFont == null)
            {
                if (killCounter < 200 && (DropedFrames % 10) == 0)
                {
                    log.Warn("Aborted drawing StageView, because standartFont aren't loaded!");
                    ++killCounter;
                }
                toDestroy = true;
            }
            if (toDestroy)
                return !toDestroy;

            //Draw Stopper
            if (killCounter != 0) --killCounter;

            // Both start at zero and come back from DrawIconStrings as the largest icon right and
            // bottom edges.
            float bottom = 0.0f;
            float right = 0.0f;

            // While the window is resizing nothing is cleared or drawn, yet the frame still
            // reports success and AbsolutSize becomes (0, 0).
            if (!isResizing)
            {
                GraphicsDevice.Clear(XnaBackgroundColor);

                // The clip rectangle is mapped into world space so the drawing passes can skip
                // icons and grid lines outside it.
                var visibleBounds = CalculateBoundingRectangle((RectangleF)clipingRectangle.ToRectangle(), Matrix.Invert(this.TransformMatrix));
                try
                {
                    // Paint order sets stacking: background, grid, labels, icons, selection
                    // rectangle and camera overlay, each later layer on top.
                    DrawBackground();
                    DrawGrid(GridSpace, visibleBounds);
                    DrawIconStrings(visibleBounds, bottom, right, out bottom, out right);
                    DrawIcons(visibleBounds);
                    if (_selection != null) _selection.DrawSelectionGrid();


                    if (ShowCameraControlOverlay)
                        DrawCameraControlOverlay();
                    toDestroy = false;

                }
                catch (Exception e)
                {
                    // Only a sprite batch left open by an earlier exception marks the frame as
                    // failed; other exceptions are logged and the frame still counts as drawn.
                    if (e.Message.Equals("Begin cannot be called again until End has been successfully called."))
                    {
                        toDestroy = true;
                    }
                    log.Error(e.Message, e);
                }
            }
            AbsolutSize = new PointF(right, bottom);
            return !toDestroy;
        }

        private void DrawBackground()
        {
            // SimpleTexture stands for having no background, so nothing is drawn in that case.
            if (_backgroundTexture == null) return;
            if (!_backgroundTexture.Equals(SimpleTexture))
            {
                RectangleF iconBounds = new RectangleF(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom);
                // Drawn with the camera transform, so the background pans, zooms and rotates with
                // the stage.
                SpriteBatch.Begin(transformMatrix: TransformMatrix);
                switch (BackgroundImageLayout)
                {
                    // None draws the texture at native size from the world origin; Center places
                    // the texture's centre at the middle of the control at scale 1.
                    case ImageLayout.None:
                        SpriteBatch.Draw(_backgroundTexture, _backgroundTexture.Bounds, Color.White);
                        break;
                    case ImageLayout.Center:
                        SpriteBatch.Draw(_backgroundTexture, new Vector2(Bounds.Width / 2f, Bounds.Height / 2f), _backgroundTexture.Bounds, Color.White, 0, new Vector2(_backgroundTexture.Bounds.Width / 2f, _backgroundTexture.Bounds.Height / 2f), 1f,
                            SpriteEffects.None, 1f);
                        break;
                    case ImageLayout.Stretch:
                        SpriteBatch.Draw(_backgroundTexture, new Rectangle(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom), Color.White);
                        break;
                    // Zoom scales by the larger of the two size ratios, so the texture covers the
                    // area and may be cropped. If iconBounds is 800 by 600 and the texture 400 by
                    // 400, the ratios are (2, 1.5) and the scale is 2.
                    case ImageLayout.Zoom:
                        var scale = new Vector2(iconBounds.Width, iconBounds.Height)/new Vector2(_backgroundTexture.Bounds.Width, _backgroundTexture.Bounds.Height);
                        SpriteBatch.Draw(_backgroundTexture, new Vector2(Bounds.Width / 2f, Bounds.Height / 2f), _backgroundTexture.Bounds, Color.White, 0, new Vector2(_backgroundTexture.Bounds.Width / 2f, _backgroundTexture.Bounds.Height / 2f), Math.Max(scale.X, scale.Y),
                            SpriteEffects.None, 1f);
                        break;
                    // Tile draws nothing, but Begin and End still pair up.
                    case ImageLayout.Tile:
                        break;
                }
                SpriteBatch.End();
            }
        }

        private void DrawGrid(float gridSize, RectangleF bounds)
        {
            //create Aura for nonself lighten grid that does not draw the background
            var zoom = Camera.LogZoom;
            // A grid spacing of 0 disables the grid just like ShowGrid being false.
            if (!ShowGrid || GridSpace == 0)
                return;
            // Grid strength follows log zoom. Zoom 0.5 gives 12.5 / 230 ≈ 0.054 and zoom 1 gives
            // 50 / 230 ≈ 0.217. Above 1 the value is 50·zoom·0.5 clamped to 50 to 127, then
            // divided by 255: zoom 2 gives ≈0.196 and zoom 6 gives ≈0.498.
            var colorLerpBuffer = Math.Min(255, 50 * zoom * zoom) / 230;
            if (zoom > 1)
            {
                colorLerpBuffer = (float)(Math.Max(50, Math.Min(127, 50 * zoom * 0.5)) / 255);
            }
            var colorGrid = new Color(50, 50, 50);
            var colorGridDrawing = Color.Lerp(XnaBackgroundColor, colorGrid, colorLerpBuffer);
            // The lines through the origin use twice the strength, at least 0.125, so the axes
            // stand out from the grid.
            var gridZeroColor = Color.Lerp(XnaBackgroundColor, colorGrid, Math.Max(0.125f, (colorLerpBuffer * 2)));

            BasicEffect.Texture = SimpleTexture;
            BasicEffect.TextureEnabled = false;
            BasicEffect.FogEnabled = false;
            BasicEffect.LightingEnabled = false;
            BasicEffect.VertexColorEnabled = true;
            BasicEffect.Alpha = 1.0f;
            BasicEffect.DirectionalLight0.Enabled = false;
            BasicEffect.FogColor = BasicEffect.AmbientLightColor = BasicEffect.DiffuseColor;
            // The orthographic part maps viewport pixels to clip space with y pointing down, and
            // the camera transform is applied first, so the vertices can be given in world
            // coordinates.
            BasicEffect.Projection = TransformMatrix * Matrix.CreateOrthographicOffCenter(0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, 0, 0, 1);
            BasicEffect.CurrentTechnique.Passes[0].Apply();

            // Starts at the multiple of the spacing nearest the left edge; with left -37 and
            // spacing 16, -2.3125 rounds to -2, giving x = -32.
            float leftPosition = (float)Math.Round(bounds.Left / GridSpace, 0, MidpointRounding.AwayFromZero) * GridSpace;

            for (float x = leftPosition; x < bounds.Right; x += gridSize)
            {
                // With a strength of zero or less, only the axis line at 0 is drawn and the loop
                // stops.
                if (colorLerpBuffer <= 0) x = 0;
                GraphicsDevice.DrawUserPrimitives(
                    PrimitiveType.LineList,
                    new VertexPositionColor[]
                    {
                        new VertexPositionColor(new Vector3(x, bounds.Top, 0), x == 0 ? gridZeroColor : colorGridDrawing),
                        new VertexPositionColor(new Vector3(x, bounds.Bottom, 0), x == 0 ? gridZeroColor : colorGridDrawing),
                    },
                    0, 1);
                if (colorLerpBuffer <= 0) { break; }
            }

            float topPosition = (float)Math.Round(bounds.Top / GridSpace, 0, MidpointRounding.AwayFromZero) * GridSpace;
            for (float y = topPosition; y < bounds.Bottom; y += gridSize)
            {
                if (colorLerpBuffer <= 0) y = 0;
                GraphicsDevice.DrawUserPrimitives(
                    PrimitiveType.LineList,
                    new VertexPositionColor[]
                    {
                        new VertexPositionColor(new Vector3(bounds.Left, y, 0), y == 0 ? gridZeroColor : colorGridDrawing),
                        new VertexPositionColor(new Vector3(bounds.Right, y, 0), y == 0 ? gridZeroColor : colorGridDrawing),
                    },
                    0, 1);
                if (colorLerpBuffer <= 0) { break; }
            }
            
            // Axis labels are drawn only while the camera rotation magnitude is at most 2 and the
            // visible area reaches into negative x or y.
            if (Math.Abs(Camera.Rotation) > 2 || (bounds.X >= 0 && bounds.Y >= 0))
                return;
            var ratio = Vector3.One;
            ratio *= 1.25f;

            // Transforming tiny world rectangles gives the screen positions of the origin and of
            // where each axis leaves the view.
            var zeroPoints = CalculateBoundingRectangle(new RectangleF(0, 0, 0.001f, 0.001f), TransformMatrix);
            var xPoints = CalculateBoundingRectangle(new RectangleF(bounds.X, 0, bounds.Width, 0.001f), TransformMatrix);
            var yPoints = CalculateBoundingRectangle(new RectangleF(0, bounds.Y, 0.001f, bounds.Height), TransformMatrix);
            List<Pair<PointF, PointF>> points = new List<Pair<PointF, PointF>>();
            // Five labels: origin, right edge, bottom edge, left edge and top edge. Each pairs a
            // world point, which gives the label text, with its screen position.
            points.Add(new Pair<PointF, PointF>(new PointF(0, 0), zeroPoints.Location));
            points.Add(new Pair<PointF, PointF>(new PointF(bounds.Right, 0), new PointF(xPoints.Right, xPoints.Top)));
            points.Add(new Pair<PointF, PointF>(new PointF(0, bounds.Bottom), new PointF(yPoints.Left, yPoints.Bottom)));
            points.Add(new Pair<PointF, PointF>(new PointF(bounds.Left, 0), new PointF(xPoints.Left, xPoints.Bottom)));
            points.Add(new Pair<PointF, PointF>(new PointF(0, bounds.Top), new PointF(yPoints.Left, yPoints.Top)));

            var scale = Vector2.One / ratio.X;
            // No transform matrix is passed, so the labels are placed in screen pixels and keep a
            // constant size at any zoom.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicWrap, null, null, null);

            for (int i = 0; i < 5; ++i)
            {
                var pair = points[i].Left;
                // The label shows whichever coordinate is not zero, and the origin shows "0".
                String label = (pair.Y == 0 ? pair.X : pair.Y).ToString();
                var delta = -StandartFont.MeasureString(label) / ratio.X;

                pair = points[i].Right;
                // Each label is shifted up and left by its scaled size (scale 1 / 1.25 = 0.8). The
                // left-edge label cancels the x shift and the top-edge label cancels the y shift,
                // so both stay inside the view.
                SpriteBatch.DrawString(StandartFont, label, new Vector2(i != 3 ? pair.X : pair.X - delta.X, i != 4 ? pair.Y : pair.Y - delta.Y) + delta, gridZeroColor, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0);
            }
            
            SpriteBatch.End();
        }

        private void DrawIconStrings(RectangleF bounds, float bottom, float right, out float bottomOut, out float rightOut)
        {
            // Clamped addressing with point magnification keeps scaled label text from blurring or
            // bleeding in from texture edges.
            SamplerState samplerState = new SamplerState
            {
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                Filter = TextureFilter.MinLinearMagPointMipLinear,
                MaxAnisotropy = 32,
                AddressW = TextureAddressMode.Clamp,
                MaxMipLevel = 1,
                MipMapLevelOfDetailBias = 10f,
                Name = "BaseSampler"
            };

            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            
            GraphicsDevice.SamplerStates[0] = samplerState;

            // Sorting false before true draws selected icons and aliases last, so their labels sit
            // on top.
            foreach (var device in icons.Concat(icons.OfType<AbstractIconBase>().SelectMany(i => i.AliasIcons)).OrderBy(d => d.Selected).ThenBy(d => d.Number))
            {
                Color backgroundColor = device.BackgroundColor;
                // OrangeRed is used only when the entry is neither an AbstractIconBase nor an
                // AliasIcon; aliases are checked second and take their owner's foreground color.
                Color foreColor = Color.OrangeRed;
                if (device is AbstractIconBase)
                {
                    foreColor = ((AbstractIconBase)device).ForegroundColor;
                }
                else if (device is AliasIcon)
                {
                    foreColor = ((AliasIcon)device).Owner.ForegroundColor;
                }

                // Extents are gathered from every icon, visible or not, so AbsolutSize covers the
                // whole stage.
                if (right <= device.Bounds.Right)
                {
                    right = device.Bounds.Right;
                }

                if (bottom < device.Bounds.Bottom)
                {
                    bottom = device.Bounds.Bottom;
                }

                if (device.Intersects(bounds, ShowName))
                {
                    if (ShowName)
                    {
                        // Each label is a backdrop pass followed by a text pass: SimpleTexture is
                        // stretched to the label bounds in the icon's background color, then the
                        // text is drawn on top in its own batch.
                        SpriteBatch.Begin(transformMatrix: TransformMatrix, blendState: BlendState.NonPremultiplied, samplerState: samplerState);
                        SpriteBatch.Draw(SimpleTexture,
                             device.TextNamePosition,
                             null,
                             backgroundColor,
                             0.0f,
                             Vector2.Zero,
                             new Vector2(device.TextNameBounds.Width, device.TextNameBounds.Height),
                             SpriteEffects.None,
                             0.0f);
                        SpriteBatch.End();
                        // Text is scaled to fill the label width exactly; a 30-unit box with text
                        // measuring 60 gives a scale of 0.5.
                        var scale = device.TextNameBounds.Width / device.Font.MeasureString(device.Name).X;
                        SpriteBatch.Begin(transformMatrix: TransformMatrix, blendState: BlendState.AlphaBlend, samplerState: samplerState);
                        SpriteBatch.DrawString(
                            device.Font,
                            device.Name,
                            device.TextNamePosition - new Vector2(-1, 4),
                            foreColor,
                            0.0f,
                            Vector2.Zero,
                            scale,
                            SpriteEffects.None,
                            0.0f);
                        SpriteBatch.End();
                    }

                    if (ShowDeviceNumber)
                    {
                        SpriteBatch.Begin(transformMatrix: TransformMatrix, blendState: BlendState.NonPremultiplied, samplerState: samplerState);
                        SpriteBatch.Draw(SimpleTexture,
                             device.TextIdPosition,
                             null,
                             backgroundColor,
                             0.0f,
                             Vector2.Zero,
                             new Vector2(device.TextIdBounds.Width, device.TextIdBounds.Height),
                             SpriteEffects.None,
                             0.0f);
                        SpriteBatch.End();

                        var scale = device.TextIdBounds.Width / device.Font.MeasureString(device.Number).X;
                        SpriteBatch.Begin(transformMatrix: TransformMatrix, blendState: BlendState.AlphaBlend, samplerState: samplerState);
                        SpriteBatch.DrawString(device.Font, device.Number, device.TextIdPosition - new Vector2(0, 3), foreColor, 0.0f, Vector2.Zero, scale, SpriteEffects.None,
                            0.0f);
                        SpriteBatch.End();
                    }

                    // Selection-ID labels appear only for icons that currently carry a number, as
                    // set by processSelectionIDs.
                    if (ShowSelectionID && !String.IsNullOrEmpty(device.SelectionID))
                    {
                        SpriteBatch.Begin(transformMatrix: TransformMatrix, blendState: BlendState.NonPremultiplied, samplerState: samplerState);
                        SpriteBatch.Draw(SimpleTexture,
                             device.TextSelectionIdPosition,
                             null,
                             backgroundColor,
                             0.0f,
                             Vector2.Zero,
                             new Vector2(device.TextSelectionIdBounds.Width, device.TextSelectionIdBounds.Height),
                             SpriteEffects.None,
                             0.0f);
                        SpriteBatch.End();

                        var scale = device.TextSelectionIdBounds.Width / device.Font.MeasureString(device.SelectionID).X;
                        SpriteBatch.Begin(transformMatrix: TransformMatrix, blendState: BlendState.AlphaBlend, samplerState: samplerState);
                        SpriteBatch.DrawString(device.Font, device.SelectionID, device.TextSelectionIdPosition - new Vector2(0, 3), foreColor, 0.0f, Vector2.Zero, scale, SpriteEffects.None,
                            0.0f);
                        SpriteBatch.End();
                    }
                }
            }
            bottomOut = bottom;
            rightOut = right;
        }

        private void DrawIcons(RectangleF bounds)
        {
            // The elapsed time is handed to every icon's effect setup for time-based animation.
            float time = (float)Timer.Elapsed.TotalSeconds;
            drawedIcons = 0;
            // Every icon is cast to AbstractIconBase, and selected icons come last so they are
            // drawn on top.
            foreach (AbstractIconBase abstractIconBase in icons.OrderBy(d => d.Selected).ThenBy(d => d.Number))
            {
                drawIcon(bounds, time, abstractIconBase);
            }
        }

        private void drawIcon(RectangleF bounds, float time, AbstractIconBase abstractIconBase, AliasIcon alias = null)
        {
            // An off-screen icon still draws whichever of its aliases are visible; alias calls
            // skip this test because the owner's bounds don't describe where the alias is.
            if (!(bounds.IntersectsWith(abstractIconBase.SurroundingBounds)) && alias == null)
            {
                foreach (var ai in abstractIconBase.AliasIcons.Where(ai => bounds.IntersectsWith(ai.Bounds)))
                    drawIcon(bounds, time, abstractIconBase, ai);
                return;
            }

            EffectBag effectBag;
            // The lookup uses the runtime base type, so only icon classes that derive directly
            // from a registered type are drawn. Others return here without being counted and
            // without their aliases.
            if (!effects.TryGetValue(abstractIconBase.GetType().BaseType, out effectBag))
                return;

            bool alphaWorkAround = false;
            RenderTarget2D target2d = null;
            if (alphaWorkAround)
            {
                target2d = new RenderTarget2D(GraphicsDevice, (int)Math.Ceiling(abstractIconBase.Size.Width * Zoom), (int)Math.Ceiling(abstractIconBase.Size.Height * Zoom));
                GraphicsDevice.SetRenderTarget(target2d);
                GraphicsDevice.Clear(Color.Transparent);
            }
            float width = abstractIconBase.Bounds.Width;
            float height = abstractIconBase.Bounds.Height;
            // Aliases take their own location but their owner's size and effects.
            float x = alias == null ? abstractIconBase.Location.X : alias.Location.X;
            float y = alias == null ? abstractIconBase.Location.Y : alias.Location.Y;
            for (int i = 0; i < effectBag.EffectsToDo.Count; i++)
            {
                Effect effect = null;
                Effect effectToDo = effectBag.EffectsToDo[i];
                // Effects that are disposed or tied to another graphics device, such as leftovers
                // from before a device change, are skipped and the predicate isn't consulted for
                // them.
                if (!effectToDo.IsDisposed && effectToDo.GraphicsDevice?.IsDisposed == false && effectToDo.GraphicsDevice == GraphicsDevice &&
                    !(GraphicsDevice?.IsDisposed ?? false))
                {
                    // GetIconEffect prepares the shader for this icon, time and alias; a null
                    // result skips drawing, but the stop rule below is still checked.
                    effect = abstractIconBase.GetIconEffect(effectToDo, time, alias);
                }
                else
                {
                    continue;
                }


                /**
                 * dirty rendering workaround because pc cannot handle alpha with AlphaBlend and spriteSortMode.Deferred 
                 * make sure to update AlphaBlend and Material-IconEffects| sending device.pixelSize.height and width for a1 and a3
                 **/
                if (effect != null)
                {
                    if (alphaWorkAround)
                    {
                        SpriteBatch.Begin(samplerState: SamplerState.LinearClamp, blendState: BlendState.AlphaBlend, sortMode: SpriteSortMode.BackToFront, effect: effect);
                        SpriteBatch.Draw(SimpleTexture, Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, new Vector2(width * Zoom, height * Zoom), SpriteEffects.None, 0f);
                        SpriteBatch.End();
                    }
                    else
                    {
                        // The shader does the actual drawing; the sprite is just SimpleTexture
                        // stretched to the icon's world-space size at its location.
                        SpriteBatch.Begin(samplerState: SamplerState.LinearClamp, blendState: BlendState.NonPremultiplied, sortMode: SpriteSortMode.BackToFront, effect: effect, transformMatrix: TransformMatrix);
                        SpriteBatch.Draw(SimpleTexture, new Vector2(x, y), null, Color.White, 0.0f, Vector2.Zero, new Vector2(width, height), SpriteEffects.None, 0f);
                        SpriteBatch.End();
                    }
                }

                // Passes the index of the pass just handled, so the predicate set up in the
                // device-change handler can stop after the image, shutter or icon pass.
                if (effectBag.ContinuePredicate != null && !effectBag.ContinuePredicate(i, abstractIconBase))
                {
                    break;
                }
            }

            // Points drawing back at the back buffer.
            GraphicsDevice.SetRenderTarget(null);
            if (alphaWorkAround)
            {
                SpriteBatch.Begin(samplerState: SamplerState.LinearClamp, blendState: BlendState.NonPremultiplied, sortMode: SpriteSortMode.BackToFront, effect: null, transformMatrix: TransformMatrix);
                SpriteBatch.Draw(target2d, new Vector2(x, y), null, Color.White, 0.0f, Vector2.Zero, new Vector2(1f / target2d.Width * width, 1f / target2d.Height* height), SpriteEffects.None, 0f);
                SpriteBatch.End();
            }

            //DrawIconsStatusOverlay
            if (abstractIconBase is AbstractDeviceOrBeamBase && abstractIconBase.ShowStatusOverlay)
            {
                SpriteBatch.Begin(samplerState: SamplerState.LinearClamp, blendState: BlendState.NonPremultiplied, sortMode: SpriteSortMode.BackToFront, effect: abstractIconBase.GetIconEffect(IconStatus, time, alias), transformMatrix: TransformMatrix);
                SpriteBatch.Draw(SimpleTexture, new Vector2(x, y), null, Color.White, 0.0f, Vector2.Zero, new Vector2(width, height), SpriteEffects.None, 0f);
                SpriteBatch.End();
            }

            //DrawIntensities
            var aid = abstractIconBase as AbstractDeviceOrBeamBase;
            if (ShowIntensity && aid != null && aid.HasDimmer)
            {
                // The dimmer is shown as a percentage with full output as "FL" and single digits
                // padded to two. 0.05 gives "05", 0.994 gives "99", and 0.999 becomes 99.9, which
                // F0 formats as "100" and so becomes "FL".
                string intensity = Math.Min(Math.Round(aid.Dimmer * 100, 1), 100).ToString("F0");
                intensity = intensity.Equals("100") ? "FL" : intensity;
                intensity = intensity.Length == 1 ? "0" + intensity : intensity;

                Vector2 textSize = ScaleFont.MeasureString(intensity);
                // Fits the text to 7/8 of the icon's smaller side; a 40 by 40 icon takes the
                // height branch and scales the text to 35 / textSize.Y.
                float textToIconRatio = abstractIconBase.Size.Width < abstractIconBase.Size.Height ? (abstractIconBase.Size.Width - abstractIconBase.Size.Width / 8) / textSize.X : (abstractIconBase.Size.Height - abstractIconBase.Size.Height / 8) / textSize.Y;

                var effect = IntensityEffect;

                // Centred on the icon: the origin textSize / 2 puts the text's centre at this
                // point.
                var textPosition = new Vector2(x + width / 2, y + height / 2f);

                SpriteBatch.Begin(effect: effect, sortMode: SpriteSortMode.BackToFront, blendState: BlendState.AlphaBlend, transformMatrix: TransformMatrix, rasterizerState: RasterizerState.CullNone, samplerState: SamplerState.LinearClamp, depthStencilState: DepthStencilState.DepthRead);
                // Eight white copies offset by 0.9 world units around the centre form an outline,
                // and the black text drawn afterwards in a separate batch sits on top of it.
                SpriteBatch.DrawString(ScaleFont, intensity, textPosition + new Vector2(0.9f, 0.9f), Color.White, 0, textSize / 2, textToIconRatio, SpriteEffects.None, 1);
                SpriteBatch.DrawString(ScaleFont, intensity, textPosition + new Vector2(-0.9f, -0.9f), Color.White, 0, textSize / 2, textToIconRatio, SpriteEffects.None, 1);
                SpriteBatch.DrawString(ScaleFont, intensity, textPosition + new Vector2(-0.9f, 0.9f), Color.White, 0, textSize / 2, textToIconRatio, SpriteEffects.None, 1);
                SpriteBatch.DrawString(ScaleFont, intensity, textPosition + new Vector2(0.9f, -0.9f), Color.White, 0, textSize / 2, textToIconRatio, SpriteEffects.None, 1);

                SpriteBatch.DrawString(ScaleFont, intensity, textPosition + new Vector2(0, 0.9f), Color.White, 0, textSize / 2, textToIconRatio, SpriteEffects.None, 1);
                SpriteBatch.DrawString(ScaleFont, intensity, textPosition + new Vector2(0, -0.9f), Color.White, 0, textSize / 2, textToIconRatio, SpriteEffects.None, 1);
                SpriteBatch.DrawString(ScaleFont, intensity, textPosition + new Vector2(-0.9f, 0), Color.White, 0, textSize / 2, textToIconRatio, SpriteEffects.None, 1);
                SpriteBatch.DrawString(ScaleFont, intensity, textPosition + new Vector2(0.9f, 0), Color.White, 0, textSize / 2, textToIconRatio, SpriteEffects.None, 1);


                SpriteBatch.End();
                SpriteBatch.Begin(sortMode: SpriteSortMode.Deferred, blendState: BlendState.AlphaBlend, transformMatrix: TransformMatrix, effect: effect, rasterizerState: RasterizerState.CullNone, samplerState: SamplerState.LinearClamp, depthStencilState: DepthStencilState.None);
                SpriteBatch.DrawString(ScaleFont, intensity, textPosition, Color.Black, 0, textSize / 2, textToIconRatio, SpriteEffects.None, 1);
                SpriteBatch.End();
            }

            // Counts the icon and each visible alias, since aliases go through this same method.
            drawedIcons += 1;

            // Alias calls return here so aliases don't draw aliases again.
            if (alias != null)
                return;
            foreach (var ai in abstractIconBase.AliasIcons.Where(ai => bounds.IntersectsWith(ai.Bounds)))
            {
                drawIcon(bounds, time, abstractIconBase, ai);
            }
        }

        private void DrawCameraControlOverlay()
        {
            Camera.DrawControlOverlay(SpriteBatch);
        }


        private void SetFannedIcons(IIcon device)
        {
            // Called only from OnMouseDown with a selected icon, so the selection has at least one
            // entry here.
            IList<IIcon> devices = (IList<IIcon>)SelectedDevicesOrGroups;
            if (_fanIconNodes == null)
            {
                // The first call sets the first and last selected icons as fixed ends, with the
                // last one following the cursor.
                _fanIconNodes = new List<IIcon>();
                _fanIconNodes.Add(devices[0]);
                _fanIconNodes.Add(devices[devices.Count - 1]);
                _fanMoveIcon = _fanIconNodes[1];
            }
            else
            {
                // Later calls insert the clicked icon before the next anchor at or after it in
                // selection order and make it the moving anchor. With selection [A, B, C, D, E]
                // and anchors [A, E], clicking C gives [A, C, E] with C moving.
                int start = devices.IndexOf(device);
                for (int i = start; i < devices.Count; i++)
                {
                    if (_fanIconNodes.Contains(devices[i]))
                    {
                        _fanIconNodes.Insert(_fanIconNodes.IndexOf(devices[i]), device);
                        _fanMoveIcon = device;
                        return;
                    }
                }
            }
        }

        private void MoveIconsFanned()
        {
            IList<IIcon> devices_o = (IList<IIcon>)SelectedDevicesOrGroups;
            if (devices_o.Count == 0) return;

            Vector2 newTargetPosition = Cursor;

            IList<IIcon> devices;
            // With no more than two anchors the whole selection is fanned; otherwise only the
            // stretch between the moving anchor's neighbouring anchors is.
            if (_fanIconNodes == null)
                devices = devices_o;
            else if (!(_fanIconNodes.Count > 2))
                devices = devices_o;
            else
            {
                devices = new List<IIcon>();
                int moveIconIndex = _fanIconNodes.IndexOf(_fanMoveIcon);
                // Neighbours are looked up by position in the selection; a moving anchor at either
                // end of the anchor list uses itself as that bound.
                int startIndex = moveIconIndex > 0 ? devices_o.IndexOf(_fanIconNodes[moveIconIndex - 1]) : devices_o.IndexOf(_fanIconNodes[0]);
                int endIndex = moveIconIndex < _fanIconNodes.Count - 1 ? devices_o.IndexOf(_fanIconNodes[moveIconIndex + 1]) : devices_o.IndexOf(_fanIconNodes[_fanIconNodes.Count - 1]);
                for (int i = startIndex; i <= endIndex; i++)
                {
                    devices.Add(devices_o[i]);
                }
            }

            int position = devices.IndexOf(_fanMoveIcon);

            PointF startIconCenter = new PointF();

            if (devices.Count != 0)
            {
                foreach (var ds in devices)
                {
                    startIconCenter.X += ds.Location.X;
                    startIconCenter.Y += ds.Location.Y;
                }
                startIconCenter.X /= devices.Count;
                startIconCenter.Y /= devices.Count;
            }
            else
            {
                return;
            }
            // Icons up to the moving anchor are spread evenly from the segment's first icon to the
            // cursor. With five icons, the last moving, the first at (0, 0) and the cursor at
            // (100, 0), they land at x = 0, 25, 50, 75 and 100.
            Vector2 startPosition = new Vector2(devices[0].Location.X, devices[0].Location.Y);
            Vector2 toTarget = newTargetPosition - startPosition;
            for (int i = 0; i <= position; i++)
            {
                if (position < devices.Count)
                {
                    var p1 = startPosition + toTarget * ((float)i / (position));
                    devices[i].Location = new PointF(p1.X, p1.Y);
                    devices[i].GetBounds();
                }
            }


            // Icons after the moving anchor are spread from the cursor towards the last icon,
            // which stays put. With position 2 of 5, the cursor at x 100 and the last icon at x
            // 200, icon 3 lands at x 150.
            startPosition = newTargetPosition;
            newTargetPosition = new Vector2(devices[devices.Count - 1].Location.X, devices[devices.Count - 1].Location.Y);
            toTarget = newTargetPosition - startPosition;
            if (position >= 0)
                for (int i = position; i < devices.Count - 1; i++)
                {
                    var p1 = startPosition + toTarget * ((i - position) / (devices.Count - position - 1f));
                    devices[i].Location = new PointF(p1.X, p1.Y);
                    devices[i].GetBounds();
                }
        }
        
        private void MoveIconsMatrix()
        {
            // Holding Shift forces a square grid; otherwise the cursor's vertical distance decides
            // the number of rows.
            bool shift = PressedKeys.Contains(Keys.ShiftKey);

            var selDev = (IList<IIcon>)SelectedDevicesOrGroups;

            if (selDev.Count == 0) return;

            float to_cursorX = Cursor.X - selDev[0].Location.X;
            float to_cursorY = Cursor.Y - selDev[0].Location.Y;

            // The grid grows downward when the cursor is below the first icon and upward
            // otherwise; the distance is made positive for the row count.
            int mirror = Math.Sign(to_cursorY);
            to_cursorY *= mirror;

            // Row pitch is the moving icon's height plus 20 with names shown, 4 without, or 0 with
            // the grid off; _fanMoveIcon must be in the selection. With 6 icons 20 high, names off
            // and a distance of 50, that gives 2 rows, and with Shift ceil(sqrt(6)) = 3.
            int rows = shift ? (int)Math.Ceiling(Math.Sqrt(selDev.Count)) : Math.Max(1, (int)Math.Floor(to_cursorY / (selDev[selDev.IndexOf(_fanMoveIcon)].Bounds.Height + ((GridSpace != 0) ? (ShowName ? 20 : 4) : 0))));
            int columns = shift ? rows : Math.Max(1, (int)Math.Ceiling(selDev.Count / (float)rows));

            // Columns span the horizontal distance and rows step by distance / rows. With 3
            // columns, dx 100 and dy 50 over 2 rows, icons land at x 0, 50, 100 and y 0, 25 from
            // the first icon.
            float moveX = to_cursorX / Math.Max(1, columns - 1);//hole breite /iconanzahl pro reihe
            float moveY = to_cursorY / Math.Max(1, rows); //hole höhe /iconanzahl pro spalte

            int i = 0;
            foreach (var selectedIcon in selDev)
            {
                // Icons fill row by row from the first selected icon, which stays where it is.
                if (mirror == 1)
                {
                    selectedIcon.Location = new PointF(
                      selDev[0].Location.X + (i % columns) * moveX,
                       selDev[0].Location.Y + (i / columns) * moveY);
                }
                else
                {
                    selectedIcon.Location = new PointF(
                      selDev[0].Location.X + (i % columns) * moveX,
                      selDev[0].Location.Y - (i / columns) * moveY);
                }

                selectedIcon.GetBounds();
                ++i;
            }
        }

        private void MoveIconsCircle()
        {
            IList<IIcon> selDev =  (IList<IIcon>)SelectedDevicesOrGroups;
            if (selDev.Count == 0) return;


            // The centre is the gesture's start point snapped to the nearest grid multiple; with
            // spacing 16, a start of 37 snaps to 32.
            double zeroX = gridSpace == 0 ? _cursorStartPointLeftButton.Value.X : gridSpace * Math.Round(Math.Round(_cursorStartPointLeftButton.Value.X) / gridSpace);
            double zeroY = gridSpace == 0 ? _cursorStartPointLeftButton.Value.Y : gridSpace * Math.Round(Math.Round(_cursorStartPointLeftButton.Value.Y) / gridSpace);
            Vector2 zero = new Vector2((float)zeroX, (float)zeroY);
            Vector2 toPoint = Cursor - zero;

            // Icons are spaced by 360 / n degrees, rotating the centre-to-cursor vector; with four
            // icons, the centre at 0 and the cursor at (10, 0), they land at (10, 0), (0, 10),
            // (-10, 0) and (0, -10).
            double degreeShift = (360d / selDev.Count);
            for (int i = 0; i < selDev.Count; ++i)
            {
                Vector2 nOrigin = Vector2.Transform(toPoint, Matrix.CreateRotationZ(MathHelper.ToRadians((float)degreeShift * i)));
                Vector2 result = zero + nOrigin;
                selDev[i].Location = new PointF(result.X, result.Y);
                selDev[i].GetBounds();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mouseDownTime = Timer.Elapsed;
            if (Camera == null)
            {
                log.Error("Camera is null in OnMouseDown!");
                return;
            }
            // A press that lands on one of the camera's overlay controls belongs to the camera and
            // is not treated as a selection or move.
            if ((Camera.IsMouseDownOnPositionControl && Camera.IsCursorOnPositionControl) ||
                (Camera.IsMouseDownOnZoomControl && Camera.IsCursorOnZoomControl) ||
                (Camera.IsMouseDownOnRotationControl && Camera.IsCursorOnRotationControl))
            {
                return;
            }

            if (e.Button == MouseButtons.Left)
            {
                if (!LockMove)
                {
                    // F adds the pressed selected icon as a fan anchor; a press elsewhere only
                    // records a start point and leaves the anchors as they are.
                    if (PressedKeys.Contains(Keys.F))
                    {
                        foreach (var device in SelectedDevicesOrGroups)
                        {
                            if (device.Bounds.Contains((int)Cursor.X, (int)Cursor.Y))
                            {
                                SetFannedIcons(device);
                                return;
                            }
                        }
                        _cursorStartPointLeftButton = Cursor;
                        return;
                    }

                    // M starts a matrix layout: anchors are cleared and the moving icon becomes
                    // the last selected icon under the cursor, keeping the previous one if none is
                    // hit.
                    if (PressedKeys.Contains(Keys.M))
                    {
                        _fanIconNodes = null;
                        foreach (var device in SelectedDevicesOrGroups)
                        {
                            if (device.Bounds.Contains((int)Cursor.X, (int)Cursor.Y))
                            {
                                _fanMoveIcon = device;
                            }
                        }
                        _cursorStartPointLeftButton = Cursor;
                        return;
                    }

                    // C starts a circle layout centred on where the press happened.
                    if (PressedKeys.Contains(Keys.C))
                    {
                        _fanIconNodes = null;
                        _cursorStartPointLeftButton = Cursor;
                        return;
                    }
                   
                }
                // The selection before this press is kept for Ctrl rubber-band toggling.
                SelectedIconsBackup = SelectedIcons.ToArray();
                // Hit test: the last icon or alias in IconsWithAlias order that contains the
                // cursor, otherwise the first visible slave beam or alias that does. TESTMODE,
                // when set, skips the beam search.
                var processedElement = IconsWithAlias.LastOrDefault(c => c.Contains((int)Cursor.X, (int)Cursor.Y)) ??
                                       (!TESTMODE ? icons.Cast<IMasterBeam>().Where(d => BeamDisplay == EBeamDisplayType.ENABLED || (BeamDisplay == EBeamDisplayType.DROPDOWN && d.SlavesVisible))
                                       .SelectMany(d => d.SlaveBeams).Cast<IIcon>().Concat(icons.OfType<AbstractIconBase>().SelectMany(ai => ai.AliasIcons)).FirstOrDefault(s => s.Contains((int)Cursor.X, (int)Cursor.Y)) : null);

                _selection.StartPoint = Cursor;
                _selection.EndPoint = Cursor;

                // A press on an element begins a drag of the current selection without changing
                // it; selecting the pressed element happens in OnMouseUp.
                if (processedElement != null)
                {
                    _cursorStartPointLeftButton = Cursor;
                    Moving = true;
                }
                else
                {
                    // A press on empty space clears the selection unless Ctrl is held, resets the
                    // fan and starts a rubber band; SelectionChanged is raised by the
                    // ProcessSelectingByMouse call below only when Ctrl is held.
                    if (Control.ModifierKeys != Keys.Control)
                    {
                        unselectSelected();
                    }

                    _fanIconNodes = null;
                    _selection.Selecting = true;
                }
            }
            ProcessSelectingByMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!LockMove)
            {
                try
                {
                    // Each layout gesture lasts only as long as its key is held with the left
                    // button; fan and matrix moves need a moving icon chosen at mouse down.
                    if (e.Button == MouseButtons.Left && PressedKeys.Contains(Keys.F))
                    {
                        if (_fanMoveIcon != null)
                        {
                            MoveIconsFanned();
                        }

                        return;
                    }

                    if (e.Button == MouseButtons.Left && PressedKeys.Contains(Keys.M))
                    {
                        if (_fanMoveIcon != null)
                        {
                            MoveIconsMatrix();
                        }

                        return;
                    }

                    if (e.Button == MouseButtons.Left && PressedKeys.Contains(Keys.C))
                    {
                        if (!_cursorStartPointLeftButton.HasValue)
                        {
                            _cursorStartPointLeftButton = Cursor;
                        }

                        MoveIconsCircle();
                        return;
                    }

                    if (e.Button == MouseButtons.Left && Moving)
                    {
                        if (!_cursorStartPointLeftButton.HasValue)
                            _cursorStartPointLeftButton = Cursor;
                        else
                        {
                            int j = 0;
                            // Start locations are captured on the first move after the drag
                            // begins, in SelectedIcons order, and reused for the whole drag.
                            if (SelectedIconssMovStartLocation == null)
                            {
                                SelectedIconssMovStartLocation = new PointF[SelectedIcons.Count];
                                foreach (var selectedIcon in SelectedIcons)
                                {
                                    SelectedIconssMovStartLocation[j] = selectedIcon.Location;
                                    ++j;
                                }
                            }

                            // Positions are start plus total cursor delta, so rounding doesn't
                            // build up over many moves; with a start of (10, 10) and the cursor
                            // going from (100, 100) to (130, 90), the icon lands at (40, 0).
                            Vector2 start = _cursorStartPointLeftButton.Value;
                            float deltaX = Cursor.X - start.X;
                            float deltaY = Cursor.Y - start.Y;

                            j = 0;
                            foreach (var selectedIcon in SelectedIcons)
                            {
                                // Stops at the captured count if the selection grew during the
                                // drag.
                                if (j >= SelectedIconssMovStartLocation.Length)
                                    break;
                                var startLocation = SelectedIconssMovStartLocation[j];
                                selectedIcon.Location = new PointF(startLocation.X + deltaX, startLocation.Y + deltaY);
                                selectedIcon.GetBounds();
                                ++j;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Empty, ex);
                    lockMove = false;
                }
            }

            // The rubber band's end follows mouse moves only while no modifier key is held; the
            // camera cursor handler updates it as well.
            if (e.Button == MouseButtons.Left && _selection.StartPoint != null && Control.ModifierKeys == Keys.None)
            {
                _selection.EndPoint = Cursor;
            }
            ProcessSelectingByMouse();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button == MouseButtons.Left)
            {
                // Uses the first match in IconsWithAlias order, whereas OnMouseDown takes the
                // last.
                var processedElement = IconsWithAlias.FirstOrDefault(c => c.Contains((int)Cursor.X, (int)Cursor.Y));

                if (processedElement != null)
                {
                    // Under 5 units of rubber-band travel counts as a click and raises
                    // IconClicked.
                    bool isClick = _selection.Distance < 5;
                    if (isClick)
                        OnIconClicked(processedElement);
                    if (Control.ModifierKeys == Keys.Control)
                    {
                        if (SelectedIcons.Contains(processedElement))
                        {
                            // With Ctrl, a selected icon is force-deselected on a click, or when
                            // neither a rubber band nor a drag was running.
                            if ((!_selection.Selecting && !Moving) | isClick)
                            {
                                DeselectIcon(processedElement, true);
                            }
                        }
                        else
                        {
                            SelectIcon(processedElement);
                        }
                    }
                    else if (!_selection.Selecting && _cursorStartPointLeftButton != null)
                    {
                        // Moving less than 2 units since the press counts as not moving, so a
                        // slight jitter still selects the icon.
                        if ((_cursorStartPointLeftButton - Cursor).Value.Length() < 2)
                            Moving = false;

                        // A plain click without Ctrl selects exactly the clicked element.
                        if (!Moving & isClick)
                        {
                            unselectSelected();
                            SelectIcon(processedElement);
                        }
                    }
                }

                Moving = false;
            }
            // Gesture state is reset before the final rubber-band pass, but SelectedIconsBackup is
            // cleared only after it, because the Ctrl toggling there still needs the backup.
            _cursorStartPointLeftButton = null;
            SelectedIconssMovStartLocation = null;
            ProcessSelectingByMouse();
            SelectedIconsBackup = null;
            mouseDownTime = TimeSpan.Zero;
        }

        #region Window Procedures

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x0005: //WM_SIZE
                case 0x0047: //WM_WINDOWPOSCHANGED
                    // Drawing resumes once the size or position change has been applied.
                    isResizing = false;
                    break;
                case 0x0046: //WM_WINDOWPOSCHANGING
                case 0x0214: //WM_SIZING
                    isResizing = true;
                    break;
                case 61536: //SC_CLOSE
                    log.Debug("SC:Close appli");
                    break;
                case 61488: //SC_MAXIMIZE
                    log.Debug("SC:Maximazed");
                    break;
                case 61808: //SC_MONITORPOWER
                    log.Debug("SC:Screen switched to off");
                    break;
                case 61760: //SC_SCREENSAVE
                    log.Debug("SC:Screensaver switched to on");
                    break;
                case 61458:
                    log.Debug("Resuming something");
                    break;
                case 0x0020: //WM_SETCURSOR
                case 0x0021: //WM_MOUSEACTIVATE
                case 0x0201: //WM_LBUTTONDOWN
                case 0x0202: //WM_LBUTTONUP
                case 0x02A1: //WM_MOUSEHOVER
                case 0x02A3: //WM_MOUSELEAVE
                    //just to catch the event --> whithout this the point of negation may not be calculated correctly under some circumstances
                    if (selectionChangedDirty) OnSelectionChanged();
                    break;
                default:
                    break;
            }

            base.WndProc(ref m);
        }
        #endregion

        protected virtual void OnSelectionChanged()
        {
            // Selection IDs are recomputed whether or not the event is suspended, so labels stay
            // current while the notification is held back.
            if (!selectionChangedSuspended)
            {
                selectionChangedDirty = false;
                icons.OfType<AbstractIconBase>().ForEach(i => processSelectionIDs(i));
                if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
            }
            icons.OfType<AbstractIconBase>().ForEach(i => processSelectionIDs(i));
        }

        protected virtual void OnIconClicked(IIcon icon)
        {
            if (IconClicked != null) IconClicked(this, new IconEventArgs(icon));
        }

        protected virtual bool OnIconSelecting(IIcon icon)
        {
            if (IconSelecting != null)
            {
                IconCancelEventArgs e = new IconCancelEventArgs(icon);
                IconSelecting(this, e);
                // Returns true when a handler cancelled, and false when nobody listens.
                return e.Cancel;
            }
            return false;
        }
        protected virtual void OnIconSelected(IIcon icon)
        {
            if (IconSelected != null) IconSelected(this, new IconEventArgs(icon));
        }
        protected virtual bool OnIconDeselecting(IIcon icon)
        {
            if (IconDeselecting != null)
            {
                IconCancelEventArgs e = new IconCancelEventArgs(icon);
                IconDeselecting(this, e);
                return e.Cancel;
            }
            return false;
        }
        protected virtual void OnIconDeselected(IIcon icon)
        {
            if (IconDeselected != null) IconDeselected(this, new IconEventArgs(icon));
        }

        private void DoWorkAsyncInfiniteLoop()
        {
            // The background thread calls doWork about every 33 ms (1000 / 30 in integer math)
            // until the control is disposing or disposed.
            Thread thread = new Thread(() =>
            {
                while (!IsDisposed && !Disposing)
                {
                    doWork();
                    Thread.Sleep(1000 / 30);
                }
            });
            thread.Name = "StageView-DoWorkAsyncInfiniteLoop";
            thread.Priority = ThreadPriority.BelowNormal;
            thread.IsBackground = true;
            thread.Start();

            byte counter = 0;
            // The UI-thread trigger runs doWork on every fifth idle event; the counter goes 0 to 4
            // and wraps.
            idleHandler = (o, e) =>
            {
                if (counter == 0)
                    doWork();
                if (++counter >= 5)
                    counter = 0;
            };
            Application.Idle += idleHandler;

        }

        private EventHandler idleHandler;
        private long lastDoWork = 0;

        private void doWork()
        {
            int timerDelay = 1000 / 30;
            long time = DateTime.UtcNow.Ticks;
            // Both triggers go through this throttle, so together they run at most once per 33 ms,
            // which is 330,000 ticks.
            if (time - lastDoWork < timerDelay * TimeSpan.TicksPerMillisecond) return;
            lastDoWork = time;
            try
            {
                List<IIcon> iconsSnapshot;
                // The list is copied under the lock so the filtering below doesn't enumerate icons
                // while the UI thread changes it.
                lock (icons)
                    iconsSnapshot = icons.ToList();
                // Only strobing devices and icons with a rotating gobo need repainting between
                // input events; with none, nothing is invalidated.
                var effectedIcons1 = iconsSnapshot.OfType<AbstractDeviceOrBeamBase>().Where(icon => icon.Strobe > 0);
                var effectedIcons2 = iconsSnapshot.OfType<DeviceOrBeamIcon>().Where(icon => icon.Gobos.Any(gobo => gobo.RotationSpeed != 0));
                var effectedIcons = new List<IIcon>();
                effectedIcons.AddRange(effectedIcons1);
                effectedIcons.AddRange(effectedIcons2);
                if (effectedIcons.Count == 0)
                    return;
                var iconBounds = effectedIcons.Select(icon => icon.Bounds);
                // One invalidation is built from the smallest X and Y and the largest Right and
                // Bottom of all animated icons, rather than one per icon.
                RectangleF bounds = new RectangleF(
                        iconBounds.Min(r => r.X),
                        iconBounds.Min(r => r.Y),
                        iconBounds.Max(r => r.Right),
                        iconBounds.Max(r => r.Bottom)
                    );
                InvalidateTransform(bounds.ToRectangle());
            }
            catch (Exception ex)
            {
                LOGGING.Error(string.Empty, ex);
            }
        }

        private string debugStringIconCount()
        {
            StringBuilder bob = new StringBuilder();
            bob.Append("IconCount: ");
            // Counts each icon plus its slave beams, which requires every icon to be an
            // IMasterBeam, and then adds all alias icons.
            int length = icons.Sum(i => ((IMasterBeam)i).SlaveBeams.Count + 1);
            length += icons.OfType<AbstractIconBase>().Sum(i => i.AliasIcons.Count);
            bob.Append(length);

            // Each extra figure is appended only when it is non-zero, keeping the overlay line
            // short.
            int visibleIcons = VisibleIcons;
            if (visibleIcons != 0)
            {
                bob.Append(" | ");
                bob.Append("VisibleIcons: ");
                bob.Append(visibleIcons);
            }
            if (drawedIcons != 0)
            {
                bob.Append(" | ");
                bob.Append("DrawedIcons: ");
                bob.Append(drawedIcons);
            }
            if (selectedIcons.Count != 0)
            {
                bob.Append(" | ");
                bob.Append("SelectedCount: ");
                bob.Append(selectedIcons.Count);
            }

            if (_selection.Selecting)
            {
                bob.Append(" | ");
                bob.Append("Selection");
                bob.Append(_selection.Bounds);
            }

            return bob.ToString();
        }

        private string debugStringLockMode()
        {
            StringBuilder bob = new StringBuilder();
            bob.Append("Lock: ");
            bob.Append(LockMove);

            return bob.ToString();
        }

        private string debugStringBackgroundLayout()
        {
            StringBuilder bob = new StringBuilder();
            bob.Append("BgILayout: ");
            bob.Append(BackgroundImageLayout.ToString());

            return bob.ToString();
        }

        /// <summary>
        /// Controls slave-beam hit tests: DISABLED leaves beams out, DROPDOWN includes only the
        /// beams of masters with SlavesVisible, and ENABLED includes all of them.
        /// </summary>
        public enum EBeamDisplayType
        {
            DISABLED,
            DROPDOWN,
            ENABLED
        }

        /// <summary>
        /// An ordered list of shader passes drawn per icon. ContinuePredicate receives the index of
        /// the pass just handled and the icon, and returning false stops the remaining passes;
        /// without a predicate every pass runs.
        /// </summary>
        private class EffectBag
        {
            public readonly List<Effect> EffectsToDo = new List<Effect>();
            public Func<int, AbstractIconBase, bool> ContinuePredicate;

            public EffectBag(params Effect[] effects)
            {
                // Guards against an explicit null passed for the params array, which leaves the
                // bag empty.
                if (effects != null)
                    EffectsToDo.AddRange(effects);
            }
        }
    }
}
