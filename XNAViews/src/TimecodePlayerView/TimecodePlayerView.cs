/*
 * Shows a timecode in an XNA-drawn WinForms control: a time ruler, a stack of tracks with name
 * headers on the left, markers, a moving time cursor and a scroll bar. A background thread
 * alternates between invalidating the control and, under a lock on the control, running
 * PrepareDraw. PrepareDraw clamps zoom, advances the elapsed time, reads the scroll bar and builds
 * the horizontal translation matrix. Draw then renders everything from that prepared state.
 * Horizontal positions are kept in ticks and become pixels by dividing by 100000 and multiplying
 * by Zoom. Mouse input goes first to markers in the timeline strip and then to the track under the
 * pointer, while keyboard shortcuts registered in Initialize drive playback, snapping, marker
 * creation and selection modes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RectangleF = System.Drawing.RectangleF;
using Shortcut = org.symefen.lumos.XNAViews.Tools.Shortcut;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView {

/// <summary>
/// Combines the XNA graphics host with theming. Timecode may be assigned before or after
/// Initialize, because both the setter and Initialize call Inittilaize on a timecode that is not
/// yet initialized.
/// </summary>
public sealed class TimecodePlayerView : XNAViews.GraphicsDeviceControl, LumosControls.Theme.IThemingControl {
    #region Fields

    #region Fields -> Private

    /// <summary>
    /// Reading of the base Timer taken at the previous CalcRefreshPerSecond call; the difference to
    /// the next reading gives RefreshPerSecond.
    /// </summary>
    private System.TimeSpan oldRefreshTime = System.TimeSpan.Zero;
    /// <summary>
    /// Base playback time set by SetTime; PrepareDraw adds the stopwatch's elapsed time to it to
    /// get the current position.
    /// </summary>
    private System.TimeSpan scrollRefreshStartTime = System.TimeSpan.Zero;

    /// <summary>
    /// When true, the test overlay is drawn even if ShowTestModeOverlay is false, and its
    /// background alpha becomes 0.95 instead of 1.
    /// </summary>
    private bool TESTMODE = false;

    /// <summary>
    /// Raw zoom changed by the mouse wheel. PrepareDraw clamps it to 0.5..1.5 and raises it to the
    /// tenth power for Zoom, so 0.5 gives about 0.001 and 1.5 gives about 57.7.
    /// </summary>
    private float zoom = 1f;
    /// <summary>
    /// Vertical scroll in pixels, zero or negative. OnMouseWheel keeps it within -MaxScroll..0, and
    /// PrepareDraw replaces it with the scroll bar's Y value on every pass.
    /// </summary>
    private float scroll = 0f;
    /// <summary>
    /// Shifts the whole drawing; the F3 shortcut sets Y to 64 so the test overlay gets a strip
    /// above the timeline, and back to 0 when hidden.
    /// </summary>
    private Vector2 renderOffset = Vector2.Zero;
    /// <summary>
    /// Horizontal scroll in ticks requested by the scroll bar or SetScroll; CalculateScroll keeps
    /// it unless the auto-follow position lies further right.
    /// </summary>
    private long preferedScrolledTicks = default(long);

    /// <summary>
    /// Vertical line at the elapsed time. It also serves as the lock object around the drawing
    /// calls in Draw, and its Ticks become the single snap point of the C shortcut.
    /// </summary>
    private Marker.CursorMarker TimeCursor = new Marker.CursorMarker();

    #endregion

    #region Fields -> Internal

    /// <summary>
    /// Per-frame counts of drawn items keyed by name; the draw methods write them and only the test
    /// overlay reads them.
    /// </summary>
    internal readonly Dictionary<string, int> Counter = new Dictionary<string, int>();

    #endregion

    #endregion

    #region Init

    /// <summary>
    /// Set while PrepareDraw computes the frame state so Draw waits; isReadyForDrawing turns true
    /// after the first full preparation, and Draw only clears the background until then.
    /// </summary>
    private bool isPreparing = false;
    private bool isReadyForDrawing = false;

    /// <summary>
    /// Toggled on each pass of the refresh thread so invalidating and preparing alternate, each
    /// running every other pass.
    /// </summary>
    private bool flipFlop = true;
    /// <summary>
    /// Set for the duration of Draw; PrepareDraw spins until it is false before changing any shared
    /// state.
    /// </summary>
    private bool isDrawing = false;

    private MouseButtons mouseButtonsBackup = MouseButtons.None;
    /// <summary>
    /// Background loop created by Start; End and Dispose abort it.
    /// </summary>
    private Thread refreshTimer;
    /// <summary>
    /// Created lazily by SetTime and null until then, in which case PrepareDraw counts its elapsed
    /// time as zero.
    /// </summary>
    private System.Diagnostics.Stopwatch scrollRefreshTimer;
    /// <summary>
    /// DateTime.Now.Ticks of the last mouse down, cleared on mouse up. The click and double-click
    /// handlers ignore the event when more than 150 ms have passed since this value, and a value of
    /// 0 always exceeds that.
    /// </summary>
    private long _mouseDownTime = default(long);

    /// <summary>
    /// Text positions inside the top-left time box: elapsed time at (5,1), duration at (5,17). The
    /// test overlay reuses them for its rows.
    /// </summary>
    private static Vector2 TIME_ELAPSED_VECTOR = new Vector2(5, 1);
    private static Vector2 TIME_DURATION_VECTOR = new Vector2(5, 17);
    #endregion Init

    #region PublicPropertys
    /// <summary>
    /// Hidden from the designer. The setter copies each scroll bar color from the theme, converted
    /// to XNA colors, and skips this while ScrollBar is still null before Initialize or when the
    /// theme is null.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DefaultValue((string)null)]
    public override Lumos.GUI.Themes.IGUITheme Theme {
        get {
            return base.Theme;
        }
        set {
            base.Theme = value;
            if (ScrollBar != null && Theme != null) {
                ScrollBar.TrackColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNATrackColor);
                ScrollBar.ThumbColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAThumbColor);
                ScrollBar.ThumbHoveredColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAThumbHoveredColor);
                ScrollBar.ThumbPressedColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAThumbPressedColor);
                ScrollBar.ScrollBarButtonColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAScrollBarButtonColor);
                ScrollBar.ScrollBarButtonHoveredColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAScrollBarButtonHoveredColor);
                ScrollBar.ScrollBarButtonPressedColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAScrollBarButtonPressedColor);
                ScrollBar.ScrollBarButtonForeColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAScrollBarButtonForeColor);
                ScrollBar.ScrollBarButtonHoveredForeColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAScrollBarButtonHoveredForeColor);
                ScrollBar.ScrollBarButtonPressedForeColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAScrollBarButtonPressedForeColor); ScrollBar.ScrollBarGabFillerColor = LumosLIB.XNA.XNATools.FromWindowsColor(Theme.XNAScrollBarGabFillerColor);
            }
        }
    }

    /// <summary>
    /// Rate of PrepareDraw passes as computed by CalcRefreshPerSecond; only the test overlay
    /// displays it.
    /// </summary>
    public float RefreshPerSecond { get; private set; } = 0f;

    /// <summary>
    /// Translation by minus the scrolled pixel offset, rebuilt on every PrepareDraw and applied to
    /// the ruler, markers, cursor and track landscapes.
    /// </summary>
    public Matrix TransformationMatrix { get; private set; }

    public XNAViews.Modules.ScrollBar ScrollBar { get; private set; }

    /// <summary>
    /// Markers, including the preview marker, are drawn only when true; the time cursor is drawn
    /// regardless.
    /// </summary>
    public bool ShowMarker { get; set; }

    public bool ShowTestModeOverlay { get; set; } = false;

    /// <summary>
    /// When false, CalculateScroll returns 0 and the view stays at the start; Initialize turns it
    /// on.
    /// </summary>
    public bool AutoScroll { get; set; }

    #region Colors

    /// <summary>
    /// Besides the WinForms color, stores an XNA copy that Draw uses to clear the device every
    /// frame.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override System.Drawing.Color BackColor {
        get { return base.BackColor; }
        set {
            base.BackColor = value;
            XnaBackgroundColor = new Microsoft.Xna.Framework.Color(value.R, value.G, value.B, value.A);
        }
    }


    /// <summary>
    /// Write-only color inputs: each setter converts the WinForms color, alpha included, into the
    /// matching internal XNA property that the draw code reads.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.Drawing.Color TimeBackColor { set { XnaTimeBackgroundColor = new Microsoft.Xna.Framework.Color(value.R, value.G, value.B, value.A); } }
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.Drawing.Color TimeForeColor { set { XnaTimeForegroundColor = new Microsoft.Xna.Framework.Color(value.R, value.G, value.B, value.A); } }
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.Drawing.Color TrackBackColorHeader { set { XnaTrackBackgroundColorHeader = new Microsoft.Xna.Framework.Color(value.R, value.G, value.B, value.A); } }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.Drawing.Color TrackBackColorHeaderName { set { XnaTrackBackgroundColorHeaderName = new Microsoft.Xna.Framework.Color(value.R, value.G, value.B, value.A); } }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.Drawing.Color TrackBackColorLandscape { set { XnaTrackBackgroundColorLandscape = new Microsoft.Xna.Framework.Color(value.R, value.G, value.B, value.A); } }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public System.Drawing.Color TrackForeColor { set { XnaTrackForegroundColor = new Microsoft.Xna.Framework.Color(value.R, value.G, value.B, value.A); } }

    /// <summary>
    /// XNA colors read while drawing; they are internal so other classes in the assembly can use
    /// the same palette.
    /// </summary>
    internal Microsoft.Xna.Framework.Color XnaBackgroundColor { get; set; }

    internal Microsoft.Xna.Framework.Color XnaTimeBackgroundColor { get; set; }
    internal Microsoft.Xna.Framework.Color XnaTimeForegroundColor { get; set; }

    internal Microsoft.Xna.Framework.Color XnaTrackBackgroundColorHeader { get; set; }
    internal Microsoft.Xna.Framework.Color XnaTrackBackgroundColorHeaderName { get; set; }
    internal Microsoft.Xna.Framework.Color XnaTrackBackgroundColorLandscape { get; set; }
    internal Microsoft.Xna.Framework.Color XnaTrackForegroundColor { get; set; }
    #endregion

    /// <summary>
    /// Set at the end of Initialize; the Timecode setter checks it to decide whether it can
    /// initialize a new timecode at once.
    /// </summary>
    public bool Initialized { get; private set; }



    /// <summary>
    /// Builds a new list on every call by gathering the selected children of all tracks, sorted by
    /// Ticks, so shortcuts and the overlay each query the tracks again.
    /// </summary>
    public List<XNAViews.TimecodePlayerView.Tracks.AbstracktTrackBase.TrackChild> Selection {
        get {
            return timecode.Tracks.SelectMany(t => t.Selection).OrderBy(c => c.Ticks).ToList<XNAViews.TimecodePlayerView.Tracks.AbstracktTrackBase.TrackChild>();
        }
    }

    /// <summary>
    /// Copies the track list before asking each track to clear its own selection.
    /// </summary>
    public void ClearSelection() {
        timecode.Tracks.ToList().ForEach(t => t.ClearSelection());
    }

    /// <summary>
    /// Tick positions set while a snapping shortcut is held and emptied when it is released; null
    /// until the first such shortcut, which the overlay allows for.
    /// </summary>
    public long[] Snaps { get; private set; }


    /// <summary>
    /// Pixels per 100000 ticks (10 ms), derived in PrepareDraw. At Zoom 1 one second spans 100
    /// pixels.
    /// </summary>
    public float Zoom { get; private set; }

    /// <summary>
    /// Positive values are clamped to 0, so the first track never starts below the timeline strip.
    /// </summary>
    public float Scroll { 
        get { 
            return Math.Min(0, scroll);
        } 
    }

    /// <summary>
    /// Sum of all track heights plus one separator pixel each, minus the last track and its
    /// separator. For heights 50, 30 and 40 that is 123 - 41 = 82, so scrolling stops with the last
    /// track at the top.
    /// </summary>
    public float MaxScroll {
        get {
            if (timecode.Tracks.Count == 0) return 0;
            float anz = 0;
            foreach (var track in timecode.Tracks) {
                anz +=  track.Height + 1;
            }
            return anz - timecode.Tracks.Last().Height - 1;
        }
    }




    internal Vector2 RenderOffset {
        get { return renderOffset; }
        private set { renderOffset = value; }
    }


    /// <summary>
    /// Returns zero ticks when no timecode is set, which makes the ruler draw nothing.
    /// </summary>
    public TimeSpan TimeDuration {
        get {
            if (timecode != null)
                return timecode.TimeDuration;
            else return TimeSpan.Zero;
        }
    }


    /// <summary>
    /// Written only by PrepareDraw as the SetTime base plus the stopwatch's elapsed time.
    /// </summary>
    internal TimeSpan timeElapsed { get; set; } = new TimeSpan();

    public TimeSpan TimeElapsed {
        get {
            return timeElapsed;
        }
    }
    #endregion

    #region PublicEvents
    /// <summary>
    /// Raised by the ScrolledTicks setter only when the value changes; since PrepareDraw sets it,
    /// handlers run on the refresh thread rather than the UI thread.
    /// </summary>
    public event EventHandler ScrollChanged;
    #endregion PublicEvents

    #region PrivatePropertys

    /// <summary>
    /// First tick visible at the left edge of the landscape area.
    /// </summary>
    public long ScrolledTicks {
        get {
            return scrolledTicks;
        }
        private set {
            if (scrolledTicks != value) {
                scrolledTicks = value;
                if (ScrollChanged != null)
                    ScrollChanged(this, new EventArgs());
            }
            else scrolledTicks = value;
        }
    }

    /// <summary>
    /// True while the scroll bar's horizontal thumb is pressed; CalculateScroll then keeps the
    /// position the user drags to. It requires ScrollBar, so it is usable only after Initialize.
    /// </summary>
    public bool HoldOnScroll {
        get { return ScrollBar.ThumbHPressed; }
    }

    /// <summary>
    /// Pixel width of the whole duration at the current zoom: 60 s = 600,000,000 ticks at Zoom 1
    /// gives 6000.
    /// </summary>
    public float RenderWidthInTicks {
        get {
            return (DurationTicks / 100000f) * Zoom;
        }
    }

    /// <summary>
    /// A timecode assigned before Initialize is initialized by Initialize; one assigned afterwards
    /// is initialized here if it is not yet initialized.
    /// </summary>
    public Timecode Timecode {
        get {
            return timecode;
        }
        set {
            if (value != null) {
                if (!value.Initialized && Initialized)
                    value.Inittilaize(this);
            }
            timecode = value;
        }
    }

    /// <summary>
    /// Layout in pixels: the track header column is 168 wide and the time ruler strip is 40 high.
    /// </summary>
    internal const int HeaderWidth = 168;
    internal const int TimelineHeight = 40;
    internal const int HEADERHEIGHT = TimelineHeight;
    internal const int TRACKDEFAULTWIDTH = HeaderWidth;
    internal const int SpaceFromLeftBorder = 5;

    /// <summary>
    /// Snapshots taken in PrepareDraw so every draw method of a frame uses the same duration and
    /// elapsed values.
    /// </summary>
    private long DurationTicks = 0;
    private long ElapsedTicks = 0;

    private long scrolledTicks = 0;

    /// <summary>
    /// Preview marker that exists while M or Shift+M is held. It follows the pointer in
    /// OnMouseMove, is drawn with the other markers, and OnMouseUp adds a clone of it to the
    /// timecode.
    /// </summary>
    private Marker.Marker tmpAddNewMarker;
    private Timecode timecode;
    #endregion PrivateFields

    #region Methods

    #region Getters
    /// <summary>
    /// Returns the class name as the view's title.
    /// </summary>
    public static string GetTitle() {
        return typeof(TimecodePlayerView).Name;
    }

    #endregion Getters


    #region protected


    /// <summary>
    /// The order matters: the shader and font managers exist before the scroll bar and drawing, the
    /// refresh thread starts before Initialized is set, and the timecode is initialized last,
    /// against a fully built view.
    /// </summary>
    protected override void Initialize() {
        // Self-assignment runs the BackColor setter so XnaBackgroundColor takes the current
        // WinForms background.
        BackColor = BackColor;

        ShaderManager.createManager(ContentManager);
        FontManager.createManager(ContentManager);

        ScrollBar = new Modules.ScrollBar(this);

        // Where a shortcut has two actions, the second undoes the first by clearing Snaps,
        // dropping the preview marker or resetting the selection mode. Space plays in edit mode
        // and stops otherwise. C snaps to the cursor. Control+S and Shift+S set the selection
        // modes. F3 toggles the test overlay and moves the drawing down by 64 pixels for it.
        AvailableShortcuts.AddRange(new Shortcut[] {
            new Shortcut(() => { if (this.Timecode.Mode == XNAViews.TimecodePlayerView.Tools.EMode.Edit) this.Timecode.Play(); else this.Timecode.Stop(); }, System.Windows.Forms.Keys.Space),
            new Shortcut(() => { var tc = this.Timecode;
                // Return adds a new marker at the current elapsed time.
                var marker = new Marker.Marker();marker.Ticks = TimeElapsed.Ticks;tc.AddMarkerToTimecode(marker);
            }, System.Windows.Forms.Keys.Return),
            new Shortcut(() => { Snaps = new[] { (long)TimeCursor.Ticks }; }, () => { Snaps = new long[0]; }, System.Windows.Forms.Keys.C),
            new Shortcut(() => {
                // With no selection, M starts a plain preview marker that mouse up will place.
                // With a selection, Snaps become every marker start plus every span marker end,
                // keeping only positive ticks, in ascending order.
                if (Selection.Count == 0) {
                    if (tmpAddNewMarker == null) {
                        tmpAddNewMarker = new Marker.Marker();

                        tmpAddNewMarker.Initialize(this.Timecode);
                    }
                }
                else
                    Snaps = Timecode.Markers.Select(m => (long)m.Ticks).Concat(Timecode.Markers.OfType<XNAViews.TimecodePlayerView.Marker.SpanMarker>().Select(m => (long)m.Ticks_End)).Where(t => t > 0).OrderBy(t => t).ToArray();
            }, () => { if (Selection.Count == 0) tmpAddNewMarker = null; else Snaps = new long[0]; }, System.Windows.Forms.Keys.M),
            new Shortcut(() => { var childs = new List<XNAViews.TimecodePlayerView.Tracks.AbstracktTrackBase.TrackChild>(); Timecode.Tracks.ToList().ForEach(t => childs.AddRange(t.Childs));
                // Comma snaps to the start and end ticks of all children on all tracks, dropping
                // zero values and sorting ascending.
                var snaps = childs.Select(m => m.Ticks).ToList(); snaps.AddRange(childs.Select(m => m.TicksEnd));
                                Snaps = snaps.Where(t => t > 0).OrderBy(t => t).ToArray();
            }, () => { Snaps = new long[0]; }, System.Windows.Forms.Keys.Oemcomma),
            new Shortcut(() => {
                // Shift+M starts a span-marker preview; its start and length are then set by two
                // mouse ups.
                if (tmpAddNewMarker == null) {
                    tmpAddNewMarker = new XNAViews.TimecodePlayerView.Marker.SpanMarker();
                    tmpAddNewMarker.Initialize(this.Timecode);
                }
            }, () => { tmpAddNewMarker = null; }, System.Windows.Forms.Keys.ShiftKey, System.Windows.Forms.Keys.M),
            new Shortcut(() => { Timecode.SelectionMode = XNAViews.TimecodePlayerView.Tools.ESelectionMode.Select; }, () => {Timecode.SelectionMode = XNAViews.TimecodePlayerView.Tools.ESelectionMode.None;},System.Windows.Forms.Keys.ControlKey, System.Windows.Forms.Keys.S),
            new Shortcut(() => { Timecode.SelectionMode = XNAViews.TimecodePlayerView.Tools.ESelectionMode.Select|XNAViews.TimecodePlayerView.Tools.ESelectionMode.FromTo; }, () => {Timecode.SelectionMode = XNAViews.TimecodePlayerView.Tools.ESelectionMode.None;},System.Windows.Forms.Keys.ShiftKey, System.Windows.Forms.Keys.S),
            new Shortcut(() => { ShowTestModeOverlay = !ShowTestModeOverlay; if(ShowTestModeOverlay) RenderOffset = new Vector2(RenderOffset.X, 64); else RenderOffset = new Vector2(RenderOffset.X, 0);}, System.Windows.Forms.Keys.F3)
        });

        // Auto-follow is on by default, so the view scrolls along with playback.
        AutoScroll = true;
        Start();
        Initialized = true;
        if (Timecode != null && !Timecode.Initialized)
            Timecode.Inittilaize(this);
    }


    /// <summary>
    /// Only when disposing is true: stops the base timer, the playback stopwatch and the refresh
    /// thread, then unloads content and disposes the timecode and the sprite batch.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing) {
            if(this.Timer!=null)
                Timer.Stop();
            if (this.scrollRefreshTimer != null)
                scrollRefreshTimer.Stop();
            if (refreshTimer != null)
                refreshTimer.Abort();
            if (ContentManager != null) ContentManager.Unload();
            if (Timecode != null) Timecode.Dispose();
            if (!SpriteBatch.IsDisposed)
                SpriteBatch.Dispose();
        }
        base.Dispose(disposing);
    }


    /// <summary>
    /// End first removes a previous loop, so calling Start again leaves a single refresh thread.
    /// </summary>
    private void Start() {
        SuspendLayout();

        End();
        refreshTimer = new Thread(() => {
            while(true) {
                // On odd passes only Invalidate is called; on even passes the refresh rate is
                // measured and the state prepared under lock(this), the same lock Draw takes, so
                // preparing and drawing never overlap.
                flipFlop = !flipFlop;
                if (flipFlop)
                    Invalidate();
                else {
                    lock (this) {
                        CalcRefreshPerSecond();
                        PrepareDraw();
                    }
                }
                // The 10 ms sleep plus the 10 ms pause at the end of PrepareDraw make a full
                // invalidate-and-prepare cycle take at least about 30 ms.
                Thread.Sleep(new TimeSpan(0, 0, 0, 0, 10));
            } 
        });
        refreshTimer.Priority = ThreadPriority.AboveNormal;
        refreshTimer.IsBackground = true;
        refreshTimer.SetApartmentState(ApartmentState.STA);
        refreshTimer.Start();
    }

    /// <summary>
    /// Uses the time between two prepare passes: a gap of 0.03 s gives 1 / 0.03 ≈ 33.3 per second.
    /// It does nothing while the base Timer is missing or stopped.
    /// </summary>
    private void CalcRefreshPerSecond() {
        if (Timer == null) return;
        if (Timer.IsRunning) {
            TimeSpan newRefreshTime = Timer.Elapsed;
            TimeSpan diff = newRefreshTime - oldRefreshTime;
            oldRefreshTime = newRefreshTime;
            float deltaTime = (float)(diff.Ticks / 10000000f); // 100ns * 10^7 = 1sec
            RefreshPerSecond = 1 / deltaTime;
        }
    }

    /// <summary>
    /// Prepares the state for the next frame. Any exception only clears isPreparing, so the frame
    /// falls back to the last good state.
    /// </summary>
    private void PrepareDraw() {
        try {
            if (Timecode == null) return;
            // Waits in steps of 100 ticks (10 µs) until Draw has finished.
            while (isDrawing) {
                System.Threading.Thread.BeginCriticalRegion();
                Thread.CurrentThread.Join(new TimeSpan(100));
            }

            isPreparing = true;

            // Example: a raw zoom of 1.2 stays 1.2 and gives Zoom = 1.2^10 ≈ 6.19.
            zoom = (float)Math.Min(1.5, Math.Max(0.5, zoom));
            Zoom = (float)Math.Pow(zoom, 10);

            // Current position is the SetTime base plus the time the stopwatch has run since then.
            TimeSpan time = scrollRefreshStartTime + (scrollRefreshTimer != null ? scrollRefreshTimer.Elapsed : TimeSpan.Zero);



            timeElapsed = time;


            DurationTicks = TimeDuration.Ticks;
            ElapsedTicks = TimeElapsed.Ticks;

            float y = RenderOffset.Y + TimelineHeight + Scroll;
            float x = RenderOffset.X + HeaderWidth;
            int height = timecode.Tracks.Sum(t => t.Height);


            // The horizontal range is the duration in ticks; the vertical range is the sum of
            // track heights in pixels.
            ScrollBar.MaxScroll = new Vector2(DurationTicks, height);
            // The scroll bar acts on the area right of the header column and below the ruler
            // strip.
            ScrollBar.TranslatebleArea = new Rectangle((int)(RenderOffset.X + HeaderWidth), (int)(RenderOffset.Y + TimelineHeight), Width - HeaderWidth, Height - TimelineHeight);

            ScrollBar.Update();

            // Reads back the positions after Update has applied any user interaction.
            preferedScrolledTicks = (long)ScrollBar.Scroll.X;
            scroll = ScrollBar.Scroll.Y;




            ScrolledTicks = CalculateScroll();

            // Shifts content left by the scrolled ticks in pixels: 50,000,000 ticks at Zoom 1
            // moves it by 500 pixels.
            TransformationMatrix = Matrix.CreateTranslation(new Vector3(-(float)((ScrolledTicks / 100000.0) * Zoom), 0, 0));

            isPreparing = false;
            // Drawing is allowed from here on, even before any tracks or markers added since the
            // last pass are initialized below.
            isReadyForDrawing = true;

            // Initializes tracks and markers added since the last pass; the filtered items are
            // copied into a list before initialization begins.
            timecode.Tracks.Where(t => !t.Initialized).ToList().ForEach(t => t.Initialize(this.Timecode));

            timecode.Markers.Where(t => !t.Initialized).ToList().ForEach(t => t.Initialize(this.Timecode));

        } catch (Exception) { isPreparing = false; }
        // Pauses 100000 ticks (10 ms). An early return when no timecode is set skips this pause.
        Thread.CurrentThread.Join(new TimeSpan(100000));
    }

    /// <summary>
    /// Aborts and forgets the refresh thread if one exists.
    /// </summary>
    private void End() {
        if (refreshTimer != null) {
            refreshTimer.Abort();
            refreshTimer = null;
        }
    }

    /// <summary>
    /// Sets the playback position. A time earlier than the current base is ignored unless
    /// resetInternalTimer is set. With startInternalTimer the stopwatch restarts from zero;
    /// otherwise it is stopped but keeps its accumulated time, which PrepareDraw still adds.
    /// </summary>
    public void SetTime(TimeSpan time, bool startInternalTimer = false, bool resetInternalTimer = false) {
        if (scrollRefreshStartTime < time || resetInternalTimer) {
            if (scrollRefreshTimer != null) {
                if (!scrollRefreshTimer.IsRunning && startInternalTimer) {
                    scrollRefreshTimer.Start();
                }
                if (startInternalTimer) {
                    scrollRefreshTimer.Restart();
                }
                else {
                    scrollRefreshTimer.Stop();
                }

            }
            else {
                // The first call creates the stopwatch and starts it only if asked.
                scrollRefreshTimer = new System.Diagnostics.Stopwatch();
                if (startInternalTimer) {
                    scrollRefreshTimer.Start();
                }
            }
            scrollRefreshStartTime = time;
        }
        // Resetting to zero without starting clears both the base and the stopwatch, so the
        // elapsed time reads exactly zero. The stopwatch exists here because the reset flag always
        // enters the branch above.
        if (time.Ticks == 0 & startInternalTimer == false && resetInternalTimer) {
            scrollRefreshStartTime = time;
            scrollRefreshTimer.Reset();
        }
    }

    /// <summary>
    /// Returns the horizontal scroll in ticks. Example: landscape 1000 pixels wide at Zoom 1 shows
    /// 100,000,000 ticks (10 s). With a duration of 60 s and 30 s elapsed, the candidate is
    /// min(500,000,000, 300,000,000 - 50,000,000) = 250,000,000, which centers the cursor.
    /// </summary>
    private long CalculateScroll() {
        if (Timecode == null) return 0;
        if (!AutoScroll) {
            return 0;
        }

        // While the thumb is dragged, the user's position wins over auto-follow.
        if (HoldOnScroll) {
            return preferedScrolledTicks;
        }
        long renderWidthInTicks = (long)((Width - HeaderWidth) * 100000.0 / Zoom);
        long ticks = (long)Math.Max(0, Math.Min(DurationTicks - renderWidthInTicks, ElapsedTicks - ((Width - HeaderWidth) / 2.0 * 100000.0 / Zoom)));

        // The auto position is taken when it lies further right than the preferred one, or when
        // the preferred one lies past the duration, and the preference is then cleared. Otherwise
        // the user keeps a position ahead of the cursor.
        if (ticks > preferedScrolledTicks || DurationTicks < preferedScrolledTicks) {
            if (!HoldOnScroll) {
                preferedScrolledTicks = 0;
            }
            return ticks;
        }
        else return preferedScrolledTicks;
    }

    /// <summary>
    /// Until the first preparation, or while no timecode is set or the control is disposing, only
    /// the background is cleared and false is returned.
    /// </summary>
    protected override bool Draw(Microsoft.Xna.Framework.Rectangle clipingRectangle) {
        if (Timecode == null || !isReadyForDrawing || Disposing || SpriteBatch.IsDisposed || TransformationMatrix == null) {
            GraphicsDevice.Clear(XnaBackgroundColor);
            return false;
        }

        // Shares the lock with the refresh thread's preparation step.
        lock (this)
        try {
            bool colidated = false;

            // colidated records that preparation was still running; the overlay then shows its
            // rate line in red.
            while (isPreparing) { colidated = true; Thread.CurrentThread.Join(new TimeSpan(100)); }

            isDrawing = true;

            GraphicsDevice.Clear(XnaBackgroundColor);
            // Order sets the layering: landscapes, then cursor and markers over them, then
            // headers, grid lines, the scroll bar, and the overlay on top.
            lock (TimeCursor) {
                DrawLandscape();
                DrawTimeCursorAndMarker();
                DrawHeader();
                DrawGrid();
                ScrollBar.Draw(SpriteBatch, SimpleTexture, ContentManager.Load<Microsoft.Xna.Framework.Graphics.Effect>("listViewControlsEffect"));
                DrawTestModeOverlay(colidated);
            }
        } catch (Exception ex) {
            LOGGING.Debug("Exception in Draw: {0}", ex, ex.Message);
            isDrawing = false;
            return false;
        }
        isDrawing = false;
        return true; }
    /// <summary>
    /// Fills the top-left box and prints elapsed time and duration as hours:minutes:seconds with
    /// seven fractional digits, one tick per digit position.
    /// </summary>
    private void DrawTimeHeader() {
        SetViewport((int)RenderOffset.X, (int)RenderOffset.Y, HeaderWidth, TimelineHeight);
        SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, BlendState.AlphaBlend);
        SpriteBatch.Draw(SimpleTexture, Vector2.Zero, null, XnaTimeBackgroundColor, 0, Vector2.Zero, new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
        SpriteBatch.DrawString(FontManager.getInstance().StandartTimeFont, new TimeSpan(ElapsedTicks).ToString("hh\\:mm\\:ss\\.fffffff"), TIME_ELAPSED_VECTOR, XnaTimeForegroundColor);
        SpriteBatch.DrawString(FontManager.getInstance().StandartTimeFont, new TimeSpan(DurationTicks).ToString("hh\\:mm\\:ss\\.fffffff"), TIME_DURATION_VECTOR, XnaTimeForegroundColor);
        SpriteBatch.End();
    }

    /// <summary>
    /// Walks the tracks from the top, adding one separator pixel before each. A header is drawn
    /// only when its row intersects the control area above the scroll bar buttons. The local
    /// counter shadows the dictionary field, so the field is reached through this.
    /// </summary>
    private void DrawAbstractHeader() {
        RectangleF sourceBoundingBox = CalculateBoundingRectangle(new RectangleF(0, 0, Width, Height - ScrollBar.ScrollBarButtonSize), Matrix.Identity);


        float y = RenderOffset.Y + TimelineHeight + Scroll;

        int Counter = 0;
        foreach (var e in timecode.Tracks) {
            y++;
            if (e.Initialized)
                if (sourceBoundingBox.IntersectsWith(new RectangleF(0, y, Math.Max(1, Width - HeaderWidth), e.Height))) {
                    var view = SetViewport((int)RenderOffset.X, (int)y, HeaderWidth, e.Height);
                    e.DrawHeaderInternal(GraphicsDevice, SpriteBatch, view.Y);
                    Counter++;
                }
            y += e.Height;
        }

        this.Counter["TrackHeaderCounter"] = Counter;
        
    }

    /// <summary>
    /// Failures are logged so the remaining drawing steps of the frame still run.
    /// </summary>
    private void DrawHeader() {
        try {
            DrawAbstractHeader();
            DrawTimeHeader();
        } catch (Exception ex) {
            LOGGING.Debug("Exception in DrawHeader: {0}", ex, ex.Message);
        }
    }

    /// <summary>
    /// Draws the ruler. Since pixels per second = 100 * Zoom, Zoom 1 puts full-second ticks 100
    /// pixels apart and five minor ticks between them, about 16.7 pixels apart.
    /// </summary>
    private void DrawTimeLandscape() {
        SetViewport(HeaderWidth + (int)RenderOffset.X, (int)RenderOffset.Y, Width - HeaderWidth, TimelineHeight);
        // The inverse of the translation turns the visible viewport into unscrolled content
        // coordinates, which the cull tests below compare against.
        RectangleF sourceBoundingBox = CalculateBoundingRectangle(new RectangleF(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Matrix.Invert(TransformationMatrix));

        #region BackGround
        SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, BlendState.AlphaBlend);
        SpriteBatch.Draw(SimpleTexture, Vector2.Zero, null, XnaTimeBackgroundColor, 0, Vector2.Zero, new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
        SpriteBatch.End();
        #endregion

        // Only used as a nonzero guard for drawing labels; it is 100 at Zoom 1.
        int timeSequencesDrawed = (int)Math.Round(1 / Zoom * 100);

        float bigMarkerDistance = 9.230768f;
        float smallMarkerDistance = 20;

        float deltaTimeInSec = (DurationTicks / 10000000f);
        float renderWidthInTicks = RenderWidthInTicks;

        float fullDistance = renderWidthInTicks / deltaTimeInSec;
        float subDistance = fullDistance / 6;
        // A zero duration gives 0 / 0, so the ruler is left with its background only.
        if (float.IsNaN(subDistance)) {
            return;
        }

        int bigCounter = 0;
        int smallCounter = 0;
        int pointCounter = 0;

        List<object[]> toRenderStrings = new List<object[]>();
        List<Microsoft.Xna.Framework.Graphics.VertexPositionColor> lineVertexPositions = new List<Microsoft.Xna.Framework.Graphics.VertexPositionColor>();
        for (int i = 0; i < deltaTimeInSec; i++) {
            float x = i * fullDistance;
            // Positions beyond the total duration width or outside the visible range add no
            // vertices.
            if (x <= renderWidthInTicks && sourceBoundingBox.IntersectsWith(new RectangleF(x, 1, 1, 1))) {
                lineVertexPositions.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(x, TimelineHeight, 0), XnaTimeForegroundColor));
                // The top vertex is transparent, so each second line fades from the foreground
                // color at the bottom to nothing at about 9 pixels.
                lineVertexPositions.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(x, bigMarkerDistance, 0), Color.Transparent));
                smallCounter++;
            }
            // The 70-pixel test keeps a label whose tick lies just left of the view but whose text
            // still shows.
            if (timeSequencesDrawed != 0 && sourceBoundingBox.IntersectsWith(new RectangleF(x, 0, 70, 1))) {
                float timeSequence = (int)Math.Max(1, ((1 / Zoom) * 2));
                // Below Zoom 1 labels are thinned: Zoom 0.25 gives a step of 8, so only every 4th
                // second is labelled, and Zoom 0.5 gives every 2nd.
                if (i * 2 % timeSequence == 0 || Zoom >= 1) {
                    toRenderStrings.Add(new object[] { x, new TimeSpan(i * 10000000L).ToString() });
                }
            }
            // Subdivides each second into six parts, drawing shorter lines from y 20 down to the
            // ruler bottom.
            for (int j = 1; j < 6; j++) {
                float x2 = x + (j * subDistance);
                if (x2 <= renderWidthInTicks && sourceBoundingBox.IntersectsWith(new RectangleF(x2, 1, 1, 1))) {
                    lineVertexPositions.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(x2, TimelineHeight, 0), XnaTimeForegroundColor));
                    lineVertexPositions.Add(new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(x2, smallMarkerDistance, 0), Color.Transparent));
                    pointCounter++;
                }
            }
        }

        // A line list takes vertex pairs, so the line count is half the vertex count. The
        // projection combines the scroll translation with a pixel-space orthographic projection
        // whose y axis points down.
        if (lineVertexPositions.Count > 1) {
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            BasicEffect.TextureEnabled = false;
            BasicEffect.FogEnabled = false;
            BasicEffect.LightingEnabled = false;
            BasicEffect.VertexColorEnabled = true;
            BasicEffect.Projection = TransformationMatrix * Matrix.CreateOrthographicOffCenter(0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, 0, 0, 1);
            BasicEffect.CurrentTechnique.Passes[0].Apply();


            GraphicsDevice.DrawUserPrimitives(
                    Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList,
                    lineVertexPositions.ToArray(),
                    0,
                    lineVertexPositions.Count() / 2
                );

        }
        lineVertexPositions.Clear();
        lineVertexPositions = null;

        // Labels use the same translation through the sprite batch so they line up with their tick
        // lines.
        SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, TransformationMatrix);
        foreach (var add in toRenderStrings) {
            SpriteBatch.DrawString(FontManager.getInstance().StandartTimeMarkerFont, (string)add[1], new Vector2((float)add[0], 0), XnaTimeForegroundColor);
            bigCounter++;
        }
        SpriteBatch.End();

        Counter["SecoundsStringsCounter"] = bigCounter;
        Counter["SecoundsCounter"] = smallCounter;
        Counter["MilliSecoundsCounter"] = pointCounter;

    }

    /// <summary>
    /// Same top-down walk with separators as the header pass, but offset by the header width. Each
    /// visible track receives the translation, the elapsed ticks and the Y of its viewport.
    /// </summary>
    private void DrawAbstractLandscape() {
        RectangleF sourceBoundingBox = CalculateBoundingRectangle(new RectangleF(0, 0, Width, Height - ScrollBar.ScrollBarButtonSize), Matrix.Identity);


        float y = RenderOffset.Y + TimelineHeight + Scroll;
        float x = RenderOffset.X + HeaderWidth;

        int Counter = 0;
        foreach (var track in timecode.Tracks) {
            y++;
            if (track.Initialized && sourceBoundingBox.IntersectsWith(new RectangleF(x, y, Math.Max(1, Width - HeaderWidth), track.Height))) {
                var view = SetViewport((int)x, (int)y, Width - HeaderWidth, track.Height);
                track.DrawLandscapeInternal(GraphicsDevice, SpriteBatch, TransformationMatrix, ElapsedTicks, view.Y);
                Counter++;
            }
            y += track.Height;
        }

        this.Counter["TrackLandscapeCounter"] = Counter;

    }

    private void DrawLandscape() {
        // Nothing fits right of the header column, so no landscape or ruler is drawn.
        if (Width <= HeaderWidth) return;
        try {
            DrawAbstractLandscape();
            DrawTimeLandscape();
        } catch (Exception ex) {
            LOGGING.Debug("Exception in DrawLandscape: {0}", ex, ex.Message);
        }
    }

    /// <summary>
    /// The viewport starts below the ruler, so y = Scroll is the separator line above the first
    /// track. A line is drawn per track, then a bottom line and vertical lines at the header edge
    /// and the right edge. Returns the y below the last track.
    /// </summary>
    private float DrawGrid() {
        SetViewport((int)RenderOffset.X, (int)RenderOffset.Y + TimelineHeight, Width - (int)RenderOffset.X, Height - (int)RenderOffset.Y);
        GraphicsDevice.BlendState = BlendState.AlphaBlend;
        GraphicsDevice.DepthStencilState = DepthStencilState.Default;

        BasicEffect.Texture = SimpleTexture;
        BasicEffect.TextureEnabled = false;
        BasicEffect.FogEnabled = false;
        BasicEffect.LightingEnabled = false;
        BasicEffect.VertexColorEnabled = true;
        BasicEffect.Projection = Matrix.CreateOrthographicOffCenter(0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, 0, 0, 1);

        Color gridColor = Color.Black;

        BasicEffect.CurrentTechnique.Passes[0].Apply();
        float y = Scroll;
        foreach (var track in timecode.Tracks) {
            GraphicsDevice.DrawUserPrimitives(
                Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList,
                new[] {
                    //Lines
                    new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(0, y, 0), gridColor), new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(Width, y, 0), gridColor),
                },
                0,
                1
            );
            y += track.Height + 1;
        }

        GraphicsDevice.DrawUserPrimitives(
            Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList,
            new[] {
                                    //Lines
                                    new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(0, y, 0), gridColor), new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(Width, y, 0), gridColor),
                                    new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(HeaderWidth, Scroll, 0), gridColor), new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(HeaderWidth, y, 0), gridColor),
                                    new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(Width-1, Scroll, 0), gridColor), new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Vector3(Width-1, y, 0), gridColor),
                                    },
            0,
            3
        );
        return y;
    }

    /// <summary>
    /// Markers and the cursor are drawn down to y, the bottom of the last track in viewport
    /// coordinates, shifted by the vertical scroll.
    /// </summary>
    private void DrawTimeCursorAndMarker() {
        //Calulate Timecode Offset
        SetViewport(HeaderWidth + (int)RenderOffset.X, (int)RenderOffset.Y, Width - HeaderWidth, Height - (int)RenderOffset.Y);
        float offsetY = TimelineHeight;
        timecode.Tracks.ToList().ForEach(t => offsetY += t.Height + 1);

        float y = offsetY + Scroll;

        //Render Changes
        GraphicsDevice.BlendState = BlendState.AlphaBlend;
        GraphicsDevice.DepthStencilState = DepthStencilState.Default;

        //Prepare BasicEffect
        BasicEffect.Texture = SimpleTexture;
        BasicEffect.TextureEnabled = false;
        BasicEffect.FogEnabled = false;
        BasicEffect.LightingEnabled = false;
        BasicEffect.VertexColorEnabled = true;
        BasicEffect.Projection = TransformationMatrix * Matrix.CreateOrthographicOffCenter(0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, 0, 0, 1);

        RectangleF sourceBoundingBox = CalculateBoundingRectangle(new RectangleF(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height),
                                                                      Matrix.Invert(TransformationMatrix));
        int Counter = 0;
        if (ShowMarker) {
            var markers = timecode.Markers.ToList();
            if (tmpAddNewMarker != null) {
                markers.Add(tmpAddNewMarker);
            }
            // The preview marker is merged in and all markers are sorted by Ticks. Each one gets
            // the current Zoom before its X is used for culling, and an exception in one marker is
            // logged without stopping the others.
            foreach (var marker in markers.OrderBy(m => m.Ticks)) {
                try {
                    marker.Zoom = Zoom;
                    if (sourceBoundingBox.IntersectsWith(new RectangleF(marker.X - marker.WidthOffset, 0, marker.Width, 1))) {
                        marker.DrawInternal(GraphicsDevice, SpriteBatch, BasicEffect, y);
                        Counter++;
                    }
                } catch (Exception ex) {
                    LOGGING.Debug("Exception in DrawTimeCursorAndMarker: {0}", ex, ex.Message);
                }

            }
        }
        this.Counter["MarkerCounter"] = Counter;
        // Cursor position in unscrolled pixels: 30 s elapsed at Zoom 1 gives 3000, and the
        // translation then moves it into view.
        float x = (ElapsedTicks / 100000f) * Zoom;
        TimeCursor.X = x;
        TimeCursor.DrawInternal(GraphicsDevice, null, BasicEffect, y);
    }

    /// <summary>
    /// Lays out three rows in the strip above the ruler: the rates with the mode on the right, the
    /// item counters with snaps on the right, and the zoom and track counts with the timecode name
    /// on the right. Right-hand texts are placed by measuring their width.
    /// </summary>
    private void DrawTestModeOverlay(bool colidated) {
        if (!ShowTestModeOverlay && !TESTMODE) return;
        SetViewport((int)RenderOffset.X, 0, Width, (int)RenderOffset.Y);

        StringBuilder statDataSB = new StringBuilder();
        statDataSB.Append("FrameRate (FPS): ");
        statDataSB.Append(Math.Round(FramesPerSecond, 2).ToString("000.00"));
        statDataSB.Append("Hz");
        statDataSB.Append(" | ");
        statDataSB.Append("DrawRate: ");
        statDataSB.Append(Math.Round(DrawsPerSecond, 2).ToString("000.00"));
        statDataSB.Append("Hz");
        statDataSB.Append(" | ");
        statDataSB.Append("RefreshRate: ");
        statDataSB.Append(Math.Round(RefreshPerSecond, 2).ToString("000.00"));
        statDataSB.Append("Hz");

        StringBuilder stateSB = new StringBuilder();
        stateSB.Append(String.Format("Mode: {0}", Timecode.Mode));
        stateSB.Append(String.Format(" | SelectionMode: {0}", Timecode.SelectionMode));
        stateSB.Append(String.Format(" | Selected: {0}", Selection.Count));

        StringBuilder stateSB2 = new StringBuilder();
        stateSB2.Append(String.Format("Snaps: {0}", Snaps != null ? Snaps.Count() : 0));
        if (ActiveShortcuts.Count > 0) {
            stateSB2.Append(String.Format(" | Shortcut: {0}", ActiveShortcuts.Count));
        }

        StringBuilder timecodeSB = new StringBuilder();
        timecodeSB.Append(String.Format("Timecode: {0}", Timecode.Name));

        StringBuilder debugSB = new StringBuilder();
        if (Counter.ContainsKey("MarkerCounter")) {
            debugSB.Append("MarkerCounter: ");
            debugSB.Append(Counter["MarkerCounter"]);
            debugSB.Append(" | ");
        }
        if (Counter.ContainsKey("SecoundsStringsCounter")) {
            debugSB.Append("SecoundsStringsCounter: ");
            debugSB.Append(Counter["SecoundsStringsCounter"]);
            debugSB.Append(" | ");
        }
        if (Counter.ContainsKey("SecoundsCounter")) {
            debugSB.Append("SecoundsCounter: ");
            debugSB.Append(Counter["SecoundsCounter"]);
            debugSB.Append(" | ");
        }
        if (Counter.ContainsKey("MilliSecoundsCounter")) {
            debugSB.Append("MilliSecoundsCounter: ");
            debugSB.Append(Counter["MilliSecoundsCounter"]);
        }

        StringBuilder viewFiltersSB = new StringBuilder();
        viewFiltersSB.Append(String.Format("Zoom: {0:N3}", Zoom));
        viewFiltersSB.Append(" | ");
        if (Counter.ContainsKey("TrackHeaderCounter")) {
            viewFiltersSB.Append("TrackHeaderCounter: ");
            viewFiltersSB.Append(Counter["TrackHeaderCounter"]);
            viewFiltersSB.Append(" | ");
        }
        if (Counter.ContainsKey("TrackLandscapeCounter")) {
            viewFiltersSB.Append("TrackLandscapeCounter: ");
            viewFiltersSB.Append(Counter["TrackLandscapeCounter"]);
        }


        #region TestModeDrawing
        //Erstellung BackGround Overlay
        SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.FrontToBack, BlendState.NonPremultiplied);
        // The background color of the time box fills the strip, slightly translucent only in test
        // mode.
        SpriteBatch.Draw(SimpleTexture, Vector2.Zero, null, new Color(new Vector4(XnaTimeBackgroundColor.ToVector3(), TESTMODE ? 0.95f : 1f)), 0, Vector2.Zero, new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
        SpriteBatch.End();

        //Anzeige FPS
        SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, BlendState.AlphaBlend);
        SpriteBatch.DrawString(FontManager.getInstance().StandartTimeFont, statDataSB.ToString(), TIME_ELAPSED_VECTOR, (colidated ? Color.Red : XnaTimeForegroundColor));

        //Anzeige Modus
        SpriteBatch.DrawString(FontManager.getInstance().StandartTimeFont, stateSB.ToString(), TIME_ELAPSED_VECTOR + new Vector2(Width - FontManager.getInstance().StandartTimeFont.MeasureString(stateSB).X - 5, 0), XnaTimeForegroundColor);
        //Anzeige MarkerCounter
        SpriteBatch.DrawString(FontManager.getInstance().StandartTimeFont, debugSB.ToString(), TIME_DURATION_VECTOR, XnaTimeForegroundColor);
        //Anzeige Snaps
        SpriteBatch.DrawString(FontManager.getInstance().StandartTimeFont, stateSB2.ToString(), TIME_DURATION_VECTOR + new Vector2(Width - FontManager.getInstance().StandartTimeFont.MeasureString(stateSB2).X - 5, 0), XnaTimeForegroundColor);

        //Anzeige ViewFilter
        SpriteBatch.DrawString(FontManager.getInstance().StandartTimeFont, viewFiltersSB.ToString(), TIME_DURATION_VECTOR + new Vector2(0, 16), XnaTimeForegroundColor);

        //Anzeige Timecode
        SpriteBatch.DrawString(FontManager.getInstance().StandartTimeFont, timecodeSB.ToString(), TIME_DURATION_VECTOR + new Vector2(0,16) + new Vector2(Width - FontManager.getInstance().StandartTimeFont.MeasureString(timecodeSB).X - 5, 0), XnaTimeForegroundColor);

        SpriteBatch.End();
        #endregion
    }

    /// <summary>
    /// With Control held, the wheel changes the raw zoom by 0.01 per notch; otherwise it scrolls 10
    /// pixels. Shift multiplies either step by 5. Only the sign of Delta counts, and the raw zoom
    /// is rounded to two decimals and kept within 0.01..100.
    /// </summary>
    protected override void OnMouseWheel(MouseEventArgs e) {
        if (Timecode == null) return;
        int sign = Math.Sign(e.Delta);
        float mod = 1f;
        if (PressedKeys.Contains(Keys.ShiftKey)) {
            mod = 5f;
        }
        if (PressedKeys.Contains(Keys.ControlKey)) {
            zoom += sign * 0.01f * mod;
        }
        else {
            scroll = Math.Max(-MaxScroll, Math.Min(0, scroll + sign * 10 * mod));
        }
        zoom = Math.Max(0.01f, Math.Min(100, (float)Math.Round(zoom, 2)));
    }

    /// <summary>
    /// Focus is taken so key shortcuts reach the control, and clicks more than 150 ms after mouse
    /// down are dropped. In the ruler strip right of the header, coordinates become strip-relative
    /// and go to a marker currently in action. The track under the pointer then gets a click with a
    /// track-local point.
    /// </summary>
    protected override void OnMouseClick(MouseEventArgs e) {
        Cursor.Clip = System.Drawing.Rectangle.Empty;

        if (!Focused) Focus();
        if (Timecode == null || new TimeSpan(DateTime.Now.Ticks - _mouseDownTime).TotalMilliseconds > 150) return;

        if (e.Y <= RenderOffset.Y + TimelineHeight && e.X > HeaderWidth) {
            float lastY = e.X - HeaderWidth;
            float offsetY = e.Y - RenderOffset.Y;
            var marker = ScreenToMarker(timecode.Markers.Where(m => m.InAction).ToList(), lastY, offsetY);
            if (marker != null) ((IMouseInteractive)marker).RaiseMouseClick(new Point((int)lastY, (int)offsetY));
            
        }

        base.OnMouseClick(e);

        var res = ScreenToTrack(timecode.Tracks, e.X, e.Y);
        if (res.Value != null) {
            res.Value.RaiseMouseClick(res.Key);
        }
    }

    /// <summary>
    /// Applies the same 150 ms limit and routing as OnMouseClick, for double clicks.
    /// </summary>
    protected override void OnMouseDoubleClick(MouseEventArgs e) {
        Cursor.Clip = System.Drawing.Rectangle.Empty;
        if (Timecode == null || new TimeSpan(DateTime.Now.Ticks - _mouseDownTime).TotalMilliseconds > 150) return;

        if (e.Y <= RenderOffset.Y + TimelineHeight && e.X > HeaderWidth) {
            float lastY = e.X - HeaderWidth;
            float offsetY = e.Y - RenderOffset.Y;
            var marker = ScreenToMarker(timecode.Markers.Where(m => m.InAction).ToList(), lastY, offsetY);
            if (marker != null) ((IMouseInteractive)marker).RaiseMouseDoubleClick(new Point((int)lastY, (int)offsetY));
        }
        base.OnMouseDoubleClick(e);

        var res = ScreenToTrack(timecode.Tracks, e.X, e.Y);
        if (res.Value != null) {
            res.Value.RaiseMouseDoubleClick(res.Key);
        }
    }

    /// <summary>
    /// Completes the preview marker. A span marker needs two ups: the first sets its start and tags
    /// it, the second sets its length from the start, adds a clone and resets the length so the
    /// preview can continue. A plain marker adds a clone at the pointer's tick.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e) {
        _mouseDownTime = 0;
        
        mouseButtonsBackup = e.Button;

        Cursor.Clip = System.Drawing.Rectangle.Empty;
        if (Timecode == null) return;
        if (tmpAddNewMarker != null) {
            if (tmpAddNewMarker is Marker.SpanMarker) {
                if (((Marker.SpanMarker)tmpAddNewMarker).Tag == null) {
                    tmpAddNewMarker.Ticks = Math.Max(0, ScreenToTicks(this, e.X));
                    ((Marker.SpanMarker)tmpAddNewMarker).Tag = "StartIsSet";
                }
                else {
                    ((Marker.SpanMarker)tmpAddNewMarker).Ticks_Span = Math.Max(0, ScreenToTicks(this, e.X) - tmpAddNewMarker.Ticks);
                    ((Marker.SpanMarker)tmpAddNewMarker).Tag = null;
                    Timecode.AddMarkerToTimecode((Marker.SpanMarker)(tmpAddNewMarker as Marker.SpanMarker).Clone());
                    ((Marker.SpanMarker)tmpAddNewMarker).Ticks_Span = 0;
                }
            }
            else {
                tmpAddNewMarker.Ticks = Math.Max(0, ScreenToTicks(this, e.X));
                Timecode.AddMarkerToTimecode(tmpAddNewMarker.Clone());
            }
        }
        if (e.Y <= RenderOffset.Y + TimelineHeight && e.X > HeaderWidth) {
            float lastY = e.X - HeaderWidth;
            float offsetY = e.Y - RenderOffset.Y;
            // A marker in action in the ruler strip takes the event exclusively; base handling and
            // the tracks are skipped.
            var sel = timecode.Markers.Where(c => c.InAction);
            var marker = sel.FirstOrDefault();
            if (marker != null) {
                ((IMouseInteractive)marker).RaiseMouseUp(new Point((int)lastY, (int)offsetY));
                return;
            } else {
                marker = ScreenToMarker(timecode.Markers.Where(m => m.InAction).ToList(), lastY, offsetY);
                if (marker != null) ((IMouseInteractive)marker).RaiseMouseUp(new Point((int)lastY, (int)offsetY));
            }
        } 
        base.OnMouseUp(e);

        var res = ScreenToTrack(timecode.Tracks, e.X, e.Y);
        if (res.Value != null) {
            res.Value.RaiseMouseUp(res.Key);
        }
    }

    /// <summary>
    /// Stamps the time for the click filter. Any marker hit in the ruler strip gets mouse down, and
    /// the track under the pointer gets it as well, since there is no early return.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) {
        _mouseDownTime = DateTime.Now.Ticks;

        mouseButtonsBackup = e.Button;
        if (Timecode == null) return;
        if (e.Y <= RenderOffset.Y + TimelineHeight && e.X > HeaderWidth) {
            float lastY = e.X - HeaderWidth;
            float offsetY = e.Y - RenderOffset.Y;
            var marker = ScreenToMarker(timecode.Markers, lastY, offsetY);
            if (marker != null) {
                ((IMouseInteractive)marker).RaiseMouseDown(new Point((int)lastY, (int)offsetY));
            }
        }
        base.OnMouseDown(e);

        var res = ScreenToTrack(timecode.Tracks, e.X, e.Y);
        if (res.Value != null) {
            res.Value.RaiseMouseDown(res.Key);
        }
    }

    /// <summary>
    /// The preview marker follows the pointer; once a span marker's start is set, only its length
    /// changes.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e) {

        if (Timecode == null) return;
        if (tmpAddNewMarker != null) {
            bool setTicks = true;
            if (tmpAddNewMarker is Marker.SpanMarker) {
                if (((Marker.SpanMarker)tmpAddNewMarker).Tag == "StartIsSet") {
                    
                    ((Marker.SpanMarker)tmpAddNewMarker).Ticks_Span = Math.Max(0, ScreenToTicks(this, e.X) - tmpAddNewMarker.Ticks);
                    setTicks = false;
                }
            }
            if(setTicks) tmpAddNewMarker.Ticks = Math.Max(0, ScreenToTicks(this, e.X));
        }

        if (e.Y <= RenderOffset.Y + TimelineHeight && e.X > HeaderWidth) {
            float lastY = e.X - HeaderWidth;
            float offsetY = e.Y - RenderOffset.Y;
            // A marker in action, such as one being dragged, receives every move in the strip and
            // ends handling.
            var sel = timecode.Markers.Where(c => c.InAction);
            var marker = sel.FirstOrDefault();
            if (marker != null) {
                ((IMouseInteractive)marker).RaiseMouseMove(new Point((int)lastY, (int)offsetY));
                return;

            } else {
                // A marker under the pointer makes hovered tracks receive mouse leave and ends
                // handling, forwarding the move only if it can interact and is not yet in action.
                marker = ScreenToMarker(timecode.Markers, lastY, offsetY);
                if (marker != null) {
                    List<IMouseInteractive> others = timecode.Tracks.OfType<IMouseInteractive>().Where(t => t.MouseOver).ToList();
                    others.Remove((IMouseInteractive)marker);
                    others.ForEach(t => t.RaiseMouseLeave());
                    if (marker.CanInteract) {
                        if (!marker.InAction) {
                            ((IMouseInteractive)marker).RaiseMouseMove(new Point((int)lastY, (int)offsetY));
                            return;
                        }
                    }
                    return;
                }
            }
        }

        base.OnMouseMove(e);
        // Off the markers, the track under the pointer gets the move and other hovered tracks get
        // leave. With no track hit, tracks in action and hovered tracks all get leave.
        var res = ScreenToTrack(timecode.Tracks, e.X, e.Y);
        if (res.Value != null) {
            var res2 = timecode.Tracks.OfType<IMouseInteractive>().Where(t => t.MouseOver).ToList();
            res2.Remove(res.Value);
            res2.ForEach(t => t.RaiseMouseLeave());

            res.Value.RaiseMouseMove(res.Key);
        } else {
            var res2 = timecode.Tracks.Where(c => c.InAction).ToList();

            if (res2 != null) {
                if (res2.Count > 0) {
                    foreach (IMouseInteractive c in res2) c.RaiseMouseLeave();
                }
            }
            timecode.Tracks.OfType<IMouseInteractive>().Where(t => t.MouseOver).ToList().ForEach(t => t.RaiseMouseLeave());
        }
    }

    /// <summary>
    /// Returns the first marker in collection order whose hit area contains a 1x1 box at the point,
    /// or null.
    /// </summary>
    private Marker.Marker ScreenToMarker(ICollection<Marker.Marker> markerCol, float x, float y) {
        foreach (IMouseInteractive marker in markerCol) {
            if (marker.IntersectsWith(new RectangleF(x, y, 1, 1))) {
                return marker as Marker.Marker;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same layout walk as drawing: one separator pixel, then the track. The hit test and
    /// returned point use y relative to the track top and the unchanged control x. Example: offsets
    /// 0 and a first track 50 high start the track at 41, so y = 60 maps to 19. A miss returns a
    /// null track.
    /// </summary>
    private KeyValuePair<Point, IMouseInteractive> ScreenToTrack(ICollection<Tracks.AbstracktTrackBase> tracksCol, float x, float y) {
        float currentY = RenderOffset.Y + TimelineHeight + Scroll;
        foreach (IMouseInteractive track in tracksCol) {
            float tempY = currentY; currentY = tempY + 1;
            if (track.IntersectsWith(new RectangleF(x, y - currentY, 1, 1))) {
                return new KeyValuePair<Point, IMouseInteractive>(new Point((int)x, (int)(y - currentY)), track);
            }
            currentY += ((Tracks.AbstracktTrackBase)track).Height;
        }
        return new KeyValuePair<Point, IMouseInteractive>(Point.Zero, null);
    }

    /// <summary>
    /// Screen coordinates of the left edge of a track's row in the control, or (-10,-10) when the
    /// track is not in the timecode.
    /// </summary>
    internal Point TrackToScreen(Tracks.AbstracktTrackBase track) {
        float currentY = RenderOffset.Y + TimelineHeight + Scroll;
        foreach (IMouseInteractive _track in timecode.Tracks) {
            float tempY = currentY; currentY = tempY + 1;
            if ((object)track == (object)_track) {
                var vector = PointToScreen(new System.Drawing.Point(0, (int)currentY));
                return new Point(vector.X,vector.Y);
            }
            currentY += ((Tracks.AbstracktTrackBase)_track).Height;
        }
        return new Point(-10, -10);
    }

    /// <summary>
    /// Example: x = 268 at Zoom 1 with no scroll is 100 pixels into the landscape, giving
    /// 10,000,000 ticks (1 s). TicksToScreen is the inverse and truncates to whole pixels.
    /// </summary>
    public static long ScreenToTicks(TimecodePlayerView player, int x) {
        return (long)((((double)x - HeaderWidth) * 100000) / player.Zoom + player.ScrolledTicks);
    }

    public static int TicksToScreen(TimecodePlayerView player, long x) {
        return (int)((((double)x - player.ScrolledTicks) / 100000) * player.Zoom) + HeaderWidth;
    }

    protected override void GraphicsDeviceChanged(Microsoft.Xna.Framework.Graphics.GraphicsDevice newGraphicsDevice) {

    }

    #region public
    /// <summary>
    /// Only records the preference; CalculateScroll applies it on the next preparation unless the
    /// auto-follow position lies further right.
    /// </summary>
    public void SetScroll(long ticks) {
        preferedScrolledTicks = ticks;
    }
    #endregion
    #endregion protected

    #endregion Methods
}
}
