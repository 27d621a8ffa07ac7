/*
 * Hosts one shared dockable window that shows a timecode in a TimecodePlayerView control and sends
 * play, stop and pause commands for it to the kernel. ShowPlayer registers the shared instance
 * with the WindowManager if needed, sets SelectedTimecodeID and shows the window. Setting the ID
 * looks up the timecode facade, retitles the window, and hands a Timecode to the view control,
 * reusing one from TimecodePlayerManager when one with that ID exists. The window owns the view
 * control: the constructor creates it, and it is rebuilt whenever it reports irreparable damage,
 * after which the timecode, theme and title are applied again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Themes;
using Lumos.GUI.Facade.Timecode;
using LumosLIB.GUI.Windows;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using System.Linq;
using log4net;
using LumosControls.Controls.ToolStrip;
using LumosControls.Theme;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.XNAViews.TimecodePlayerView;

namespace Lumos.GUI.Windows.TimecodePlayer
{
  [AllowOpen(EAllowOpen.NEVER)]
  public partial class TimecodePlayerWindow : BaseWindow.BaseWindow, IMessageListener, IThemingControl
  {
    private IGUITheme theme;
    /// <summary>
    /// Built when the class is first used, so the constructor runs then. getInstance and ShowPlayer
    /// always work on this same window.
    /// </summary>
    private static readonly TimecodePlayerWindow _instance = new TimecodePlayerWindow();
    /// <summary>
    /// Holds only the raw ID. The facade and the Timecode derived from it are set in the
    /// SelectedTimecodeID setter.
    /// </summary>
    private string selectedTimecodeID;
    /// <summary>
    /// Set true only when every caption below has been translated without an exception.
    /// </summary>
    private bool IsInitTranslated { get; set; }

    /// <summary>
    /// Each caption is looked up by key, with the English text as fallback. If a lookup throws, the
    /// remaining captions keep their designer text and the exception is only logged.
    /// </summary>
    private void TranslateForm()
    { 
      try
      {
        tsbAddTrack.Text = T._p("TimecodePlayerWindow.tsbAddTrack.Text", "Add Track");
        tsbTime.Text = T._p("TimecodePlayerWindow.tsbTime.Text", "Time");
        tsbSound.Text = T._p("TimecodePlayerWindow.tsbSound.Text", "Sound");
        tsbLight.Text = T._p("TimecodePlayerWindow.tsbLight.Text", "Light");
        tsbVideo.Text = T._p("TimecodePlayerWindow.tsbVideo.Text", "Video");
        tsbOthers.Text = T._p("TimecodePlayerWindow.tsbOthers.Text", "Others");
        tsbUp.Text = T._p("TimecodePlayerWindow.tsbUp.Text", "Up");
        tsbDown.Text = T._p("TimecodePlayerWindow.tsbDown.Text", "Down");
        tsbRelease.Text = T._p("TimecodePlayerWindow.tsbRelease.Text", "STOP");
        tsbGoS.Text = T._p("TimecodePlayerWindow.tsbGoS.Text", "GO");
        tsbGo.Text = T._p("TimecodePlayerWindow.tsbGo.Text", "Go");
        tsbGoBack.Text = T._p("TimecodePlayerWindow.tsbGoBack.Text", "Go Back");
        tsbGoTo.Text = T._p("TimecodePlayerWindow.tsbGoTo.Text", "Go To");
        tsbGoNext.Text = T._p("TimecodePlayerWindow.tsbGoNext.Text", "Go Next");
        tsbLoad.Text = T._p("TimecodePlayerWindow.tsbLoad.Text", "Load");
        tsbPause.Text = T._p("TimecodePlayerWindow.tsbPause.Text", "Pause");
        tsbPlayMode.Text = T._p("TimecodePlayerWindow.tsbPlayMode.Text", "Mode");
        tsbPlayModeOnce.Text = T._p("TimecodePlayerWindow.tsbPlayModeOnce.Text", "Once");
        tsbPlayModeLoop.Text = T._p("TimecodePlayerWindow.tsbPlayModeLoop.Text", "Loop");
        tsbPlayModeBounce.Text = T._p("TimecodePlayerWindow.tsbPlayModeBounce.Text", "Bounce");
        tsbPlayModeRandom.Text = T._p("TimecodePlayerWindow.tsbPlayModeRandom.Text", "Random");
        tsbAutoscroll.Text = T._p("TimecodePlayerWindow.tsbAutoscroll.Text", "Autoscroll");

        // setTimecodeOptions later overwrites both with the timecode name once a facade is known.
        Text = T._p("TimecodePlayerWindow.Text", "TimecodePlayer");
        TabText = T._p("TimecodePlayerWindow.TabText", "TimecodePlayer");

        IsInitTranslated = true;
      }
      catch (Exception ex)
      {
        log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
      }
    }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [DefaultValue(null)]
    public IGUITheme Theme 
    { 
      get 
      { 
        return this.theme; 
      } 
      set 
      {
        // Stored before the null check so the damage handler can apply it again to a recreated
        // view control. While no control exists, the value is only kept.
        this.theme = value;
        if (TimecodePlayerViewControl == null)
          return;

        TimecodePlayerViewControl.BackColor = this.theme.XNATimecodePlayerBackColor;
        TimecodePlayerViewControl.ForeColor = this.theme.ForeColor;
        TimecodePlayerViewControl.TimeBackColor = this.theme.XNATimecodePlayerTimeBackColor;
        TimecodePlayerViewControl.TimeForeColor = this.theme.XNATimecodePlayerTimeForeColor;
        TimecodePlayerViewControl.TrackBackColorHeader = this.theme.XNATimecodePlayerTrackBackColorHeader;
        TimecodePlayerViewControl.TrackBackColorHeaderName = this.theme.XNATimecodePlayerTrackBackColorHeaderName;
        TimecodePlayerViewControl.TrackBackColorLandscape = this.theme.XNATimecodePlayerTrackBackColorLandscape;
        TimecodePlayerViewControl.TrackForeColor = this.theme.XNATimecodePlayerTrackForeColor;
      } 
    }

    public static TimecodePlayerWindow getInstance()
    {
      return TimecodePlayerWindow._instance;
    }

    public string SelectedTimecodeID
    {
      get
      {
        return this.selectedTimecodeID;
      }
      set
      {
        // Order matters: the facade lookup must come before setTimecodeOptions, which reads it for
        // the title, and before the Timecode is built, which uses its name.
        this.selectedTimecodeID = value;

        this.SelectedTimecodeFacade = ConnectionManager.getInstance().GuiSession
                                                       .GetTimecodeByID(selectedTimecodeID);
        this.setTimecodeOptions();

        //Check if there is already a Timecode Player Track with this ID
        var existingTimecodePlayer = TimecodePlayerManager.getInstance().Timecodes.FirstOrDefault(t => string.Equals(t.ID, selectedTimecodeID));
        if (existingTimecodePlayer == null)
        {
          //Not existing, creating a new TimecodePlayer Track
          existingTimecodePlayer = new Timecode(selectedTimecodeID, SelectedTimecodeFacade?.Name ?? "");
          this.SelectedTimecode = existingTimecodePlayer;
        }
        else
        {
          this.SelectedTimecode = existingTimecodePlayer;
        }
      }
    }

    public Timecode SelectedTimecode 
    { 
      get 
      {
        // The selection lives on the view control, not in a field, so it is lost when the control
        // is destroyed. The damage handler copies it out first.
        return TimecodePlayerViewControl == null ? null : TimecodePlayerViewControl.Timecode;
      }
      private set
      {
        // Assignments are dropped while no view control exists.
        if (TimecodePlayerViewControl == null) return;
        TimecodePlayerViewControl.Timecode = value;
      }
    }

    /// <summary>
    /// Set only through SelectedTimecodeID. It is null before the first selection or when the
    /// lookup finds nothing.
    /// </summary>
    public ITimecodeFacade SelectedTimecodeFacade { get; private set; }

    #region FormControls

    private IContainer components = null;
    private TimecodePlayerView __timecodePlayerViewControl;
    private LumosControls.Controls.ToolStrip.LumosToolStrip toolStrip1;
    private LumosToolStripSplitButton tsbAddTrack;
    private ToolStripSeparator toolStripSeparator11;
    private LumosToolStripButton tsbRelease;
    private LumosToolStripSplitButton tsbGoS;
    private LumosToolStripMenuItem tsbGo;
    private LumosToolStripMenuItem tsbGoBack;
    private LumosToolStripMenuItem tsbGoTo;
    private LumosToolStripMenuItem tsbGoNext;
    private LumosToolStripMenuItem tsbLoad;
    private LumosToolStripMenuItem tsbPause;
    private LumosToolStripDropDownButton tsbPlayMode;
    private LumosToolStripMenuItem tsbPlayModeOnce;
    private LumosToolStripMenuItem tsbPlayModeLoop;
    private LumosToolStripMenuItem tsbPlayModeBounce;
    private LumosToolStripMenuItem tsbPlayModeRandom;
    private LumosToolStripButton tsbAutoscroll;
    private LumosToolStripMenuItem tsbVideo;
    private LumosToolStripButton tsbUp;
    private LumosToolStripButton tsbDown;
    private LumosToolStripMenuItem tsbTime;
    private LumosToolStripMenuItem tsbSound;
    private LumosToolStripMenuItem tsbLight;
    private LumosToolStripMenuItem tsbOthers;
    private ToolStripContainer toolStripContainer1;

    #endregion

    /// <summary>
    /// Any exception is logged and leaves the window partly built. Because this runs from the
    /// static initializer, an exception that escaped here would surface as a
    /// TypeInitializationException on every later use of the class.
    /// </summary>
    public TimecodePlayerWindow() : base(false)
    {
      try
      {
        this.InitializeComponent();

        this.TranslateForm();
        this.RecreateTimecodePlayerViewControl(true);
        // At construction no facade is set yet, so the designer title stays.
        this.setTimecodeOptions();
      }
      catch (Exception ex)
      {
        log.Error("Error creating instance of TimecodePlayerWindow: {0}", ex, ex.Message);
      }
    }

    /// <summary>
    /// Only DestroyTimecodePlayerViewControl and RecreateTimecodePlayerViewControl write the
    /// backing field.
    /// </summary>
    private TimecodePlayerView TimecodePlayerViewControl
    {
      get { return this.__timecodePlayerViewControl; }
    }

    /// <summary>
    /// The Contains check keeps the shared instance from being added to the WindowManager twice.
    /// Each call replaces the previous selection, so only one timecode is shown at a time.
    /// </summary>
    public static void ShowPlayer(string timecodeID)
    {
      var windowManager = WindowManager.getInstance();
      if ( !windowManager.GuiWindows.Contains(TimecodePlayerWindow.getInstance()) )
        windowManager.AddWindow(TimecodePlayerWindow.getInstance());

      // Set before ShowWindow so the window already shows the new timecode and title when it
      // appears.
      TimecodePlayerWindow.getInstance().SelectedTimecodeID = timecodeID;
      WindowManager.getInstance().ShowWindow(TimecodePlayerWindow.getInstance());
    }

    /// <summary>
    /// This method destroys the old TimecodePlayerViewControl and its rendering thread. 
    /// </summary>
    /// <returns>Returns true if a TimecodePlayerViewControl was destroyed. false will be returned if no TimecodePlayerViewControl was available to destroy.</returns>
    private bool DestroyTimecodePlayerViewControl()
    {
      if (TimecodePlayerViewControl != null)
      {
        bool wellDone = true;

        // Removes the control from the content panel before disposing it, so the panel never holds
        // a disposed child.
        this.toolStripContainer1.ContentPanel.Controls.Clear();

        try
        {
          // Destroys the TimecodePlayerViewControl and its thread. 
          TimecodePlayerViewControl.Dispose();
        }
        catch /* when the TimecodePlayerViewControl and its thread block itself, dispose crashes */
        {
        }
        finally
        {
          // Cleared even when Dispose throws, so a later recreate always builds a fresh control
          // instead of reusing a broken one.
          __timecodePlayerViewControl = null;
        }

        return wellDone;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Returns true only when a new control was constructed and placed in the content panel. It
    /// returns false if the constructor threw, in which case the field stays null.
    /// </summary>
    private bool RecreateTimecodePlayerViewControl(bool showMessageBox)
    {
      // Destroy the TimecodePlayerViewControl. This may fail, but will generally work out fine. 
      var destroyDisplayViewWasOk = this.DestroyTimecodePlayerViewControl();

      // recreate TimecodePlayerViewControl
      try
      {
        this.__timecodePlayerViewControl = new TimecodePlayerView();
        // The handler is attached to each new instance, so every replacement can in turn trigger
        // another recreate.
        this.TimecodePlayerViewControl.ControlIsIrreparablyDamaged += TimecodePlayerViewControl_ControlIsIrreparablyDamaged;
      }
      catch (Exception ex)
      {
        log.Fatal("Could not open TimecodePlayerView {0}: {1}\r\n{2}\r\n{3}\r\n{4}", ex, SelectedTimecodeID, ex.Message, ex.InnerException, ex.StackTrace, ex.Source);
        if(showMessageBox)
          MessageBox.Show(this, "Could not open TimecodePlayerView. See LumosGUI.log for details", "Error opening TimecodePlayerView", MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
      return TimecodePlayerViewControl != null ? this.ConfigureTimecodePlayerViewControl() : false;
    }

    /// <summary>
    /// The timecode must be read before recreating, because the getter reads from the control that
    /// is about to be destroyed. Reassigning Theme through the property, not the field, is what
    /// colours the new control.
    /// </summary>
    private void TimecodePlayerViewControl_ControlIsIrreparablyDamaged(object sender, EventArgs e)
    {
      var timecode = SelectedTimecode;
      RecreateTimecodePlayerViewControl(true);
      SelectedTimecode = timecode;
      // Skipped when no theme was ever set, since the setter reads colours from it.
      if (this.theme != null)
        Theme = this.theme;
      setTimecodeOptions();
    }

    /// <summary> Configures the TimecodePlayerViewControl. </summary>
    private bool ConfigureTimecodePlayerViewControl()
    {
      // Adding the control to the content panel places it below the toolbar. Dock Fill then keeps
      // it sized to the panel as the window resizes.
      this.toolStripContainer1.ContentPanel.Controls.Add(TimecodePlayerViewControl);

      TimecodePlayerViewControl.Dock = DockStyle.Fill;
      // Selecting the control on mouse down gives it keyboard focus.
      TimecodePlayerViewControl.MouseDown += (o, e) => TimecodePlayerViewControl.Select();
      TimecodePlayerViewControl.Size = this.toolStripContainer1.ContentPanel.Size;
      TimecodePlayerViewControl.AllowDrop = true;

      return true;
    }

    private void setTimecodeOptions()
    {
      if ( SelectedTimecodeFacade != null )
      {
        // Title and tab text both take the timecode name. With no facade, the previous title
        // stays.
        Text = TabText = SelectedTimecodeFacade.Name;
      }
    }

    void IMessageListener.onMessage(IMessage message)
    {
    }

    /// <summary>
    /// Wired to both the GO split button and its Go menu item. It sends the selected ID, null
    /// included, to the kernel's playTimecode command.
    /// </summary>
    private void tsbGo_Click(object sender, EventArgs e)
    {
      ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "playTimecode").execute(SelectedTimecodeID);
    }

    /// <summary>
    /// Wired to the STOP button, tsbRelease.
    /// </summary>
    private void tsbStop_Click(object sender, EventArgs e)
    {
      ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel","stopTimecode").execute(SelectedTimecodeID);
    }

    /// <summary>
    /// Wired to the Pause menu item under GO.
    /// </summary>
    private void tsbPause_Click(object sender, EventArgs e)
    {
      ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel","pauseTimecode").execute(SelectedTimecodeID);
    }

    #region Generated Code

    /// <summary>
    ///     Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) { components.Dispose(); }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out the toolbar in the top panel of toolStripContainer1 and hides the other toolbar
    /// panels. The content panel is left empty for ConfigureTimecodePlayerViewControl to fill.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimecodePlayerWindow));
      this.toolStrip1 = new LumosControls.Controls.ToolStrip.LumosToolStrip();
      this.tsbAddTrack = new LumosControls.Controls.ToolStrip.LumosToolStripSplitButton();
      this.tsbTime = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbSound = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbLight = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbVideo = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbOthers = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbUp = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
      this.tsbDown = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
      this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
      this.tsbRelease = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
      this.tsbGoS = new LumosControls.Controls.ToolStrip.LumosToolStripSplitButton();
      this.tsbGo = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbGoBack = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbGoTo = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbGoNext = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbLoad = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbPause = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbPlayMode = new LumosControls.Controls.ToolStrip.LumosToolStripDropDownButton();
      this.tsbPlayModeOnce = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbPlayModeLoop = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbPlayModeBounce = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbPlayModeRandom = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem();
      this.tsbAutoscroll = new LumosControls.Controls.ToolStrip.LumosToolStripButton();
      this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
      this.toolStrip1.SuspendLayout();
      this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
      this.toolStripContainer1.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
      this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAddTrack,
            this.tsbUp,
            this.tsbDown,
            this.toolStripSeparator11,
            this.tsbRelease,
            this.tsbGoS,
            this.tsbPlayMode,
            this.tsbAutoscroll});
      this.toolStrip1.Location = new System.Drawing.Point(3, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(379, 38);
      this.toolStrip1.TabIndex = 2;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // tsbAddTrack
      // 
      this.tsbAddTrack.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbTime,
            this.tsbSound,
            this.tsbLight,
            this.tsbVideo,
            this.tsbOthers});
      this.tsbAddTrack.Image = global::Lumos.GUI.Properties.ResourceImages16.add;
      this.tsbAddTrack.ImageTransparentColor = global::System.Drawing.Color.Magenta;
      this.tsbAddTrack.Name = "tsbAddTrack";
      this.tsbAddTrack.Size = new System.Drawing.Size(76, 35);
      this.tsbAddTrack.Text = "Add Track";
      this.tsbAddTrack.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      // 
      // tsbTime
      // 
      this.tsbTime.Name = "tsbTime";
      this.tsbTime.Size = new System.Drawing.Size(109, 22);
      this.tsbTime.Text = "Time";
      // 
      // tsbSound
      // 
      this.tsbSound.Name = "tsbSound";
      this.tsbSound.Size = new System.Drawing.Size(109, 22);
      this.tsbSound.Text = "Sound";
      // 
      // tsbLight
      // 
      this.tsbLight.Name = "tsbLight";
      this.tsbLight.Size = new System.Drawing.Size(109, 22);
      this.tsbLight.Text = "Light";
      // 
      // tsbVideo
      // 
      this.tsbVideo.Name = "tsbVideo";
      this.tsbVideo.Size = new System.Drawing.Size(109, 22);
      this.tsbVideo.Text = "Video";
      // 
      // tsbOthers
      // 
      this.tsbOthers.Name = "tsbOthers";
      this.tsbOthers.Size = new System.Drawing.Size(109, 22);
      this.tsbOthers.Text = "Others";
      // 
      // tsbUp
      // 
      this.tsbUp.Image = global::Lumos.GUI.Properties.ResourceImages16.arrow_up_blue;
      this.tsbUp.ImageTransparentColor = global::System.Drawing.Color.Magenta;
      this.tsbUp.Name = "tsbUp";
      this.tsbUp.Size = new System.Drawing.Size(26, 35);
      this.tsbUp.Text = "Up";
      this.tsbUp.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      // 
      // tsbDown
      // 
      this.tsbDown.Image = global::Lumos.GUI.Properties.ResourceImages16.arrow_down_blue;
      this.tsbDown.ImageTransparentColor = global::System.Drawing.Color.Magenta;
      this.tsbDown.Name = "tsbDown";
      this.tsbDown.Size = new System.Drawing.Size(42, 35);
      this.tsbDown.Text = "Down";
      this.tsbDown.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      // 
      // toolStripSeparator11
      // 
      this.toolStripSeparator11.Name = "toolStripSeparator11";
      this.toolStripSeparator11.Size = new System.Drawing.Size(6, 38);
      // 
      // tsbRelease
      // 
      this.tsbRelease.AutoToolTip = false;
      this.tsbRelease.Image = global::Lumos.GUI.Properties.ResourceImages16.bullet_square_blue;
      this.tsbRelease.ImageTransparentColor = global::System.Drawing.Color.Magenta;
      this.tsbRelease.Name = "tsbRelease";
      this.tsbRelease.Size = new System.Drawing.Size(39, 35);
      this.tsbRelease.Text = "STOP";
      this.tsbRelease.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.tsbRelease.Click += new System.EventHandler(this.tsbStop_Click);
      // 
      // tsbGoS
      // 
      this.tsbGoS.AutoToolTip = false;
      this.tsbGoS.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbGo,
            this.tsbGoBack,
            this.tsbGoTo,
            this.tsbGoNext,
            this.tsbLoad,
            this.tsbPause});
      this.tsbGoS.Image = global::Lumos.GUI.Properties.ResourceImages16.redo;
      this.tsbGoS.ImageTransparentColor = global::System.Drawing.Color.Magenta;
      this.tsbGoS.Name = "tsbGoS";
      this.tsbGoS.Size = new System.Drawing.Size(40, 35);
      this.tsbGoS.Text = "GO";
      this.tsbGoS.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.tsbGoS.Click += new System.EventHandler(this.tsbGo_Click);
      // 
      // tsbGo
      // 
      this.tsbGo.Name = "tsbGo";
      this.tsbGo.Size = new System.Drawing.Size(152, 22);
      this.tsbGo.Text = "Go";
      this.tsbGo.Click += new System.EventHandler(this.tsbGo_Click);
      // 
      // tsbGoBack
      // 
      this.tsbGoBack.Name = "tsbGoBack";
      this.tsbGoBack.Size = new System.Drawing.Size(152, 22);
      this.tsbGoBack.Text = "Go Back";
      // 
      // tsbGoTo
      // 
      this.tsbGoTo.Name = "tsbGoTo";
      this.tsbGoTo.Size = new System.Drawing.Size(152, 22);
      this.tsbGoTo.Text = "Go To";
      // 
      // tsbGoNext
      // 
      this.tsbGoNext.Name = "tsbGoNext";
      this.tsbGoNext.Size = new System.Drawing.Size(152, 22);
      this.tsbGoNext.Text = "Go Next";
      // 
      // tsbLoad
      // 
      this.tsbLoad.Name = "tsbLoad";
      this.tsbLoad.Size = new System.Drawing.Size(152, 22);
      this.tsbLoad.Text = "Load";
      // 
      // tsbPause
      // 
      this.tsbPause.Name = "tsbPause";
      this.tsbPause.Size = new System.Drawing.Size(152, 22);
      this.tsbPause.Text = "Pause";
      this.tsbPause.Click += new System.EventHandler(this.tsbPause_Click);
      // 
      // tsbPlayMode
      // 
      this.tsbPlayMode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbPlayModeOnce,
            this.tsbPlayModeLoop,
            this.tsbPlayModeBounce,
            this.tsbPlayModeRandom});
      this.tsbPlayMode.Image = global::Lumos.GUI.Properties.ResourceImages16.arrow_right_blue;
      this.tsbPlayMode.ImageTransparentColor = global::System.Drawing.Color.Magenta;
      this.tsbPlayMode.Name = "tsbPlayMode";
      this.tsbPlayMode.Size = new System.Drawing.Size(51, 35);
      this.tsbPlayMode.Text = "Mode";
      this.tsbPlayMode.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.tsbPlayMode.ToolTipText = "Playmode: Once";
      // 
      // tsbPlayModeOnce
      // 
      this.tsbPlayModeOnce.CheckOnClick = true;
      this.tsbPlayModeOnce.Image = global::Lumos.GUI.Properties.ResourceImages16.arrow_right_blue;
      this.tsbPlayModeOnce.Name = "tsbPlayModeOnce";
      this.tsbPlayModeOnce.Size = new System.Drawing.Size(152, 22);
      this.tsbPlayModeOnce.Text = "Once";
      // 
      // tsbPlayModeLoop
      // 
      this.tsbPlayModeLoop.CheckOnClick = true;
      this.tsbPlayModeLoop.Image = global::Lumos.GUI.Properties.ResourceImages16.refresh;
      this.tsbPlayModeLoop.Name = "tsbPlayModeLoop";
      this.tsbPlayModeLoop.Size = new System.Drawing.Size(152, 22);
      this.tsbPlayModeLoop.Text = "Loop";
      // 
      // tsbPlayModeBounce
      // 
      this.tsbPlayModeBounce.CheckOnClick = true;
      this.tsbPlayModeBounce.Image = global::Lumos.GUI.Properties.ResourceImages16.sort_left_right;
      this.tsbPlayModeBounce.Name = "tsbPlayModeBounce";
      this.tsbPlayModeBounce.Size = new System.Drawing.Size(152, 22);
      this.tsbPlayModeBounce.Text = "Bounce";
      // 
      // tsbPlayModeRandom
      // 
      this.tsbPlayModeRandom.CheckOnClick = true;
      this.tsbPlayModeRandom.Name = "tsbPlayModeRandom";
      this.tsbPlayModeRandom.Size = new System.Drawing.Size(152, 22);
      this.tsbPlayModeRandom.Text = "Random";
      // 
      // tsbAutoscroll
      // 
      this.tsbAutoscroll.AutoToolTip = false;
      this.tsbAutoscroll.CheckOnClick = true;
      this.tsbAutoscroll.Image = global::Lumos.GUI.Properties.ResourceImages16.arrow_down_blue;
      this.tsbAutoscroll.ImageTransparentColor = global::System.Drawing.Color.Magenta;
      this.tsbAutoscroll.Name = "tsbAutoscroll";
      this.tsbAutoscroll.Size = new System.Drawing.Size(65, 35);
      this.tsbAutoscroll.Text = "Autoscroll";
      this.tsbAutoscroll.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
      // 
      // toolStripContainer1
      // 
      // 
      // toolStripContainer1.BottomToolStripPanel
      // 
      this.toolStripContainer1.BottomToolStripPanelVisible = false;
      // 
      // toolStripContainer1.ContentPanel
      // 
      this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(625, 337);
      this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      // 
      // toolStripContainer1.LeftToolStripPanel
      // 
      this.toolStripContainer1.LeftToolStripPanelVisible = false;
      this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
      this.toolStripContainer1.Name = "toolStripContainer1";
      // 
      // toolStripContainer1.RightToolStripPanel
      // 
      this.toolStripContainer1.RightToolStripPanelVisible = false;
      this.toolStripContainer1.Size = new System.Drawing.Size(625, 375);
      this.toolStripContainer1.TabIndex = 3;
      this.toolStripContainer1.Text = "toolStripContainer1";
      // 
      // toolStripContainer1.TopToolStripPanel
      // 
      this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
      // 
      // TimecodePlayerWindow
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.ClientSize = new System.Drawing.Size(625, 375);
      this.Controls.Add(this.toolStripContainer1);
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Location = new System.Drawing.Point(0, 0);
      this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
      this.MenuIconKey = "history";
      this.Name = "TimecodePlayerWindow";
      this.TabText = "TimecodePlayer";
      this.Text = "TimecodePlayer";
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
      this.toolStripContainer1.TopToolStripPanel.PerformLayout();
      this.toolStripContainer1.ResumeLayout(false);
      this.toolStripContainer1.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
