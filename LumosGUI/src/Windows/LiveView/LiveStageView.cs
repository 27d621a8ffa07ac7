/*
 * Runs one stage-view window. It wraps a rendering control that draws an icon for each device,
 * extra beam and device group listed in a LiveViewMetadata, and keeps those icons in step with the
 * metadata, the GUI session and the kernel. The metadata constructor builds the control,
 * subscribes to metadata and power events and applies the view settings; OnShown then creates the
 * icons, which are indexed in the ID-keyed dictionaries the rest of the class consults. Property
 * value messages are routed through the property-bag map to icon setters. Selection changes in the
 * control are debounced by a timer and sent to the kernel as a new selected group. When the
 * graphics device breaks or the machine resumes from sleep, positions are written back to the
 * facades, the control is rebuilt and the icons are recreated from the metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using log4net;
using log4net.Repository.Hierarchy;
using LumosLIB.GUI.Windows.LiveView;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using LumosLIB.XNA;
using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.Scene.Preset;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Scene.Preset;
using org.symefen.lumos.XNAViews;
using org.symefen.lumos.XNAViews.StageView;

namespace Lumos.GUI.Windows.LiveView {

	/// <summary>
	/// The class also implements IMessageListener, so the connection manager can push
	/// PropertyValueChangeMessage instances to onMessage once listen(true) has registered this
	/// window.
	/// </summary>
	[AllowOpen(EAllowOpen.WHEN_CONNECTED)]
	public class LiveStageView : BaseWindow.BaseWindow, IMessageListener {

	    /// <summary>
	    /// Backing field of LiveViewControl. It is null before the first successful creation, after
	    /// DestroyLiveViewControl or a system suspend, and after Dispose, which is why nearly every
	    /// method checks LiveViewControl before using it.
	    /// </summary>
	    private org.symefen.lumos.XNAViews.StageView.StageView __liveViewControl;

		private readonly LiveViewMetadata _meta;

		private ContextMenuStrip menuLV;
		private ContextMenuStrip menuIcon;

		private const float RefreshRate = 44.1f;

		/// <summary>
		/// Matches the first run of decimal digits in a name. SortByName uses it to order names
		/// such as "Par 9" and "Par 10" numerically (9 before 10) instead of ordinally, but only
		/// when the digit runs start at the same index in both names.
		/// </summary>
		private static readonly Regex numberRegex = new Regex("[0-9]+");

		/// <summary>
		/// used to improved effiency, with the Selection Timer
		/// </summary>
		private static readonly bool USE_SELECTION_TIMER = true;

		// copy/paste group values:
		private static Pair<String, String> SelectedGroupID = null;

		/// <summary>
		/// Bag to temporary save the icon and type depending on the 
		/// devicePropertiy
		/// </summary>
		private class PropertyBag {
			/// <summary>
			/// matching icon
			/// </summary>
			public IDeviceOrBeamIconFacade Icon;
			/// <summary>
			/// type of the property
			/// </summary>
			public org.symefen.lumos.Kernel.DeviceProperties.EPropertyType type;
			/// <summary>
			/// deviceID of the device which has the property
			/// </summary>
			public string DeviceID;
			/// <summary>
			/// ID of the matching property
			/// </summary>
			public string PropertyID;
		}

		/// <summary>
		/// Carries the state of one drop from _liveViewControl_DragDrop to
		/// handleCmsDragDropItemEvent through cmsDragDrop.Tag. Attachable or Preset is filled
		/// depending on the dropped data, and DeviceID or GroupID names the target; the click
		/// handler uses DeviceID when it is set and otherwise GroupID.
		/// </summary>
		private class DragDropBag {
			/// <summary>
			/// An ATTACHABLE Kernel Metadata Object, containing Overwrites
			/// </summary>
			public AttachableMetadata Attachable;
			/// <summary>
			/// An PRESET Kernel Metadata Object
			/// </summary>
			public PresetMetadata Preset;
			/// <summary>
			/// EPresetType permantent OR temporary
			/// </summary>
			public EPresetType Type;
			/// <summary>
			/// DeviceID on which the PRESET, ... should be placed
			/// </summary>
			public string DeviceID;
			/// <summary>
			/// GroupID on which the PRESET, ... should be placed
			/// </summary>
			public string GroupID;
		}

		/// <summary>
		/// Containing the DeviceIcons of this LiveView. Dictionary containsKey(FQN)
		/// </summary>
		private readonly Dictionary<String, DeviceIconFacade> _fixture_icon_mapping = new Dictionary<string, DeviceIconFacade>(20);

		/// <summary>
		/// Containing the BeamIcons of this LiveView. Dictionary containsKey(FQN)
		/// </summary>
		private readonly Dictionary<String, BeamIconFacade> _fixtureBeam_icon_mapping = new Dictionary<string, BeamIconFacade>(20);

		/// <summary>
		/// Containing the GroupIcons of this LiveView. Dictionary containsKey(FQN)
		/// </summary>
		private readonly Dictionary<String, GroupIconFacade> _group_icon_mapping = new Dictionary<string, GroupIconFacade>(20);

		/// <summary>
		/// Mapping of PropertyID -> PropertyBag. Dictionary containsKey(_propertyID).
		/// </summary>
		private readonly Dictionary<String, PropertyBag> _property_bag_mapping = new Dictionary<string, PropertyBag>(20);

		/// <summary>
		/// Saves the last values of the selectionTimer
		/// </summary>
		private string[] selectionTimerBuffer = new string[0];

		/// <summary>
		/// used to select all devices or groups
		/// </summary>
		private bool selectDevicesOnControlA = true;

		/// <summary>
		/// Used to check, if the icon was double clicked
		/// </summary>
		private IIcon lastClicked = null;

		/// <summary>
		/// Index value of the last visited group - used together with alt-key to select groups
		/// </summary>
		private int lastGroupIndex = 0;

		#region Designer fields

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Debounce timer, 500 ms in InitializeComponent. onSelectionChanged restarts it, and
		/// selectionTimer_Tick sends the buffered selection to the kernel once no mouse button is
		/// held down.
		/// </summary>
		private System.Windows.Forms.Timer selectionTimer;
		/// <summary>
		/// Its ContentPanel hosts the stage-view control and its top panel hosts the action
		/// toolbar. The control is resized to the content panel whenever the panel resizes.
		/// </summary>
		private ToolStripContainer toolStripContainer1;
		/// <summary>
		/// Rebuilt on every accepted drop; its Tag holds the DragDropBag that
		/// handleCmsDragDropItemEvent reads back when an item is clicked.
		/// </summary>
		private ContextMenuStrip cmsDragDrop;
	    /// <summary>
	    /// Counts consecutive failed rebuilds in resetTimer_Tick. A success resets it to 0; at 5
	    /// the timer is stopped and an error is logged.
	    /// </summary>
	    private int recreateFailures = 0;
	    /// <summary>
	    /// Timer with a 1000 ms interval that drives deferred rebuilds of the control. Each tick is
	    /// either a cooldown step or one rebuild attempt.
	    /// </summary>
	    private System.Windows.Forms.Timer resetTimer;
	    /// <summary>
	    /// -1 while the system is suspended, so resetTimer_Tick does nothing. Resume sets it to 5,
	    /// so the first five ticks only count down, which is about five seconds at the 1000 ms
	    /// interval. Only at 0 may a tick rebuild the control.
	    /// </summary>
	    private int suspendSleep = 0;

        #endregion


        /// <summary>
        /// Becomes true once TranslateForm has set both titles without an exception; it stays false
        /// if translation threw.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Translates the window itself
        /// </summary>
        private void TranslateForm()
        {
            // A translation failure is only logged as a warning. Text and TabText then keep the
            // designer default "Stage View", and the window still opens.
            try
            {
                Text = T._p("LiveStageView.Text", "Stage View");
                TabText = T._p("LiveStageView.TabText", "Stage View");

                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }


		#region Public events
		/// <summary>
		/// Invoked when the selected device group has been changed.
		/// </summary>
		public event EventHandler SelectedDeviceGroupChanged;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LiveStageView"/> class.
		/// </summary>
		public LiveStageView()
			: base(false) {
			// InitializeComponent must run first: it creates the timers, toolStripContainer1 and
			// cmsDragDrop, which the metadata constructor and RecreateLiveViewControl use
			// immediately.
			InitializeComponent();

            TranslateForm();
            // Subscribes only when already connected. Otherwise connectionEstablished adds the
            // handler later, removing it first so it is never attached twice.
            if (ConnectionManager.getInstance().Connected) {
				var session = ConnectionManager.getInstance().GuiSession;
				session.SelectedDeviceGroupChanged += onSelectedDeviceGroupChangedByOtherSource;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LiveStageView"/> class.
		/// </summary>
		/// <param name="liveViewId">LiveView id.</param>
		public LiveStageView(String liveViewId)
			: this(LiveViewManager.getInstance().CreateLiveView(liveViewId))
        {
			// Registration with the manager happens only after the whole metadata constructor has
			// run, so the control, the handlers and the options are already set up when the
			// manager sees this window.
			LiveViewManager.getInstance().RegisterLiveViewScreen(this);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LiveStageView"/> class.
		/// </summary>
		/// <param name="meta">Meta.</param>
		public LiveStageView(LiveViewMetadata meta)
			: this() {
			// _meta must be assigned before RecreateLiveViewControl, because its fatal log,
			// setMetaOptions and the toolbar lookup all read Metadata.
			_meta = meta;
			// On dispose, LiveStageView_Disposed detaches the power handler and runs
			// connectionClosing, which stops listening and clears the icons.
			Disposed += LiveStageView_Disposed;

			// First creation of the control. On failure a message box is shown and the window
			// continues with LiveViewControl null, so the setters below that touch the control do
			// nothing.
			RecreateLiveViewControl(showMessageBox: true);
			// The context menus must be fetched before any right-click can reach LiveView_Click,
			// which shows them.
			initializeActionContainer();

			#region Register manager for IconImages
			// TextureManager and StatusOverlayManager are process-wide singletons, so every stage
			// view registers the same 128-pixel image resources and status images with them.
			TextureManager tm = TextureManager.getInstance();
			tm.AddSystemResourceManagers(new[] {
				Properties.ResourceImages128.ResourceManager
			});
			LoadStatusIcons();

			// A suspend destroys the control and a resume schedules a rebuild through resetTimer.
			// The handler is removed again in LiveStageView_Disposed, because a static system
			// event would otherwise keep this window referenced.
			Microsoft.Win32.SystemEvents.PowerModeChanged +=
					new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
			#endregion

			#region register MetaData EventHandler

			// The window title follows renames of the metadata; a.Data carries the new name.
			meta.NameChanged += (s, a) => { Text = TabText = a.Data.ToString(); };

			// Adding or removing a device in the metadata also attaches or detaches the alias
			// handlers of that device's metadata before the icon is created or removed.
			meta.DeviceAdded += Meta_DeviceAdded;
			meta.DeviceRemoved += Meta_DeviceRemoved;

			// Detaching before attaching leaves exactly one subscription per device metadata, even
			// if the same objects were wired earlier.
			foreach (LiveViewDeviceMetadata dm in meta.Devices) {
				dm.AliasAdded -= Device_AliasAdded;
				dm.AliasAdded += Device_AliasAdded;
				dm.AliasRemoved -= Device_AliasRemoved;
				dm.AliasRemoved += Device_AliasRemoved;
			}

			// Group changes arrive with a LiveViewDeviceGroupMetadata in Data. addGroup returns an
			// existing icon for a known ID and throws NotExistingException for a group the session
			// does not know.
			meta.DeviceGroupAdded += (s, a) => { addGroup(((LiveViewDeviceGroupMetadata)a.Data).DeviceGroupID); };
			meta.DeviceGroupRemoved += (s, a) => { removeGroup(((LiveViewDeviceGroupMetadata)a.Data).DeviceGroupID); };

			// Each metadata setting change is forwarded to its setter. setMetaOptions calls the
			// same setters together after every rebuild of the control.
			meta.BackgroundChanged += (s, a) => { setBackground(a.Data as string); };
			meta.BackgroundLayoutChanged += (s, a) => { setBackgroundLayout((ImageLayout)a.Data); };
			meta.OptionsChanged += (s, a) => { setOptions((LiveViewMetadata)s, (ELiveViewOptions)a.Data); };
			meta.GridSpaceChanged += (s, a) => { setGridSpace((LiveViewMetadata)s); };
			meta.BeamDisplayTypeChanged += (s, a) => { setBeamDisplayType((LiveViewMetadata)s); };
			meta.ColorChanged += (s, a) => { setColors((LiveViewMetadata)s); };

			#endregion

			#region set MetaData options

			// Applies the name, background, layout, options, colors, grid spacing and beam display
			// type from the metadata to the freshly created control.
			setMetaOptions();

			#endregion

			// The action manager provides the toolbar per LiveViewID. Its Tag is set to this
			// window only if it has none yet, and it is docked in the top panel, whose visibility
			// setOptions controls through SHOW_TOOLBAR.
			var toolbar = (ToolStrip)Actions.GuiActionManager.getInstance().getActionContainerProviderContainer(LiveViewManager.getInstance(), Metadata.LiveViewID);
			if (toolbar != null) {
				if (toolbar.Tag == null) toolbar.Tag = this;
				// Errors while docking or refreshing the toolbar are only logged, so the window
				// opens without a working toolbar instead of failing.
				try {
					toolStripContainer1.TopToolStripPanel.Controls.Add(toolbar);
					Actions.GuiActionManager.getInstance().tryRefreshActionContainer(Metadata.LiveViewID, GuiActions.ERefreshFlags.ALL);
				} catch (Exception ex) {
					log.Error("Error when adding ToolStrip to LiveView: {0}", ex, ex.Message);
				}
			}
		}

		/// <summary>
		/// Alias events are wired before addDevice creates the icon, so aliases added later reach
		/// Device_AliasAdded; aliases that already exist are drawn by addDevice itself.
		/// </summary>
		private void Meta_DeviceAdded(object sender, LiveViewMetadataEventArgs e) {
			var dM = (LiveViewDeviceMetadata)e.Data;
			dM.AliasAdded += Device_AliasAdded;
			dM.AliasRemoved += Device_AliasRemoved;
			addDevice(dM);
		}

		/// <summary>
		/// Unhooks the alias handlers, then removeDevice drops the icon, the device's property bags
		/// and its stored position for this view.
		/// </summary>
		private void Meta_DeviceRemoved(object sender, LiveViewMetadataEventArgs e) {
			var dM = (LiveViewDeviceMetadata)e.Data;
			dM.AliasAdded -= Device_AliasAdded;
			dM.AliasRemoved -= Device_AliasRemoved;
			removeDevice(dM.DeviceID);
		}

		/// <summary>
		/// This Method will be called before the programme is shown to 
		/// create the liveview
		/// </summary>
		/// <param name="e">event</param>
		protected override void OnShown(EventArgs e) {
			// Icons are created only once the window is shown, not in the constructor. addDevice
			// and addGroup return existing facades, so calling this more than once does not
			// duplicate icons.
			base.OnShown(e);
			createAllDevicesAndGroups();
		}

		#endregion

		#region Properties

		private org.symefen.lumos.XNAViews.StageView.StageView LiveViewControl {
			get { return __liveViewControl; }
			set { __liveViewControl = value; }
		}

		/// <summary>
		/// Stores the coordinates where the LV-Context-Menu was oppened.
		/// </summary>
		public Point? LastLvContextLocation { get; private set; }

		/// <summary>
		/// Stores the coordinates where the Icon-Context-Menu was oppened.
		/// </summary>
		public Point? LastItemContextLocation { get; private set; }

		/// <summary>
		/// Registers one overlay image per status type in the shared StatusOverlayManager, keyed by
		/// the given name.
		/// </summary>
		private void LoadStatusIcons() {
			StatusOverlayManager som = StatusOverlayManager.getInstance();
			som.AddStatusIcon(StatusOverlayIcon.StatusIconType.Disabled, "IconDisabled", Properties.ResourceImages128.sign_forbidden);
			som.AddStatusIcon(StatusOverlayIcon.StatusIconType.Warning, "IconWarning", Properties.ResourceImages128.sign_warning);
			som.AddStatusIcon(StatusOverlayIcon.StatusIconType.EraseLamp, "IconEraseLamp", Properties.ResourceImages128.lightbulb);
			som.AddStatusIcon(StatusOverlayIcon.StatusIconType.StartLamp, "IconStartLamp", Properties.ResourceImages128.lightbulb_on);
			som.AddStatusIcon(StatusOverlayIcon.StatusIconType.Reset, "IconReset", Properties.ResourceImages128.recycle);
		}

		/// <summary>
		/// Returns true only when a control existed and was removed. Exceptions from Dispose are
		/// swallowed so that tearing down a broken graphics device still empties the panel and
		/// nulls the field.
		/// </summary>
		private bool DestroyLiveViewControl() {
			if (LiveViewControl != null) {
				bool returnValue = true;
				toolStripContainer1.ContentPanel.Controls.Clear();
				try { LiveViewControl.Dispose(); } catch {}
				LiveViewControl = null;
				return returnValue;
			}
			return false;
		}

		/// <summary>
		/// Creates the LiveView Control in the main form. If already existing it will be destroyed.
		/// </summary>
		/// <param name="showMessageBox"></param>
		/// <returns>true if it was successful</returns>
		private bool RecreateLiveViewControl(bool showMessageBox) {
			bool returnValue;
			// An existing control is kept, and false is returned, unless its GraphicsDevice is
			// null, disposed or throws when queried. A false result therefore means either
			// "healthy, nothing done" or "creation failed", and resetTimer_Tick counts any false
			// as a failed attempt.
			if (LiveViewControl != null) {
                bool liveViewControlBroken = false;
				// now check if lvcontrol is broken
				try {
                    if (LiveViewControl.GraphicsDevice == null)
                    {
		                    liveViewControlBroken = true;
	                    }
                    else if (LiveViewControl.GraphicsDevice.IsDisposed)
                    {

		                    liveViewControlBroken = true;
	                }
                } catch (Exception) {
					// cannot say something about, leads to irreparable circumstances, so destroy it
					liveViewControlBroken = true;
				}

				// now check, if no problems...
                if (liveViewControlBroken == false) {
					return false;
				}
			}

			// and now destroy if broken / existing
			returnValue = DestroyLiveViewControl();

			// write parameters into devices (old liveview control has to write them!)
			WritePositionsFacadeParameters();
			// Positions are saved from the old icons (above) before the maps are cleared. The new
			// control starts empty, and callers run setMetaOptions and createAllDevicesAndGroups
			// afterwards to fill it again.
			_fixture_icon_mapping.Clear();
			_fixtureBeam_icon_mapping.Clear();
			_group_icon_mapping.Clear();
			_property_bag_mapping.Clear();

			// now recreate
			try
			{
				// Constructing the control can throw, for example when no graphics device can be
				// created. The error is logged as fatal with the LiveViewID, and LiveViewControl
				// stays null.
				LiveViewControl = new org.symefen.lumos.XNAViews.StageView.StageView();
			} catch (Exception ex) {
				log.Fatal("Could not open Stage View {0}: {1}\r\n{2}\r\n{3}\r\n{4}", ex, Metadata.LiveViewID, ex.Message, ex.InnerException, ex.StackTrace, ex.Source);
				if (showMessageBox)
					System.Windows.Forms.MessageBox.Show(this, T._("Could not open Stage View. See LumosGUI.log for details"), 
										T._("Error opening Stage View"), 
										MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}

			// setup again...
			if (LiveViewControl != null) {
				// The control is placed in the content panel, then sized and wired to this
				// window's handlers.
				toolStripContainer1.ContentPanel.Controls.Add(LiveViewControl);

				// SelectionChanged feeds onSelectionChanged, which buffers the selected IDs and
				// restarts selectionTimer.
				LiveViewControl.SelectionChanged -= onSelectionChanged;
				LiveViewControl.SelectionChanged += onSelectionChanged;

				//---------------------
				// DoubleClick-Event
				//---------------------
				LiveViewControl.IconClicked -= onIconClicked;
				// IconClicked records the last clicked icon; a second click on it with Shift
				// selects every device of the same model.
				LiveViewControl.IconClicked += onIconClicked;
				//---------------------
				// Alt-Key-Group-Select and Shift-Alt-Device-Group-Select-Event
				//---------------------
				LiveViewControl.IconSelecting -= onIconSelecting;
				// IconSelecting lets a repeated click with Shift or Alt cancel the normal
				// selection and replace it with a same-model selection or with group cycling.
				LiveViewControl.IconSelecting += onIconSelecting;

				// when clicked on liveview, focus
				LiveViewControl.MouseDown += (o, e) => LiveViewControl.Select();

				// Sized once here; later resizes arrive through
				// toolStripContainer1_ContentPanel_Resize.
				LiveViewControl.Size = toolStripContainer1.ContentPanel.Size;
				// Ctrl+A, Ctrl+C and Ctrl+V work only while the control has focus, which the
				// MouseDown handler above gives it on any click.
				LiveViewControl.KeyDown += LiveStageView_KeyDown;

				// drag'n'drop attachables
				LiveViewControl.AllowDrop = true;
				// DragOver only sets the cursor effect after asking the kernel; DragDrop asks
				// again and opens the property menu.
				LiveViewControl.DragOver += _liveViewControl_DragOver;
				LiveViewControl.DragDrop += _liveViewControl_DragDrop;
				// when clicked onto something
				LiveViewControl.MouseClick -= LiveView_Click;
				// Right clicks open either the icon menu or the view menu, depending on what was
				// clicked.
				LiveViewControl.MouseClick += LiveView_Click;
				// double clicked on liveview
				LiveViewControl.DoubleClick -= LiveViewControl_DoubleClick;
				LiveViewControl.DoubleClick += LiveViewControl_DoubleClick;

				LiveViewControl.LockMoveChanged -= LiveViewControl_LockMoveChanged;
				// Keeps the LOCK_MOVEMENT option in the metadata in step with the control's lock
				// state.
				LiveViewControl.LockMoveChanged += LiveViewControl_LockMoveChanged;

				// Raised by the control when it cannot continue. The handler rebuilds it at once
				// and shows a message box if that fails.
				LiveViewControl.ControlIsIrreparablyDamaged += LiveViewControl_ControlIsIrreparablyDamaged;

                returnValue = true;

			} else {
				returnValue = false;
			}

			return returnValue;
		}


		/// <summary>
		/// Mirrors the control's lock flag into the metadata, so the lock is stored with the view.
		/// </summary>
		private void LiveViewControl_LockMoveChanged(object sender, EventArgs e) {
			if (LiveViewControl.LockMove)
				Metadata.SetOption(ELiveViewOptions.LOCK_MOVEMENT);
			else
				Metadata.ClearOption(ELiveViewOptions.LOCK_MOVEMENT);
		}

		/// <summary>
		/// The order matters: rebuild first, then reapply the metadata settings, then recreate
		/// every icon, because both later steps need the new control.
		/// </summary>
		void LiveViewControl_ControlIsIrreparablyDamaged(object sender, EventArgs e) {
			RecreateLiveViewControl(showMessageBox: true);
			setMetaOptions();
			createAllDevicesAndGroups();
		}

		/// <summary>
		/// Also resets Text and TabText to the metadata name, replacing the translated title set by
		/// TranslateForm.
		/// </summary>
		private void setMetaOptions() {
			Text = TabText = Metadata.Name;
			setBackground(Metadata.Background);
			setBackgroundLayout(Metadata.BackgroundLayout);
			setOptions(Metadata, Metadata.Options);
			setColors(Metadata);
			setGridSpace(Metadata);
			setBeamDisplayType(Metadata);
		}

		/// <summary>
		/// Devices first, then groups; each call adds only IDs that have no icon yet. An unknown
		/// device is logged and skipped inside addDevice, while an unknown group throws out of
		/// addGroup and ends the loop.
		/// </summary>
		private void createAllDevicesAndGroups() {
			foreach (LiveViewDeviceMetadata dm in Metadata.Devices) {
				addDevice(dm);
			}
			foreach (LiveViewDeviceGroupMetadata dgm in Metadata.DeviceGroups) {
				addGroup(dgm.DeviceGroupID);
			}
		}

		void _liveViewControl_LiveViewResetException(object sender, EventArgs e) {
			resetTimer.Enabled = true; // schedule reset for later (this will end-up in a re-entrancy if handled away by this event)
		}

		/// <summary>
		/// On Suspend: stop receiving property messages, stop the timer, drop the control and
		/// freeze the timer logic with suspendSleep -1. On Resume: start listening again if visible
		/// and restart resetTimer, which will rebuild because the control is now null. Other power
		/// modes are ignored.
		/// </summary>
		void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e) {
			switch (e.Mode) {
				case Microsoft.Win32.PowerModes.Suspend:
					listen(false);
					resetTimer.Enabled = false;
					DestroyLiveViewControl();
					suspendSleep = -1; // suspend, resume no tick
					break;
				case Microsoft.Win32.PowerModes.Resume:
					suspendSleep = 5; // cooldown for environment (500 * 5)
					if (Visible) // already visible?
						listen(true);
					resetTimer.Enabled = true; // reload graphic due to screen brightness change
					break;
			}
		}

		/// <summary>
		/// Does nothing while hidden, so a rebuild waits until the window is visible again. Example
		/// after a resume: suspendSleep 5 counts down to 0 over five ticks, and the sixth tick
		/// calls RecreateLiveViewControl. Five failed attempts in a row stop the timer.
		/// </summary>
		private void resetTimer_Tick(object sender, EventArgs e) {
			if (!Visible) return; // do not use liveviewcontrol unless
			if (suspendSleep < 0) return;
			if (suspendSleep > 0) {
				suspendSleep--;
			} else if (recreateFailures < 5) {
				if (RecreateLiveViewControl(showMessageBox: false)) {
					recreateFailures = 0;
					// succeeded
					setMetaOptions();
					createAllDevicesAndGroups();
					resetTimer.Enabled = false;
				} else {
					recreateFailures++;
					// try again next time
				}
				if (recreateFailures >= 5) {
					log.Error("Error when recreating LiveView Control in LV: {0}", Metadata.Name);
					resetTimer.Enabled = false;
				}
			}
		}

		/// <summary>
		/// e.X and e.Y are screen coordinates, hence clientCoordinates false. A drop is allowed
		/// only over a device or group icon, and only when the kernel's can-attach command returns
		/// a non-empty set of property IDs. A NotConnectedException leaves willAccept false.
		/// </summary>
		void _liveViewControl_DragOver(object sender, DragEventArgs e) {
			IDeviceFacade device = null;
		    IDeviceGroupFacade group = null;

			if (!GetDeviceOrGroupAtPosition(new Point(e.X, e.Y), clientCoordinates: false, device: out device, group: out group)) {
				e.Effect = DragDropEffects.None;
				return;
			}

			// check if ATTACHABLE DATA is present
			if (e.Data.GetDataPresent(typeof(AttachableMetadata).ToString())) {
				var attachable = e.Data.GetData(typeof(AttachableMetadata).ToString()) as AttachableMetadata;
				if (attachable != null) {
					bool willAccept = false;
					try {
						// The command name depends on the target kind: with a device the device
						// variant is used with its ID, otherwise the group variant with the group
						// ID. A selected device icon resolves to the selected group.
						var cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", device != null ? "canAttachToDevice" : "canAttachToGroup");
						willAccept = ((HashSet<string>)cmd.execute(attachable, device != null ? device.ID : group.ID)).Count > 0;
					} catch (NotConnectedException) { // ERROR
					}

					if (willAccept) {
						e.Effect = DragDropEffects.Link;
						return;
					}
				}

				// check if PRESET DATA is present
			} else if (e.Data.GetDataPresent(typeof(PresetMetadata).ToString())) {
				var preset = e.Data.GetData(typeof(PresetMetadata).ToString()) as PresetMetadata;
				// Ctrl = temporary
				// otherwise permanent
			    if (preset != null) {
			        bool willAccept = false;
			        var type = EPresetType.PERMANENT;
                    // Holding Ctrl while dragging a preset makes it temporary. The effect then
                    // signals the kind: Link for temporary, Copy for permanent.
                    if ((ModifierKeys & Keys.Control) == Keys.Control) type = EPresetType.TEMPORARY;

			        try
			        {
			            var cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", device != null ? "canAttachPresetToDevice" : "canAttachPresetToGroup");
			            willAccept = ((HashSet<string>) cmd.execute(preset.PresetID, device != null ? device.ID : @group.ID,
			                type)).Count > 0;
			        }
			        catch (NotConnectedException)
			        {
			            // ERROR
			        }

			        if (willAccept)
			        {
			            e.Effect = type == EPresetType.TEMPORARY ? DragDropEffects.Link : DragDropEffects.Copy;
			            return;
			        }
			    }
			}
			// Reached when the data is neither kind, the cast gave null, or the kernel accepted no
			// property.
			e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Repeats the hit test and the can-attach query from DragOver, then builds cmsDragDrop
		/// from the property IDs the kernel returned. The attachment or preset call itself happens
		/// only when the user clicks a menu item.
		/// </summary>
		void _liveViewControl_DragDrop(object sender, DragEventArgs e) {
			IDeviceFacade device;
			IDeviceGroupFacade group;
			HashSet<string> properties = null;
			IEnumerable<IDevicePropertyFacade> orderedProps = null;
			var bag = new DragDropBag();
			bool presetDrop = false;

			if (!GetDeviceOrGroupAtPosition(new Point(e.X, e.Y), clientCoordinates: false, device: out device, group: out group)) {
				return;
			}
			// After a successful hit test exactly one of device and group is non-null, so
			// bag.DeviceID ?? bag.GroupID always names the target.
			if (device != null) bag.DeviceID = device.ID;
			if (group != null) bag.GroupID = group.ID;

			// ATTACHABLE Drop
			if (e.Data.GetDataPresent(typeof(AttachableMetadata).ToString())) {
				bag.Attachable = e.Data.GetData(typeof(AttachableMetadata).ToString()) as AttachableMetadata;
				try {
					var cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", device != null ? "canAttachToDevice" : "canAttachToGroup");
					properties = (HashSet<string>)cmd.execute(bag.Attachable, bag.DeviceID ?? bag.GroupID);
				} catch (NotConnectedException) { // ERROR
				}
				// PRESET Drop
			} else if (e.Data.GetDataPresent(typeof(PresetMetadata).ToString())) {
				bag.Preset = e.Data.GetData(typeof(PresetMetadata).ToString()) as PresetMetadata;
				bag.Type = EPresetType.PERMANENT;
                if ((ModifierKeys & Keys.Control) == Keys.Control) bag.Type = EPresetType.TEMPORARY;
				try {
					var cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", device != null ? "canAttachPresetToDevice" : "canAttachPresetToGroup");
					properties = (HashSet<string>)cmd.execute(bag.Preset.PresetID, bag.DeviceID ?? bag.GroupID, bag.Type);
					// presetDrop is set only after the kernel has answered. A lost connection
					// leaves properties null, and then no menu appears.
					presetDrop = true;
				} catch (NotConnectedException) { // ERROR
				}
			}

			// generate ORDERED (independent of device type) property list
			if (properties != null) {
				// Keeps each GUI property whose own ID, or any of whose sub-property IDs, the
				// kernel accepted. Sorting by PropertyType and then Name makes the menu order
				// independent of the device's own property order.
				if (device != null) {
					orderedProps = device.GUIProperties.Where(c => properties.Contains(c.ID) || c.GUISubProperties.Any(sprop => properties.Contains(sprop.ID))).OrderBy(c => c.PropertyType).ThenBy(c => c.Name);
				} else if (group != null) {
					orderedProps = group.GUIProperties.Where(c => properties.Contains(c.ID) || c.GUISubProperties.Any(sprop => properties.Contains(sprop.ID))).OrderBy(c => c.PropertyType).ThenBy(c => c.Name);
				}
			}

            if (orderedProps != null)
            {
                // The menu is cleared and the bag attached before items are added; every item's
                // click handler reads this same bag.
                cmsDragDrop.Items.Clear();
                cmsDragDrop.Tag = bag;

                // add (permanent) preset to all
                if (presetDrop)
                {
                    // The "All" item has no Tag, so handleCmsDragDropItemEvent sees a null
                    // property and applies the whole preset to the device or group.
                    var item = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem("All");
                    item.Click += handleCmsDragDropItemEvent;
                    cmsDragDrop.Items.Add(item);
                    cmsDragDrop.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                }

                // Groups properties by the beam they belong to. When beams.MoreThen(1) holds, each
                // beam becomes a "Beam: n" submenu; otherwise the items go straight into the menu.
                var beams = orderedProps.GroupBy(prop => prop.ParentGUIBeam.BeamNumber);
                // group by BEAMS
                foreach (var beamGroup in beams)
                {
                    var items = new List<ToolStripItem>();
                    bool haveBeam = false;
                    // beam properties
                    foreach (var prop in beamGroup)
                    {
                        // propOn means the kernel accepted the property itself. A property listed
                        // only because of accepted sub-properties gets Tag null and no click
                        // handler, so it works only as a submenu, and haveBeam records that such
                        // an entry exists.
                        var propOn = properties.Contains(prop.ID);
                        if (!propOn) haveBeam = true;
                        var subitems = new List<ToolStripItem>();
                        foreach (var sprop in prop.GUISubProperties.OfType<IDevicePropertyFacade>().Where(sp => properties.Contains(sp.ID)).OrderBy(sp => sp.PropertyType).ThenBy(sp => sp.Name))
                        {
                            var back = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem(sprop.Name) { Tag = sprop };
                            back.Click += handleCmsDragDropItemEvent;
                            subitems.Add(back);
                        }
                        var select = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem(prop.Name, null, subitems.ToArray()) { Tag = propOn ? prop : null };
                        if (propOn)
                        {
                            select.Click += handleCmsDragDropItemEvent;
                        }
                        items.Add(select);
                    }
                    if (haveBeam)
                    {
                        // When container entries exist, clickable items (non-null Tag) move to the
                        // front and a separator goes before the first container entry. Example:
                        // A(on), B(sub only), C(on) become A, C, separator, B.
                        items = items.OrderBy(tsm => tsm.Tag == null).ThenBy(tsm => tsm.Name).ToList();
                        items.Insert(items.IndexOf(items.First(tsm => tsm.Tag == null)), new ToolStripSeparator());
                    }
                    if (beams.MoreThen(1)) {
                        var item = new LumosControls.Controls.ToolStrip.LumosToolStripMenuItem(
                            "Beam: " + beamGroup.Key, null, items.ToArray()) {Tag = cmsDragDrop.Tag};
                        cmsDragDrop.Items.Add(item);
                    } else {
                        cmsDragDrop.Items.AddRange(items.ToArray());
                    }
                }
                // Show(int, int) takes screen coordinates, which is what the drag event supplies.
                cmsDragDrop.Show(e.X, e.Y);
            }
		}

		/// <summary>
		/// The item's Tag is the chosen property; it is null for "All" and for container entries.
		/// Attachables are sent only with a property. Presets without a property apply to the whole
		/// device or group, and with one apply that single entry. All calls pass the current
		/// programmer session's name.
		/// </summary>
		private void handleCmsDragDropItemEvent(object sender, EventArgs args) {
			var sItem = sender as ToolStripMenuItem;
			if (sItem != null && cmsDragDrop != null && cmsDragDrop.Tag is DragDropBag) {
				var prop = sItem.Tag as IDevicePropertyFacade;
				var bag = (DragDropBag)cmsDragDrop.Tag;
				if (bag.Attachable != null && prop != null) {
					// execute attachment
					try {
						var gSession = ConnectionManager.getInstance().GuiSession;
						var pSession = ConnectionManager.getInstance().ProgrammerSession;
						var cmd = gSession.getCommandInstance("Kernel", bag.DeviceID != null ? "setProgrammerAttachableToDevice" : "setProgrammerAttachableToGroup");
						cmd.execute(pSession.Name, bag.DeviceID ?? bag.GroupID, prop.ID, bag.Attachable);
					} catch (NotConnectedException) { // ERROR
					}
				} else if (bag.Preset != null) {
					// execute preset invocation
					try {
						var gSession = ConnectionManager.getInstance().GuiSession;
						var pSession = ConnectionManager.getInstance().ProgrammerSession;

						// complete device/group
						if (prop == null) {
							var cmd = gSession.getCommandInstance("Kernel", bag.DeviceID != null ? "invokePresetOnDevice" : "invokePresetOnGroup");
                            cmd.execute(pSession.Name, bag.Preset.PresetID, bag.DeviceID ?? bag.GroupID, bag.Type);
						} else {
							var cmd = gSession.getCommandInstance("Kernel", bag.DeviceID != null ? "invokePresetEntryOnDevice" : "invokePresetEntryOnGroup");
                            cmd.execute(pSession.Name, bag.Preset.PresetID, bag.DeviceID ?? bag.GroupID, prop.ID, bag.Type);
						}
					} catch (NotConnectedException) { // ERROR
					}
				}

				cmsDragDrop.Hide();
			}
		}

		/// <summary>
		/// Converts screen to client coordinates when asked, then hit-tests the control. A group
		/// icon yields that group. A device icon yields the device, or the session's selected group
		/// when the icon is selected, so a drop onto a selection targets the whole selection. Beam
		/// icons, empty space and hit-test errors (logged) yield false.
		/// </summary>
		private bool GetDeviceOrGroupAtPosition(Point p, bool clientCoordinates, out IDeviceFacade device, out IDeviceGroupFacade group) {
			device = null;
			group = null;

			if (!clientCoordinates) {
				if (LiveViewControl != null) p = LiveViewControl.PointToClient(p);
				else return false;
			}
	
			IIcon ico = null;
            try {
                ico = LiveViewControl.GetIconAtPosition(p.X, p.Y);
            } catch (Exception ex) {
                log.Error(ex.Message, ex);
            }
			if (ico != null) {
                if (_group_icon_mapping.ContainsKey(ico.ID)) {
                    if (ico.Selected)
                        group = ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup;
                    else
                        group = ConnectionManager.getInstance().GuiSession.GetDeviceGroupByID(ico.ID);
                }
                else if (_fixture_icon_mapping.ContainsKey(ico.ID)) {
                    if (ico.Selected)
                        group = ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup;
                    else
                        device = ConnectionManager.getInstance().GuiSession.GetDeviceByID(ico.ID);
                }
                else if (_fixtureBeam_icon_mapping.ContainsKey(ico.ID)) {

                }
			}
            // No icon found --> both still null


		    return device != null || group != null;
		}


		/// <summary>
		/// Check if the buffer for the Copy-Paste Options (Selected-Group-ID) is available, return true if it is available.
		/// 
		/// </summary>
		public bool ValuePasteBufferOK
		{
			// True only when ValuePasteGroupID is non-empty, i.e. a copy exists and a different
			// group is now selected.
			get {
				return !string.IsNullOrEmpty(ValuePasteGroupID);
		    }

		}

		/// <summary>
		/// Returns the SelectedGroupID or null if empty
		/// </summary>
		private string ValuePasteGroupID
		{
			// Returns the currently selected group's ID only if a copy exists and the selection
			// differs from the copied group, so values are never pasted back onto their source.
			// Example: copy from G1, then select G2 gives "G2"; selecting G1 again gives null.
			get {
				if (SelectedGroupID != null) {
					if (ConnectionManager.getInstance().Connected && ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup != null) {
						var selectedGroupID = ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup.ID;
						if (!selectedGroupID.Equals(SelectedGroupID.Left)) {
							return selectedGroupID;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Stores meta data about this LV. Changes on the meta object will be reflected on the GUI.
		/// </summary>
		/// <value>The metadata object.</value>
		public LiveViewMetadata Metadata {
			get { return _meta; }
		}

		/// <summary>
		/// Selects an array of device in this liveView. Selects only device already selected in this liveView. Changes the current groupselection.
		/// </summary>
		/// <param name="deselectRest"> flag whether the device list should be extended or updated to be equal to the specified list.</param>
		/// <param name="suspendSelectionChange">true if a changed Event should be suspended and last GroupSelection should be used as default.</param>
		/// <param name="fireEvent">true if the selectionchanged Method of this LiveView instance should called. Ignored if suspendSelectionChange==false.</param>
		/// <param name="deviceIDs">IDs of devices in this liveView.</param>
		public void SelectDevices(bool deselectRest, bool suspendSelectionChange = true, bool fireEvent = true, params string[] deviceIDs) {
			if (LiveViewControl == null) return;
			if (suspendSelectionChange) LiveViewControl.SuspendSelectionChange();

			// set all other devices technically and GUI selected to false
			List<string> lastSelect =
				SelectedDevices
					.Select(c => c.DeviceID)
					.ToList();
			// Only IDs that are not yet selected and have an icon in this view are selected; IDs
			// without an icon are skipped silently. Example: selected {A, B}, request {B, C} with
			// deselectRest true: C is selected and A deselected.
			var nextSelect =
				deviceIDs
					.Except(lastSelect)
					.Where(c => _fixture_icon_mapping.ContainsKey(c))
					.Select(c => _fixture_icon_mapping[c].MemberIcon)
					.ToArray();
			LiveViewControl.SelectIcons(nextSelect, false);

			if (deselectRest) {
				var nextDeselect =
					lastSelect
						.Except(deviceIDs)
						.Where(c => _fixture_icon_mapping.ContainsKey(c))
						.Select(c => _fixture_icon_mapping[c].MemberIcon)
						.ToArray();
				LiveViewControl.DeselectIcons(nextDeselect);
			}
			if (suspendSelectionChange) LiveViewControl.ResumeSelectionChange(fireEvent);
		}

		/// <summary>
		/// Gets the selected devices in this LiveView.
		/// </summary>
		/// <returns>Selected DeviceIDs</returns>
		public IEnumerable<LiveViewDeviceMetadata> SelectedDevices {
			get {
				// Only icons whose ID is in _fixture_icon_mapping count, so group and beam icons
				// are left out; each ID is resolved to this view's device metadata through
				// LiveViewManager.
				if (LiveViewControl == null) return Enumerable.Empty<LiveViewDeviceMetadata>();
				return
					LumosTools.NotNull(
						LumosTools.NullToEmpty(LiveViewControl.SelectedIcons)
							.Where(c => _fixture_icon_mapping.ContainsKey(c.ID))
							.Select(c => LiveViewManager.getInstance().getDeviceMetadataByID(_meta.LiveViewID, c.ID)));
			}
		}

        /// <summary>
        /// Selects an array of device  groups in this liveView. Selects only deviceGroups already selected in this liveView. Changes the current groupselection.
        /// </summary>
        /// <param name="deselectRest"> flag whether the device list should be extended or updated to be equal to the specified list.</param>
        /// <param name="suspendSelectionChange">true if a changed Event should be suspended and last GroupSelection should be used as default.</param>
        /// <param name="fireEvent">true if the selectionchanged Method of this LiveView instance should called. Ignored if suspendSelectionChange==false.</param>
        /// <param name="deviceGroupIDs">IDs of deviceGroups in this liveView.</param>
        public void SelectDeviceGroups(bool deselectRest, bool suspendSelectionChange = true, bool fireEvent = true, params string[] deviceGroupIDs) {
			if (LiveViewControl == null) return;
			if (suspendSelectionChange) LiveViewControl.SuspendSelectionChange();

			// set all other devices technically and GUI selected to false
			List<string> lastSelect =
				SelectedDeviceGroups
					.Select(c => c.DeviceGroupID)
					.ToList();
			// Same difference logic as SelectDevices, applied to group icons and
			// _group_icon_mapping.
			var nextSelect =
				deviceGroupIDs
					.Except(lastSelect)
					.Where(c => _group_icon_mapping.ContainsKey(c))
					.Select(c => _group_icon_mapping[c].MemberIcon)
					.ToArray();
			LiveViewControl.SelectIcons(nextSelect, false);

			if (deselectRest) {
				var nextDeselect =
					lastSelect
						.Except(deviceGroupIDs)
						.Where(c => _group_icon_mapping.ContainsKey(c))
						.Select(c => _group_icon_mapping[c].MemberIcon)
						.ToArray();
				LiveViewControl.DeselectIcons(nextDeselect);
			}
			if (suspendSelectionChange) LiveViewControl.ResumeSelectionChange(fireEvent);
		}

		/// <summary>
		/// Gets the selected device groups in this LiveView.
		/// </summary>
		/// <returns>Selected DeviceGroupIDs</returns>
		public IEnumerable<LiveViewDeviceGroupMetadata> SelectedDeviceGroups {
			get {
				if (LiveViewControl == null) return Enumerable.Empty<LiveViewDeviceGroupMetadata>();
				return
						LumosTools.NotNull(
						LumosTools.NullToEmpty(LiveViewControl.SelectedIcons)
							.Where(c => _group_icon_mapping.ContainsKey(c.ID))
							.Select(c => LiveViewManager.getInstance().getDeviceGroupMetadataByID(_meta.LiveViewID, c.ID)));
			}
		}

		/// <summary>
		/// Deselects all devices and all device groups in this liveView.
		/// </summary>
		/// <param name="triggerEvent"></param>
		public void DeselectAll(bool triggerEvent) {
			// The clear is bracketed by suspend and resume, so triggerEvent decides whether the
			// change is announced.
			if (LiveViewControl != null) {
				LiveViewControl.SuspendSelectionChange();
				LiveViewControl.DeselectAll();
				LiveViewControl.ResumeSelectionChange(triggerEvent);
			}
		}

		/// <summary>
		/// Writes all calculated Position Parameters from Current UI State back to the Device related facades.
		/// </summary>
		public void WritePositionsFacadeParameters() {
			// For every device and group icon, copies the icon's current Location into the facade
			// parameter matching this view's position parameter, but only if that parameter
			// already exists. Objects missing from the session are skipped. A lost connection ends
			// the remaining writes silently.
			try {
				foreach (var dev in _fixture_icon_mapping.Values)
				{
				    IDeviceFacade device = ConnectionManager.getInstance().GuiSession.GetDeviceByID(dev.ID);
					if (device != null)
					{
						var fPosParam = device.FacadeParameters.FirstOrDefault(c => c.NameMatches(Metadata.LiveViewID, FacadeParameter.PARA_POSITION));
						if (fPosParam != null) {
							device.setFacadeParameter(fPosParam.Name, dev.Location);
						}
					}
				}
				foreach (var group in _group_icon_mapping.Values) {
					IDeviceGroupFacade IGroup = ConnectionManager.getInstance().GuiSession.GetDeviceGroupByID(group.ID);
					if (IGroup != null) {
						var fPosParam = IGroup.FacadeParameters.FirstOrDefault(c => c.NameMatches(Metadata.LiveViewID, FacadeParameter.PARA_POSITION));
						if (fPosParam != null) {
							IGroup.setFacadeParameter(fPosParam.Name, group.Location);
						}
					}
				}
			} catch (NotConnectedException) {
			}
		}

		/// <summary>
		/// Writes the specified stagevieuw specific <see cref="parameter"/> back to the coidrresponding facade.
		/// </summary>
		/// <param name="f">Facade the Parameter belongs to</param>
		/// <param name="parameter">The parameter which should be written back</param>
		public void WriteFacadeParameter(IGUIFacade f, FacadeParameter parameter) {
			// Writes back only this view's position parameter, and only for a device or group that
			// has an icon here; any other parameter is left alone.
			IconFacade ico = null;
			var device = f as IDeviceFacade;
			if (device != null) {
				if (_fixture_icon_mapping.ContainsKey(device.ID))
					ico = _fixture_icon_mapping[device.ID];
			}
			var group = f as IDeviceGroupFacade;
			if (group != null) {
				if (_group_icon_mapping.ContainsKey(group.ID))
					ico = _group_icon_mapping[group.ID];
			}
			if (ico != null) {
				if (parameter.NameMatches(Metadata.LiveViewID, FacadeParameter.PARA_POSITION))
					f.setFacadeParameter(parameter.Name, ico.Location);
			}
		}

		/// <summary>
		/// LiveViewID identifies the window content; the same key selects the toolbar and the
		/// view-specific facade parameters.
		/// </summary>
		protected override String WindowContentID {
			get { return Metadata.LiveViewID; }
		}

		#endregion

		#region IBaseWindow implementation

		/// <summary>
		/// Called when a connection is established
		/// </summary>
		public override void connectionEstablished() {
			// Re-subscribes to session selection changes, removing the handler first so it is
			// attached once, and starts listening for property messages.
			base.connectionEstablished();
			var session = ConnectionManager.getInstance().GuiSession;
			session.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChangedByOtherSource;
			session.SelectedDeviceGroupChanged += onSelectedDeviceGroupChangedByOtherSource;
			projectLoadedActions();
		}

		/// <summary>
		/// Called when a connection is closing
		/// </summary>
		public override void connectionClosing() {
			// The session can already be null while closing, hence the check. projectClosedActions
			// then saves positions and clears the icons.
			base.connectionClosing();
			var session = ConnectionManager.getInstance().GuiSession;
			if (session != null) session.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChangedByOtherSource;
			projectClosedActions();
		}

		/// <summary>
		/// Calles when a already connected session loads a project
		/// </summary>
		public override void loadProject() {
			base.loadProject();
			projectLoadedActions();
		}

		/// <summary>
		/// Calles when a already connected session closes a project.
		/// </summary>
		public override void closeProject() {
			base.closeProject();
			projectClosedActions();
		}

		/// <summary>
		/// Calles when a already connected session saves a project.
		/// </summary>
		public override void saveProject() {
			base.saveProject();
		}

		#endregion

		#region Calls, when an event occurs
		/// <summary>
		/// handles connectionEstablish or projectLoad
		/// </summary>
		private void projectLoadedActions() {
			// The add and remove methods for icons and bags also lock this instance, so starting
			// to listen does not interleave with them.
			lock (this) {
				listen(true);
			}
		}

		/// <summary>
		/// handles the close of the connection or the closing of the project
		/// </summary>
		private void projectClosedActions() {
			// Messages are stopped first so no update reaches icons that are being removed.
			// Positions are saved, all four maps are emptied and every icon is removed; the
			// control itself is kept for the next project.
			lock (this) {
				listen(false);
				// write parameters into devices (old liveview control has to write them!)
				WritePositionsFacadeParameters();
				_fixture_icon_mapping.Clear();
				_fixtureBeam_icon_mapping.Clear();
				_group_icon_mapping.Clear();
				_property_bag_mapping.Clear();
				if (LiveViewControl != null) LiveViewControl.RemoveAllIcons();
				Refresh();
			}
		}


		#endregion

		#region Eventlistener

		/// <summary>
		/// Event handler when the user clicked right mouse button in the window.
		/// </summary>
		/// <param name="sender">.</param>
		/// <param name="eventArgs">Empty event arguments.</param>
		private void LiveView_Click(object sender, MouseEventArgs e) {

			// Only right clicks open menus. The click point is turned into screen coordinates and
			// moved down by the toolbar height when the top panel is visible, since the control
			// sits below the toolbar.
			if (e.Button == MouseButtons.Right) {
                Point p = this.PointToScreen(e.Location);
                if (toolStripContainer1.TopToolStripPanelVisible)
                {
                    p.Offset(0, toolStripContainer1.TopToolStripPanel.Size.Height);
                }
                //---------------------
				// something is selected in the STAGE VIEW or click on an ICON -> ICON CONTEXT MENU
				//---------------------
				if ((sender is org.symefen.lumos.XNAViews.StageView.StageView && ((org.symefen.lumos.XNAViews.StageView.StageView)sender).Icons.Any(c => c.Selected))
					|| sender is AbstractDeviceOrBeamBase) {
					// Icon menu: when anything is selected or the sender is an icon. Only one of
					// the two context locations is set, to the camera cursor, and both stay null
					// when there is no camera.
					menuIcon.Tag = this;
					var cam = LiveViewControl;
					LastItemContextLocation = cam == null ? null : cam.Camera == null ? null : new Point?(cam.Camera.Cursor.ToPoint());
					LastLvContextLocation = null;
					menuIcon.Show(p);
					//---------------------
					// click on an empty area -> STAGE VIEW CONTEXT MENU
					//---------------------
				} else if (sender is org.symefen.lumos.XNAViews.StageView.StageView) {
					// Click on empty space with nothing selected: the view menu, with
					// LastLvContextLocation set instead.
					menuLV.Tag = this;
					LastItemContextLocation = null;
					var cam = LiveViewControl;
					LastLvContextLocation = cam == null ? null : cam.Camera == null ? null : new Point?(cam.Camera.Cursor.ToPoint());
					menuLV.Show(p);
				}
			}
		}

		/// <summary>
		/// Event handler when the user double clicked in the LiveView. If a device which is currently selected is double-clicked, then 
		/// the LumosProgrammer will be opened.
		/// </summary>
		/// <param name="sender">.</param>
		/// <param name="eventArgs">Empty event arguments.</param>
		private void LiveViewControl_DoubleClick(object sender, EventArgs e) {
			// Runs the programmer command only when the double-clicked icon is part of the current
			// selection. The command receives every selected device or group ID, not just the
			// clicked one.
			try {
				Point p = Cursor.Position;
				p = LiveViewControl.PointToClient(p);
				var ico = LiveViewControl.GetIconAtPosition(p.X, p.Y);
				if (ico == null) return;
				string[] selectedIDs = LiveViewControl.SelectedDevicesOrGroups.Select(dg => dg.ID).ToArray();
				if (!selectedIDs.Contains(ico.ID)) return;
				var cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel",
					"lumosProgrammer");
				cmd.execute(ConnectionManager.getInstance().GuiSession.Name, selectedIDs);
			} catch (NotConnectedException) {
				// not connected -> do nothing and suppress errors.
			}
		}

		#endregion

		/// <summary>
		/// Loads the image resource into a texture once per graphics device (HasTexture check)
		/// before assigning its name. A missing or unloadable resource clears the background to
		/// null. A null or empty name is passed through unchanged.
		/// </summary>
		private void setBackground(String image) {
			if (LiveViewControl == null) return;
			bool ret = true;
			if (!string.IsNullOrEmpty(image)) {
				// If resource contains specified image...
				if (Resource.ResourceManager.getInstance().existsResource(EResourceDataType.IMAGE_DATA, image)) {

					// And textures maintainer doesn't contains texture with passed name.
					if (!TextureManager.getInstance().HasTexture(LiveViewControl.GraphicsDevice, image, true)) {
						// This call may return null, if resource has been deleted between call to existsResource and this call.
						var content = Resource.ResourceManager.getInstance().loadResource(EResourceDataType.IMAGE_DATA, image);
						if (content != null) TextureManager.getInstance().AddTexture(LiveViewControl.GraphicsDevice, image, content.ToMS());
						else {
							log.Warn("Unable to load Image \"{0}\" in ResourceManager.", image);
							ret = false;
						}
					}
				} else {
					// Resource not found - maybe failed to load during the startup?
					log.Info("Image \"{0}\" doesn't exist in ResourceManager.", image);
					ret = false;
				}
			}
		    // On failure Background becomes null, so the control never refers to a texture that
		    // was not loaded.
		    LiveViewControl.Background = ret ? image : null;
		}

		private void setBackgroundLayout(ImageLayout layout) {
			if (LiveViewControl != null)
				LiveViewControl.BackgroundImageLayout = layout;
		}

		/// <summary>
		/// Every flag is read from the sender, not from the options argument, so each call applies
		/// the complete option set.
		/// </summary>
		private void setOptions(LiveViewMetadata sender, ELiveViewOptions options) {
			if (LiveViewControl != null) {
				LiveViewControl.ShowDeviceNumber = sender.HasOption(ELiveViewOptions.SHOW_DEVICE_NUMBER);
				LiveViewControl.LockMove = sender.HasOption(ELiveViewOptions.LOCK_MOVEMENT);
				LiveViewControl.ShowName = sender.HasOption(ELiveViewOptions.SHOW_DEVICE_NAME);
				LiveViewControl.ShowSelectionID = sender.HasOption(ELiveViewOptions.SHOW_SELECTION_ID);
				LiveViewControl.ShowIntensity = sender.HasOption(ELiveViewOptions.SHOW_INTENSITY);
				LiveViewControl.ShowGrid = sender.HasOption(ELiveViewOptions.SHOW_GRID);
			}
			// The toolbar visibility is set even when the control is null, and the checked states
			// of the actions are refreshed to match.
			toolStripContainer1.TopToolStripPanelVisible = sender.HasOption(ELiveViewOptions.SHOW_TOOLBAR);
			Actions.GuiActionManager.getInstance().tryRefreshActionContainer(Metadata.LiveViewID, GuiActions.ERefreshFlags.CHECKED);
		}

		private void setColors(LiveViewMetadata sender) {
			if (LiveViewControl != null) {
				LiveViewControl.IconForeColor = sender.ForeColor;
				LiveViewControl.IconForeColorSelected = sender.ForeColorSelected;
				LiveViewControl.IconBackColor = sender.BackColor;
				LiveViewControl.IconBackColorSelected = sender.BackColorSelected;
				LiveViewControl.IconBackColorRelatedSelected = sender.BackColorRelatedSelected;
			}
		}

		/// <summary>
		/// The same GridSpace is used by getPositionForNewIcon as the gap between new icons.
		/// </summary>
		private void setGridSpace(LiveViewMetadata sender) {
			if (LiveViewControl != null) {
				LiveViewControl.GridSpace = (float)sender.GridSpace;
			}
		}

		/// <summary>
		/// The metadata stores the display type as a string. It is upper-cased and parsed into the
		/// control's enum, so a lower-case value matches; a name that is not in the enum makes
		/// Enum.Parse throw ArgumentException.
		/// </summary>
		private void setBeamDisplayType(LiveViewMetadata sender) {
			if (LiveViewControl != null) {
				LiveViewControl.BeamDisplay = (org.symefen.lumos.XNAViews.StageView.StageView.EBeamDisplayType)Enum.Parse(typeof(org.symefen.lumos.XNAViews.StageView.StageView.EBeamDisplayType), sender.BeamDisplayType.ToUpper());
			}
		}

		/// <summary>
		/// Ignores events without device metadata or alias ID. If the device has no icon in this
		/// view, the handler detaches itself from that metadata.
		/// </summary>
		private void Device_AliasAdded(object sender, LiveViewMetadataEventArgs args) {
			var ldM = sender as LiveViewDeviceMetadata;
			var aliasId = args.Data as string;
			if (ldM == null || string.IsNullOrEmpty(aliasId)) return;
			if (!addAliasToDevice(ldM.DeviceID, aliasId))
				ldM.AliasAdded -= Device_AliasAdded;
		}

		/// <summary>
		/// Mirrors Device_AliasAdded: a device without an icon here has this handler detached.
		/// </summary>
		private void Device_AliasRemoved(object sender, LiveViewMetadataEventArgs args) {
			var ldM = sender as LiveViewDeviceMetadata;
			var aliasId = args.Data as string;
			if (ldM == null || string.IsNullOrEmpty(aliasId)) return;
			if (!removeAliasFromDevice(ldM.DeviceID, aliasId))
				ldM.AliasRemoved -= Device_AliasRemoved;
		}

		/// <summary>
		/// The alias icon is placed at the first free spot from the top left, found by
		/// getPositionForNewIcon. Returns false when the device has no icon here.
		/// </summary>
		private bool addAliasToDevice(string deviceId, string aliasId) {
			DeviceIconFacade facade;
			if (!_fixture_icon_mapping.TryGetValue(deviceId, out facade))
				return false;
			facade.MemberIcon.AddAliasIcon(aliasId, getPositionForNewIcon());
			return true;
		}

		private bool removeAliasFromDevice(string deviceId, string aliasId) {
			DeviceIconFacade facade;
			if (!_fixture_icon_mapping.TryGetValue(deviceId, out facade))
				return false;
			facade.MemberIcon.RemoveAliasIcon(aliasId);
			return true;
		}

		/// <summary>
		/// Add a device to the liveview as an icon.
		/// </summary>
		/// <param name="deviceM">FQN of the device</param>
		private DeviceIconFacade addDevice(LiveViewDeviceMetadata deviceM) {
			// The whole body runs under lock(this) and inside a catch-all. Any failure, including
			// an unknown device ID, is logged and returns null, so callers such as
			// createAllDevicesAndGroups carry on.
			try {
				lock (this) {
					//return null if Device already added
					DeviceIconFacade _fixture_icon = null;
					// An existing icon is returned unchanged, so repeated calls add nothing.
					if (_fixture_icon_mapping.TryGetValue(deviceM.DeviceID, out _fixture_icon))
						return _fixture_icon;

				    IDeviceFacade device = ConnectionManager.getInstance().GuiSession.GetDeviceByID(deviceM.DeviceID);
					if (device == null)
						throw new NotExistingException(deviceM.DeviceID, "Device with ID " + deviceM.DeviceID + " doesn't exist!");

					_fixture_icon = addDeviceIcon(device);
					// Re-wires the metadata's device add and remove handlers; detaching before
					// attaching keeps one subscription each.
					Metadata.DeviceAdded -= Meta_DeviceAdded;
					Metadata.DeviceAdded += Meta_DeviceAdded;
					Metadata.DeviceRemoved -= Meta_DeviceRemoved;
					Metadata.DeviceRemoved += Meta_DeviceRemoved;

					// Without a control addDeviceIcon returns null, and the device is not tracked.
					if (_fixture_icon == null) return null;
					// Each device event is detached before being attached, so re-adding a device
					// after removal or a rebuild leaves one subscription per handler.
					device.NameChanged -= onDeviceOrGroupNameChanged;
					device.NameChanged += onDeviceOrGroupNameChanged;
					device.ParameterChanged -= onDeviceParameterChanged;
					device.ParameterChanged += onDeviceParameterChanged;
                    device.CustomImageChanged -= onCustomImageChanged;
                    device.CustomImageChanged += onCustomImageChanged;
					// event: facade parameter changed
					device.FacadeParameterChanged -= onDeviceParameterChanged;
					device.FacadeParameterChanged += onDeviceParameterChanged;
					// subdevice changed
					device.SubDeviceChanged -= onDeviceSubDeviceChanged;
					device.SubDeviceChanged += onDeviceSubDeviceChanged;
					// now register some other events
					RecreatePropertyMapping(device, _fixture_icon);
					// A position, size or display type stored for this view wins. If none is
					// stored, the icon's default is written to the device, so the next open uses
					// the same value.
					var pt = device.getPositionForLiveView(Metadata.LiveViewID);
					if (pt != null) {
						_fixture_icon.Location = pt.Value;
					} else {
						device.setPositionForLiveView(Metadata.LiveViewID, _fixture_icon.Location);
					}
					var sz = device.getSizeForLiveView(Metadata.LiveViewID);
					if (sz != null) {
						_fixture_icon.Size = sz.Value;
					} else {
						device.setSizeForLiveView(Metadata.LiveViewID, _fixture_icon.Size);
					}
					var type = device.getDisplayTypeForLiveView(Metadata.LiveViewID);
					if (type != null) {
						_fixture_icon.DisplayType = type.Value;
						// For IMAGE display the device's image name becomes the icon image.
						if (type.Value == EDeviceDisplayType.IMAGE && type.HasValue)
							setImageForDevice(_fixture_icon, (string)device.Image);
					} else {
						device.setDisplayTypeForLiveView(Metadata.LiveViewID, _fixture_icon.DisplayType);
					}

					_fixture_icon.Number = device.Number.ToString();
					_fixture_icon.ShowForbidden = !device.Enabled;

					// clean up and return
					_fixture_icon_mapping.Add(device.ID, _fixture_icon);
					// Aliases are added only after the device is in the map, because
					// addAliasToDevice looks the device up there.
					foreach (var aliasId in deviceM.Aliases) {
						addAliasToDevice(device.ID, aliasId);
					}

					// The message filter is rebuilt from the map keys, so property messages for
					// this device now pass.
					SetMessageFilter();

					// The first beam is represented by the device icon itself, since
					// RecreatePropertyMapping reads GUIBeams.First(). Only the further beams get
					// slave beam icons attached to the master.
					bool first = true;
					foreach (IDeviceBeamFacade beam in device.GUIBeams)
					{
						if (first)
						{
							first = false;
							continue;
						}
						addDeviceBeam(beam, (IMasterBeam)_fixture_icon.MemberIcon);
					}

					// because when device icon Created, to set the size to MAX so mousecaption works well
					// the size should create in the control perhaps
					_fixture_icon.CalculateBounds();
					return _fixture_icon;
				}
			} catch (Exception ex) {
				log.Error(ex.Message, ex);
				return null;
			}

		}

		/// <summary>
		/// Creates a slave beam icon for one of a device's further beams, links it to the master
		/// beam and maps its properties. The beam icon is not added to the control itself, only to
		/// the master's SlaveBeams.
		/// </summary>
		private BeamIconFacade addDeviceBeam(IDeviceBeamFacade deviceBeam, IMasterBeam masterBeam) {
			lock (this) {
				//return null if Device already added
				BeamIconFacade _fixture_icon = null;
				if (_fixtureBeam_icon_mapping.TryGetValue(deviceBeam.FQN, out _fixture_icon))
					return _fixture_icon;

				if (deviceBeam == null)
                    throw new NullReferenceException();

				_fixture_icon = addBeamIcon(deviceBeam);
				if (_fixture_icon == null) return null;
				_fixture_icon.MasterBeam = masterBeam;
				masterBeam.SlaveBeams.Add((ISlaveBeam)_fixture_icon.MemberIcon);

				// clean up and return
				// set Property for attachements
				RecreatePropertyMapping(deviceBeam, _fixture_icon);
				_fixture_icon.BeamNumber = deviceBeam.BeamNumber.ToString();
				_fixtureBeam_icon_mapping.Add(deviceBeam.ID, _fixture_icon);

                SetMessageFilter();

				return _fixture_icon;
			}
		}


		/// <summary>
		/// Rebuilds the property bags of a parent device that has an icon here, so added or removed
		/// sub-devices show up. Parents without an icon are ignored.
		/// </summary>
		private void onDeviceSubDeviceChanged(object sender, SubDeviceChangedEventArgs e) {
			if (!_fixture_icon_mapping.ContainsKey(e.ParentID))
				return;
			var d = ConnectionManager.getInstance().GuiSession.GetDeviceByID(e.ParentID);
			if (d == null)
				throw new NotExistingException(e.ParentID, "Device with ID " + e.ParentID + " doesn't exist!");
			var ico = _fixture_icon_mapping[e.ParentID];
			RecreatePropertyMapping(d, ico);
		}

		/// <summary>
		/// A device reads its first beam's GUI properties, a beam reads its own, and beams skip
		/// global properties. Only the first property of each PropertyType is mapped. Each mapped
		/// property gets a bag and seeds the icon from CurrentOutputValue; a value of an unexpected
		/// type leaves that property unmapped.
		/// </summary>
		private void RecreatePropertyMapping(object deviceOrBeam, IDeviceOrBeamIconFacade ico) {
			if (!(deviceOrBeam is IDeviceFacade) && !(deviceOrBeam is IDeviceBeamFacade)) return;
			bool haveDimmer = false;
			bool haveShutter = false;
			bool haveBlades = false;
			bool haveColor = false;
			bool haveIris = false;
			bool haveColorTemp = false;
			// Bags created for a beam carry an empty DeviceID; removeDevice and
			// RefreshDeviceValues select bags by this field.
			string deviceId = (deviceOrBeam is IDeviceFacade) ? (deviceOrBeam as IDeviceFacade).ID : "";
			var consumedProperties = new HashSet<org.symefen.lumos.Kernel.DeviceProperties.EPropertyType>();
			var orderedProps = (deviceOrBeam is IGUIDevice)
				? (deviceOrBeam as IGUIDevice).GUIBeams.First().GUIProperties.Cast<IDevicePropertyFacade>()
				: (deviceOrBeam as IDeviceBeamFacade).GUIProperties.Cast<IDevicePropertyFacade>();
			var orderedPropsList = orderedProps.ToList();
			foreach (var prop in orderedPropsList) {
				bool isGlobal = prop.IsGlobal;
				if (deviceOrBeam is IDeviceBeamFacade && isGlobal) continue;

				// Example: two INTENSITY properties on one beam; only the first in list order
				// drives the icon.
				if (consumedProperties.Contains(prop.PropertyType)) continue;
				consumedProperties.Add(prop.PropertyType);

				// Parameter changes such as flip pan/tilt or matrix mirror and rotate are routed
				// to Prop_ParameterChanged. Detaching first keeps one subscription when the
				// mapping is rebuilt.
				prop.ParameterChanged -= Prop_ParameterChanged;
				prop.ParameterChanged += Prop_ParameterChanged;

				var o = prop.CurrentOutputValue;
				switch (prop.PropertyType) {
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.BOOLEAN:
						if (o is LumosBoolean) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							haveDimmer = true;
							// A boolean dimmer maps to full (1) or dark (0) intensity.
							ico.Intensity = ((bool)(LumosBoolean)o ? 1f : 0f);
						}
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.INTENSITY:
						if (o is double) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							haveDimmer = true;
							// Intensity arrives as a percentage: 75.0 becomes 0.75f. IRIS below is
							// scaled the same way.
							ico.Intensity = (float)(((double)o) / 100d);
						}
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.COLOR:
						if (o is LumosColor) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							haveColor = true;
							ico.BeamColor = ((LumosColor)o).ToStageViewColor();
						}
						break;
                    case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.COLOR_TEMPERATURE:
                        if (o is Kelvin) {
                            addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
                            haveColorTemp = true;
                            ico.ColorTemp = (float)(Kelvin)o;
                        }
                        break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.POSITION:
						if (o is Position) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							// The pan and tilt ranges are set from the property bounds before the
							// position itself.
							HandlePositionFlipPanTiltState(prop, ico);
					        var val = (Position) o;
							ico.SetPosition((float)val.Pan, (float)val.Tilt);
						}
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.SHUTTER:
						if (o is LumosBoolean) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							haveShutter = true;
							ico.Shutter = (bool)((LumosBoolean)o);
						}
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.STROBE:
					    if (o is Strobe)
					    {
					        var val = (Strobe) o;
					        addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
					        ico.SetStrobe(val);
					    }
					    break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.IRIS:
						if (o is double) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							haveIris = true;
							ico.Iris = (float)(((double)o) / 100d);
						}
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.BLADES:
						if (o is Blades) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							haveBlades = true;
							ico.SetBlades((Blades)o);
						}
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.BLADES_INDEX:
						if (o is double) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							ico.BladesIndex = (float)(double)o;
						}
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.GOBO:
						// Gobo entries are mapped whatever the value type; a value of another type
						// reaches the icon as null through the as-cast.
						addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
						ico.SetGoboNames(prop.CurrentOutputValue as LumosGobo);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.GOBO_ROTATION:
						addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
						ico.SetGoboRotations(prop.CurrentOutputValue as LumosDouble);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.GOBO_INDEX:
						addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
						ico.SetGoboIndexes(prop.CurrentOutputValue as LumosDouble);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.MATRIX:
						if (o is Matrix) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							HandleMatrixMirrorRotateState(prop, ico);
							ico.SetMatrix((Matrix)o);
							// Monochrome and the radix-pattern flag count only when the parameter
							// exists and its bool value is true; RADIX below applies the same two
							// checks.
							var monocrome = prop.WithName("Monochrome");
							ico.IsMonochrome = (monocrome != null && (bool)prop.getParameter(monocrome) == true);
							var radixPattern = prop.WithName(DevicePropertyParameter.PARA_RADIX_MATRIX_PATTERN);
							ico.MatrixRadixIsPattern = (radixPattern != null && (bool)prop.getParameter(radixPattern) == true);
						}
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.RADIX:
						if (o is Radix) {
							addPropertyMapping(prop.ID, deviceId, prop.PropertyType, ico);
							ico.SetRadix((Radix)o);
							var monocrome = prop.WithName("Monochrome");
							ico.IsMonochrome = (monocrome != null && (bool)prop.getParameter(monocrome) == true);
							var radixPattern = prop.WithName(DevicePropertyParameter.PARA_RADIX_MATRIX_PATTERN);
							ico.MatrixRadixIsPattern = (radixPattern != null && (bool)prop.getParameter(radixPattern) == true);
						}
						break;
				}
			}
			// Capabilities the device lacks get neutral defaults: full intensity and iris,
			// ColorTemp 0, and an open shutter.
			ico.HasDimmer = haveDimmer;
            if (!haveDimmer) ico.Intensity = 1f;
            if (!haveIris) ico.Iris = 1f;
            if (!haveColorTemp) ico.ColorTemp = 0f;
			ico.HasShutter = haveShutter;
			if (!haveShutter) ico.Shutter = true;
			ico.HasBlades = haveBlades;
			// Only devices without a COLOR property fall back to the device color parameter, or to
			// white when it is missing or of another type.
			if (!haveColor && deviceOrBeam is IDeviceFacade) {
				var color = (deviceOrBeam as IDeviceFacade).getParameter(DeviceParameter.PARA_DEVICE_COLOR) as DeviceColor;
				if (color != null) ico.BeamColor = color.Color; else ico.BeamColor = Color.White;
			}
		}

		/// <summary>
		/// Only properties that have a bag react. POSITION responds to the flip pan/tilt parameter
		/// and MATRIX to the mirror and rotate parameters, each by re-running its state helper;
		/// names compare case-insensitively.
		/// </summary>
		private void Prop_ParameterChanged(object sender, string parameterName, object newValue) {
			var prop = sender as IDevicePropertyFacade;
			PropertyBag bag;
			if (prop == null || !_property_bag_mapping.TryGetValue(prop.ID, out bag)) return;
			switch (bag.type) {
				case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.POSITION:
					if (parameterName.EqualsIgnoreCase(DevicePropertyParameter.PARA_FLIP_PANTILT))
						HandlePositionFlipPanTiltState(prop, bag.Icon, newValue as bool?);
					break;
				case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.MATRIX:
					if (parameterName.EqualsOneIgnoreCase(DevicePropertyParameter.PARA_MATRIX_MIRROR_VERTICAL, DevicePropertyParameter.PARA_MATRIX_MIRROR_HORIZONTAL, DevicePropertyParameter.PARA_MATRIX_ROTATE_CLOCKWISE))
						HandleMatrixMirrorRotateState(prop, bag.Icon);
					break;
			}
		}

		/// <summary>
		/// Copies the property's lower and upper Position bounds into the icon's pan/tilt minimum
		/// and maximum. Example: bounds pan 0..540 give PanMin 0 and PanMax 540.
		/// </summary>
		private void HandlePositionFlipPanTiltState(IDevicePropertyFacade prop, IDeviceOrBeamIconFacade icon, bool? value = null) {
			var maxval = (Position)prop.UpperBound;
			var minval = (Position)prop.LowerBound;
			icon.PanMax = (float)maxval.Pan;
			icon.PanMin = (float)minval.Pan;
			icon.TiltMax = (float)maxval.Tilt;
			icon.TiltMin = (float)minval.Tilt;
		}

		private void HandleMatrixMirrorRotateState(IDevicePropertyFacade prop, IDeviceOrBeamIconFacade icon) {
		}

		private void setImageForDevice(IconFacade ico, String image) {
			ico.DisplayIcon = image;
		}

		/// <summary>
		/// Add a new device to the live view. The new device is positioned at the most top left position that is still free.
		/// </summary>
		/// <param name="device">Device to add.</param>
		/// <returns>The added DeviceIconControl</returns>
		private DeviceIconFacade addDeviceIcon(IDeviceFacade device) {
			// Without a control no icon is created and null is returned. Devices with any MATRIX
			// or RADIX property get a matrix icon, all others a plain device icon. The facade
			// starts dark (Intensity 0) in ICON display until addDevice applies the stored
			// settings.
			if (LiveViewControl == null) return null;
			// postion
			Point position = getPositionForNewIcon(startX: 0, startY: 0);

			AbstractDeviceOrBeamBase ico = null;
			if (device.GUIProperties.Any(c => c.PropertyType == org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.MATRIX || c.PropertyType == org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.RADIX))
				ico = new DeviceMatrix(device.ID, position, device.Name);
			else {
				ico = new DeviceIcon(device.ID, position, device.Name);
			}

			LiveViewControl.AddNewIcon(ico);
			var ico2 = new DeviceIconFacade(ico);
			ico2.Intensity = 0f;
			ico2.DisplayType = EDeviceDisplayType.ICON;
			return ico2;
		}

		/// <summary>
		/// Adds a BeamIcon to ...
		/// </summary>
		/// <param name="beam"></param>
		/// <returns></returns>
		private BeamIconFacade addBeamIcon(IDeviceBeamFacade beam) {
			if (LiveViewControl == null) return null;
			AbstractDeviceOrBeamBase ico = null;

			// A beam gets a matrix icon only for a MATRIX property; RADIX does not count here,
			// unlike in addDeviceIcon.
			if (beam.GUIProperties.Any(c => c.PropertyType == org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.MATRIX))
				ico = new BeamMatrix(beam.ID, beam.Name);
			else
				ico = new BeamIcon(beam.ID, beam.Name);

			BeamIconFacade ico2 = new BeamIconFacade(ico);
			ico2.Intensity = 0f;
			ico2.DisplayType = EDeviceDisplayType.ICON;
			return ico2;
		}


		/// <summary>
		/// Remove a device from the liveview. Remove all properties and icons related to the device.
		/// </summary>
		/// <param name="deviceID">ID of the device to remove.</param>
		private void removeDevice(String deviceID) {
			// Unhooks the device events, clears this view's stored position, removes the icon and
			// every bag whose DeviceID matches, then rebuilds the message filter so messages for
			// the device stop passing.
			lock (this) {
				DeviceIconFacade _fixture_icon = null;
				if (_fixture_icon_mapping.TryGetValue(deviceID, out _fixture_icon)) {
					// Remove Kernel eventRegistration
				    IDeviceFacade device = ConnectionManager.getInstance().GuiSession.GetDeviceByID(deviceID);
					if (device != null) {
						device.NameChanged -= onDeviceOrGroupNameChanged;
						device.ParameterChanged -= onDeviceParameterChanged;
                        device.CustomImageChanged -= onCustomImageChanged;
						device.FacadeParameterChanged -= onDeviceParameterChanged;
						device.SubDeviceChanged -= onDeviceSubDeviceChanged;
						device.clearPositionForLiveView(Metadata.LiveViewID);
					}

					// Remove Icon
					if (LiveViewControl != null) LiveViewControl.RemoveIcon(_fixture_icon.MemberIcon);
					_fixture_icon_mapping.Remove(deviceID);

					// Remove referencing Properties
					var del_props =
						_property_bag_mapping
							.Where(c => c.Value.DeviceID.Equals(deviceID))
							.Select(c => c.Key)
							.ToList();
					foreach (var p in del_props)
						_property_bag_mapping.Remove(p);

					// now refresh message observe
					SetMessageFilter();
				}
			}
		}

		/// <summary>
		/// Add a group of fixtures to the live view. The icon is postioned at the most top left free position.
		/// </summary>
		/// <param name="groupID">ID of the group to add to the liveview.</param>
		private GroupIconFacade addGroup(String groupID) {
			// Returns an existing icon unchanged. An unknown group ID throws NotExistingException,
			// which is not caught here; without a control null is returned after that check.
			lock (this) {
				if (_group_icon_mapping.ContainsKey(groupID))
					return _group_icon_mapping[groupID];
			    IDeviceGroupFacade group = ConnectionManager.getInstance().GuiSession.GetDeviceGroupByID(groupID);

				if (group == null)
					throw new NotExistingException(groupID, "Group with ID " + groupID + " doesn't exist!");

				if (LiveViewControl == null) return null;
				Point position = getPositionForNewIcon(startX: 0, startY: 0);
				var ico = new GroupIcon(group.ID, position, group.Name);
				// The raw icon starts in image mode; ico2.DisplayType below then applies the
				// display type stored for this view.
				ico.DisplayType = EDeviceIconDisplayType.Image;
				LiveViewControl.AddNewIcon(ico);

				var ico2 = new GroupIconFacade(ico);
				group.NameChanged -= onDeviceOrGroupNameChanged;
				group.NameChanged += onDeviceOrGroupNameChanged;
				group.ParameterChanged -= onGroupParameterChanged;
				group.ParameterChanged += onGroupParameterChanged;
				group.FacadeParameterChanged -= onGroupParameterChanged;
				group.FacadeParameterChanged += onGroupParameterChanged;
				var pt = group.getPositionForLiveView(Metadata.LiveViewID);
				if (pt != null) {
					ico2.Location = pt.Value;
				} else {
					group.setPositionForLiveView(Metadata.LiveViewID, ico2.Location);
				}
				var sz = group.getSizeForLiveView(Metadata.LiveViewID);
				if (sz != null) {
					ico2.Size = sz.Value;
				} else {
					group.setSizeForLiveView(Metadata.LiveViewID, ico2.Size);
				}
				ico2.DisplayType = group.getDisplayTypeForLiveView(Metadata.LiveViewID);
				// Initialization of the image
				var success = setGroupImage(group, ico2);
				if (success) {
					// We should additionally listen to device list changed it there's custom image for the group.
					group.DeviceListChanged -= group_DeviceListChanged;
					group.DeviceListChanged += group_DeviceListChanged;
					group.GroupListChanged -= group_GroupListChanged;
					group.GroupListChanged += group_GroupListChanged;
				}

				ico2.Number = group.Number.ToString();
				_group_icon_mapping.Add(group.ID, ico2);
				ico2.CalculateBounds();
				return ico2;
			}
		}

        /// <summary>
        /// Like addGroup, but creates a GroupBeamIcon and applies the stored position and display
        /// type without a stored size.
        /// </summary>
        private GroupIconFacade addGroupBeam(String groupID)
        {
            lock (this)
            {
                if (_group_icon_mapping.ContainsKey(groupID))
                    return _group_icon_mapping[groupID];
                IDeviceGroupFacade group = ConnectionManager.getInstance().GuiSession.GetDeviceGroupByID(groupID);

                if (group == null)
                    throw new NotExistingException(groupID, "Group with ID " + groupID + " doesn't exist!");

                Point position = getPositionForNewIcon(startX: 0, startY: 0);
                var ico = new GroupBeamIcon(group.ID, position, group.Name);
                ico.DisplayType = EDeviceIconDisplayType.Image;
                LiveViewControl.AddNewIcon(ico);

                var ico2 = new GroupIconFacade(ico);
                group.NameChanged += onDeviceOrGroupNameChanged;
                group.ParameterChanged += onGroupParameterChanged;
                group.FacadeParameterChanged += onGroupParameterChanged;
                var pt = group.getPositionForLiveView(Metadata.LiveViewID);
                if (pt != null)
                {
                    ico2.Location = pt.Value;
                } else {
                    group.setPositionForLiveView(Metadata.LiveViewID, ico2.Location);
                }
                ico2.DisplayType = group.getDisplayTypeForLiveView(Metadata.LiveViewID);
                // Initialization of the image
                var success = setGroupImage(group, ico2);
                if (success)
                {
                    // We should additionally listen to device list changed it there's custom image for the group.
                    group.DeviceListChanged += group_DeviceListChanged;
                    group.GroupListChanged += group_GroupListChanged;
                }

                ico2.Number = group.Number.ToString();
                _group_icon_mapping.Add(group.ID, ico2);
                return ico2;
            }
        }

		/// <summary>
		/// Re-runs setGroupImage for the group's icon. When the group no longer has an icon here or
		/// no longer shows the default image, both list handlers are detached.
		/// </summary>
		private void group_GroupListChanged(object sender, IEnumerable<IDeviceGroupFacade> newValue) {
			var group = sender as IDeviceGroupFacade;
			if (group != null) {
                GroupIconFacade groupIcon;
                if (_group_icon_mapping.TryGetValue(group.ID, out groupIcon) == false || setGroupImage(group, groupIcon) == false)
                {
                    // Image is now provided by devices and not by group list:
                    // Unsubscribe these events, since no further listening is necessary to be performed.
                    group.GroupListChanged -= group_GroupListChanged;
                    group.DeviceListChanged -= group_DeviceListChanged;
                }
            }
		}

		/// <summary>
		/// Same as group_GroupListChanged, triggered by changes to the device list.
		/// </summary>
		private void group_DeviceListChanged(object sender, IEnumerable<IDeviceFacade> newValue) {
			var group = sender as IDeviceGroupFacade;
            if (group != null)
            {
                GroupIconFacade groupIcon;
                if (_group_icon_mapping.TryGetValue(group.ID, out groupIcon) == false || setGroupImage(group, groupIcon) == false)
                {
                    // Image is now provided by devices and not by device list:
                    // Unsubscribe these events, since no further listening is necessary to be performed.
                    group.GroupListChanged -= group_GroupListChanged;
                    group.DeviceListChanged -= group_DeviceListChanged;
                }
            }
		}

		/// <summary>
		/// Sets the group image. If there's no custom image available, we search for images in its subdevices and groups.
		/// </summary>
		/// <param name="group">Group to show image for.</param>
		/// <param name="ico">GroupIconFacade to set the image for.</param>
		/// <returns><c>false</c>, if group image is not custom or overridden.</returns>
		private bool setGroupImage(IDeviceGroupFacade group, GroupIconFacade ico) {
			// Acts only in IMAGE display. The group's own image is shown if it has one; otherwise
			// DeviceImage.DEFAULT is shown and true is returned, so the result means "default
			// image in use".
			var returnValue = false;
			if (ico.DisplayType == EDeviceDisplayType.IMAGE) {
				DeviceImage deviceImage = group.Image;
				if (deviceImage == null) {
					deviceImage = DeviceImage.DEFAULT;
					returnValue = true;
				}
				if (deviceImage != null) setImageForDevice(ico, (string)deviceImage);
			}
			return returnValue;
		}

		/// <summary>
		/// Remove a group from the live view. Removes all properties related to the group.
		/// </summary>
		/// <param name="groupID">FQN of the group.</param>
		private void removeGroup(String groupID) {
			// Unhooks every group handler, clears this view's stored position and removes the
			// icon. Groups own no property bags, so none are removed.
			lock (this) {
				GroupIconFacade _group_icon = null;
				if (_group_icon_mapping.TryGetValue(groupID, out _group_icon)) {
					// Remove Kernel event registration
				    IDeviceGroupFacade group = ConnectionManager.getInstance().GuiSession.GetDeviceGroupByID(groupID);
					if (group != null) {
						group.NameChanged -= onDeviceOrGroupNameChanged;
						group.ParameterChanged -= onGroupParameterChanged;
						group.FacadeParameterChanged -= onGroupParameterChanged;
						group.DeviceListChanged -= group_DeviceListChanged;
						group.GroupListChanged -= group_GroupListChanged;
						group.clearPositionForLiveView(Metadata.LiveViewID);
					}

					// Remove Gui related managed Objects
					if (LiveViewControl != null) LiveViewControl.RemoveIcon(_group_icon.MemberIcon);
					_group_icon_mapping.Remove(groupID);
				}
			}
		}


		/// <summary>
		/// Searches the most top left position available for a new icon. Start point can be specified (x/y > 0).
		/// </summary>
		/// <param name="startX">X coordinate of the start point for search.</param>
		/// <param name="startY">Y coordinate of the start point for search.</param>
		/// <returns>First free position.</returns>
		public Point getPositionForNewIcon(int startX = 0, int startY = 0) {
			// Scans left to right, then top to bottom, in steps of the default icon size plus a
			// border. Each existing icon, aliases included, is enlarged by half the border on
			// every side, and the first default-size cell that touches none of them is returned.
			// With no icons the start point is returned at once.
			if (startX < 0) startX = 0;
			if (startY < 0) startY = 0;
			Point iconPos = new Point(startX, startY);

			if (LiveViewControl != null && LiveViewControl.Icons.Count > 0) {
				// A grid spacing of 0 falls back to a 20-pixel border.
				int BOARDER = LiveViewControl.GridSpace == 0 ? 20 : (int)LiveViewControl.GridSpace;
				Size iconSize = IconConstants.DefaultIconSize;
				// generate list
				List<Rectangle> collection = LiveViewControl.IconsWithAlias
					.Select(c => new Rectangle((int)c.Location.X - BOARDER / 2, (int)c.Location.Y - BOARDER / 2, c.Size.Width + BOARDER, c.Size.Height + BOARDER))
					.Where(c => c.Bottom >= iconPos.Y)
					.ToList();
				Rectangle selection = new Rectangle(iconPos, iconSize);
				while (collection.Any(c => c.IntersectsWith(selection))) {
					// set next frame
					iconPos.X += iconSize.Width + BOARDER;
					// The row wraps against the window Width, not the control width. Example with
					// border 20, icon width 64 and Width 300: x steps 0, 84, 168, then 252, and
					// since 252 + 64 = 316 > 280, x resets to 0 and y grows by the icon height
					// plus 20.
					if (iconPos.X + iconSize.Width > Width - BOARDER) {
						iconPos.X = 0;
						iconPos.Y += iconSize.Height + BOARDER;
						// optimierung
						collection.RemoveAll(c => c.Bottom < iconPos.Y);
					}
					// get new selection field
					selection = new Rectangle(iconPos, iconSize);
				}
			}

			return iconPos;
		}

		/// <summary>
		/// One bag per property ID. Mapping the same ID again replaces the earlier bag through the
		/// indexer, so the icon registered last receives that property's messages.
		/// </summary>
		private PropertyBag addPropertyMapping(String propertyID, String deviceID, org.symefen.lumos.Kernel.DeviceProperties.EPropertyType type, IDeviceOrBeamIconFacade icon) {
			lock (this) {
				var bag = new PropertyBag();
				bag.Icon = icon;
				bag.type = type;
				bag.DeviceID = deviceID;
				bag.PropertyID = propertyID;
				_property_bag_mapping[propertyID] = bag;
				return bag;
			}
		}

		/// <summary>
		/// Collects the selected IDs, resolving alias icons to their owner's ID. Only a selection
		/// that differs from the buffer restarts the timer, and setting Enabled false then true
		/// resets the 500 ms countdown, so a burst of changes results in one kernel call after they
		/// settle.
		/// </summary>
		private void onSelectionChanged(object sender, EventArgs args) {
			if (LiveViewControl == null) return;
			var selectedDevices =
				LiveViewControl.SelectedIcons
					.Select(c => (c is AliasIcon) ? ((AliasIcon)c).Owner.ID : c.ID)
					.ToArray();
			if (selectionTimerBuffer == null || !selectionTimerBuffer.EqualsContent(selectedDevices)) {
				selectionTimerBuffer = selectedDevices;
				if (USE_SELECTION_TIMER) {
					selectionTimer.Enabled = false;
					selectionTimer.Enabled = true;
				} else
					selectionTimer_Tick(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A second click on the same icon with Shift selects all devices of the same model.
		/// Clicking a different icon resets the Alt group-cycling index to 0.
		/// </summary>
		private void onIconClicked(object sender, IconEventArgs args) {
			//---------------------
			// Double-Click should mark all rest devices of same Model.
			//---------------------
			if (lastClicked == args.Icon) {
				if ((ModifierKeys & Keys.Shift) == Keys.Shift) {
					lastClicked = null;
					SelectAllDevicesOfSameModell(args.Icon);
				}
			} else
				lastGroupIndex = 0;
			lastClicked = args.Icon;
		}

		/// <summary>
		/// Acts only on a repeated click on the same icon. Shift cancels the normal selection and
		/// selects all same-model devices. Alt cancels it and selects the next group of this view
		/// that contains the device, ordered by group number and wrapping. Example: groups 3, 5 and
		/// 7 give 3, 5, 7, 3 on successive Alt-clicks.
		/// </summary>
		private void onIconSelecting(object sender, IconCancelEventArgs args) {
			//---------------------
			// Double-Click should mark all rest devices of same Model.
			//---------------------
			if (lastClicked == args.Icon)
			{
				if ((ModifierKeys & Keys.Shift) == Keys.Shift)
				{
					//Cancel selecting:
					args.Cancel = true;
					lastClicked = null;
					SelectAllDevicesOfSameModell(args.Icon);
				}
				else if ((ModifierKeys & Keys.Alt) == Keys.Alt)
				{
					if (LiveViewControl != null)
					{
						//Cancel selecting:
						args.Cancel = true;

						// order groups of this view by number
						LiveViewControl.SuspendSelectionChange();
						LiveViewControl.DeselectAll();
						var selectableGroups = ConnectionManager.getInstance().GuiSession.DeviceGroups
                            .Where(c => Metadata.DeviceGroups.Any(d => d.DeviceGroupID.Equals(c.ID)))
							.Where(c => c.GUIDevices.Select(d => d.ID).Contains(args.Icon.ID))
							.OrderBy(c => c.Number)
							.Select(c => c.ID).ToList();
						if (selectableGroups.Count > 0) {
							// select all groups
							if (lastGroupIndex >= selectableGroups.Count) {
								lastGroupIndex = 0;
							}
							var ico = _group_icon_mapping[selectableGroups[lastGroupIndex]];
							LiveViewControl.SelectIcons(new[] { ico.MemberIcon }, false);
							++lastGroupIndex;
						}
						LiveViewControl.ResumeSelectionChange(true);
					}
				}
			}
		}

		/// <summary>
		/// Starts from an empty selection, keeps this view's devices whose Model equals the clicked
		/// device's, selects their icons and orders the selection by device number. If the clicked
		/// icon is not a known device, only the deselection remains. The change is announced on
		/// resume.
		/// </summary>
		private void SelectAllDevicesOfSameModell(IIcon icon) {
			if (LiveViewControl == null) return;
			LiveViewControl.SuspendSelectionChange();
			LiveViewControl.DeselectAll();
		    IDeviceFacade f = ConnectionManager.getInstance().GuiSession.GetDeviceByID(icon.ID);
			if (f != null)
			{
				var ids = Metadata.Devices.Select(c => c.DeviceID).ToHashSet();
				//delete all unmatching ids
				ids.RemoveWhere(c =>
				{
				    IDeviceFacade device = ConnectionManager.getInstance().GuiSession.GetDeviceByID(c);
					return device == null || !Equals(device.Model, f.Model);
				});
				var iconsSameModell = _fixture_icon_mapping
					.Where(c => ids.Contains(c.Key))
					.Select(c => c.Value.MemberIcon)
					.ToArray();
				LiveViewControl.SelectIcons(iconsSameModell);
				LiveViewControl.SortSelectedIcons(SortByDeviceNumber);
			}
			LiveViewControl.ResumeSelectionChange(true);
		}


		/// <summary>
		/// handles the change of section by other LiveView
		/// </summary>
		private void onSelectedDeviceGroupChangedByOtherSource(object sender, EventArgs args) {
			// Mirrors a selection made elsewhere without raising this view's own change event
			// (fireEvent false). A temporary group shows its member groups plus the devices not
			// covered by its subgroups. A non-temporary group selects only its own icon and clears
			// the device selection. A null selection changes nothing.
			var session = (ISessionFacade)sender;
			var g = session.SelectedDeviceGroup;
            if (g != null && g.Temporary)
            {
                SelectDeviceGroups(deselectRest: true, suspendSelectionChange: true, fireEvent: false, deviceGroupIDs: g.GUIGroups.Select(d => d.ID).ToArray());
                SelectDevices(deselectRest: true, suspendSelectionChange: true, fireEvent: false, deviceIDs: g.GUIDevicesWithoutSubgroups.Select(d => d.ID).ToArray());
            }
            else if (g != null)
            {
                SelectDeviceGroups(deselectRest: true, suspendSelectionChange: true, fireEvent: false, deviceGroupIDs: new string[] { g.ID });
                SelectDevices(deselectRest: true, suspendSelectionChange: true, fireEvent: false, deviceIDs: new string[0]);
            }
		}

		/// <summary>
		/// One-shot handler armed by selectionTimer_Tick just before this view sends its own
		/// selection. It swaps itself back for the other-source handler, so the echo of this view's
		/// change is not applied again, then highlights the new group's FQN, or clears the
		/// highlight, and refreshes the enabled state of the actions.
		/// </summary>
		private void onSelectedDeviceGroupChangedByThisStageView(object sender, EventArgs args) {
			var session = (ISessionFacade)sender;
			session.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChangedByThisStageView;
			session.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChangedByOtherSource;
			session.SelectedDeviceGroupChanged += onSelectedDeviceGroupChangedByOtherSource;
			IDeviceGroupFacade group = session.SelectedDeviceGroup;
			if (group != null) {
				WindowManager.getInstance().HighlightedFQN = group.FQN;
			} else
				WindowManager.getInstance().HighlightedFQN = null;
			Actions.GuiActionManager.getInstance().tryRefreshActionContainer(Metadata.LiveViewID, GuiActions.ERefreshFlags.ENABLED);
		}

		/// <summary>
		/// Renames the matching icon. An event for an object without an icon here detaches the
		/// handler from that object.
		/// </summary>
		private void onDeviceOrGroupNameChanged(object sender, String newValue) {
			if (sender is IDeviceFacade) {
				IDeviceFacade device = (IDeviceFacade)sender;
				DeviceIconFacade ifacade;
				if (_fixture_icon_mapping.TryGetValue(device.ID, out ifacade))
					ifacade.Name = newValue;
				else device.NameChanged -= onDeviceOrGroupNameChanged;
			} else if (sender is IDeviceGroupFacade) {
				IDeviceGroupFacade group = (IDeviceGroupFacade)sender;
				GroupIconFacade ifacade;
				if (_group_icon_mapping.TryGetValue(group.ID, out ifacade))
					ifacade.Name = newValue;
				else group.NameChanged -= onDeviceOrGroupNameChanged;
			}
		}

		/// <summary>
		/// Serves both ParameterChanged and FacadeParameterChanged. The device color is applied
		/// only when the device has no COLOR property, because a color property already drives the
		/// beam color.
		/// </summary>
		private void onDeviceParameterChanged(object sender, String parameterName, Object newValue) {
			if (sender is IDeviceFacade) {
				IDeviceFacade device = (IDeviceFacade)sender;
				if (_fixture_icon_mapping.ContainsKey(device.ID)) {
					DeviceIconFacade ifacade = _fixture_icon_mapping[device.ID];
					if (parameterName.Equals(DeviceParameter.PARA_DEVICE_COLOR)
						&& newValue is DeviceColor
						&& !device.GUIProperties.Any(c => c.PropertyType == org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.COLOR)) {
						DeviceColor dc = (DeviceColor)newValue;
						ifacade.BeamColor = dc.Color;
					}
					if (parameterName.Equals(DeviceParameter.PARA_DEVICE_IMAGE)
						&& newValue is DeviceImage
						&& device.getDisplayTypeForLiveView(Metadata.LiveViewID) == EDeviceDisplayType.IMAGE)
						setImageForDevice(ifacade, (string)(DeviceImage)newValue);
					if (parameterName.Equals(DeviceParameter.PARA_DEVICE_NUMBER)
						&& newValue is UInt32) {
						ifacade.Number = newValue.ToString();
					}
					if (parameterName.StartsWith(Metadata.LiveViewID)) {
						if (parameterName.EndsWith(FacadeParameter.PARA_DEVICE_DISPLAY_TYPE)
							&& newValue is EDeviceDisplayType) {
							ifacade.DisplayType = (EDeviceDisplayType)newValue;
							// Switching to IMAGE display in this view also loads the device's
							// image into the icon.
							if (Equals(newValue, EDeviceDisplayType.IMAGE))
								setImageForDevice(ifacade, (string)device.Image);
						}
						if (parameterName.EndsWith(FacadeParameter.PARA_SIZE)
							&& newValue is Size)
						{
							ifacade.Size = (Size)newValue;
						}
						if (parameterName.EndsWith(FacadeParameter.PARA_POSITION)
							&& newValue is Point)
						{
							ifacade.Location = (Point)newValue;
						}
						ifacade.CalculateBounds();
					}
					// A disabled device shows the forbidden overlay, and enabling it clears the
					// overlay.
					if (parameterName.Equals(DeviceParameter.PARA_DEVICE_ENABLED) && newValue is bool) {
						ifacade.ShowForbidden = !(bool)newValue;
					}
				}
			}
		}

		/// <summary>
		/// The same scheme for groups: number and image, then the view-specific position, display
		/// type and size, which apply only to parameters named with this LiveViewID prefix.
		/// </summary>
		private void onGroupParameterChanged(object sender, String parameterName, Object newValue) {
			if (sender is IDeviceGroupFacade) {
				IDeviceGroupFacade group = (IDeviceGroupFacade)sender;
				if (_group_icon_mapping.ContainsKey(group.ID)) {
					GroupIconFacade ifacade = _group_icon_mapping[group.ID];
					if (parameterName.Equals(GroupParameter.PARA_GROUP_NUMBER) && newValue is UInt32) {
						ifacade.Number = newValue.ToString();
					}
					if (parameterName.Equals(GroupParameter.PARA_GROUP_IMAGE)
						&& newValue is DeviceImage
						&& group.getDisplayTypeForLiveView(Metadata.LiveViewID) == EDeviceDisplayType.IMAGE)
						setImageForDevice(ifacade, (string)(DeviceImage)newValue);
					if (parameterName.StartsWith(Metadata.LiveViewID)) {
						if (parameterName.EndsWith(FacadeParameter.PARA_POSITION)
							&& newValue is Point)
						{
							ifacade.Location = (Point)newValue;
						}
						if (parameterName.EndsWith(FacadeParameter.PARA_DEVICE_DISPLAY_TYPE)
							&& newValue is EDeviceDisplayType) {
							ifacade.DisplayType = (EDeviceDisplayType)newValue;
							if (Equals(newValue, EDeviceDisplayType.IMAGE)) {
								DeviceImage image = group.Image;
								if (image != null) setImageForDevice(ifacade, (string)image);
							}
						}
						if (parameterName.EndsWith(FacadeParameter.PARA_SIZE)
							&& newValue is Size)
						{
							ifacade.Size = (Size)newValue;
						}
						if (parameterName.EndsWith(FacadeParameter.PARA_POSITION)
							&& newValue is Point)
						{
							ifacade.Location = (Point)newValue;
						}
					}
				}
			}
		}
        /// <summary>
        /// Handles a changed custom image of a device.
        /// </summary>
        private void onCustomImageChanged(object sender, System.Drawing.Image newValue)
        {
            // Only logs when the device shows CUSTOM_IMAGE in this view; the icon is not changed
            // here. A device without an icon here has the handler detached.
            if (sender is IDeviceFacade)
            {
                IDeviceFacade device = (IDeviceFacade)sender;
                if (_fixture_icon_mapping.ContainsKey(device.ID))
                {
                    DeviceIconFacade ifacade = _fixture_icon_mapping[device.ID];
                    var type = device.getDisplayTypeForLiveView(Metadata.LiveViewID);
                    if (type.HasValue == true && type.Value == EDeviceDisplayType.CUSTOM_IMAGE)
                    {
                        //This should be done by setDisplayTypeForLiveView
                        log.Error("Setting Custom Image for Device {0}", device.ID);
                    }
                }
                else
                    device.CustomImageChanged -= onCustomImageChanged;
            }
        }

        #region Event handling

        /// <summary>
        /// Called for the PropertyValueChanged subscription registered in listen; every other
        /// message type is ignored.
        /// </summary>
        void IMessageListener.onMessage(IMessage message) {
			if (message is PropertyValueChangeMessage)
				processPropertyMessage((PropertyValueChangeMessage)message);
		}

		/// <summary>
		/// Handles messages related to icon visualisation.
		/// </summary>
		/// <param name="m"></param>
		private void processPropertyMessage(PropertyValueChangeMessage m) {
			// Messages for properties without a bag are dropped, so only mapped properties of
			// devices in this view update icons.
			log.Debug("Received Message {0}", m);

			PropertyBag bag;
			if (m == null || !_property_bag_mapping.TryGetValue(m.PropertyID, out bag))
				return;

			// works for either beam or device properties
			Func<IDevicePropertyFacade> getPropDelegate =
				() => {
					var device = ConnectionManager.getInstance().GuiSession.GetDeviceByID(m.DeviceID);
					var prop =
						device.GUIProperties.Traverse(c => c.GUISubProperties).FirstOrDefault(c => c.ID.Equals(m.PropertyID)
						);
					if (prop == null) log.Debug("Could not find PropertyFacade for Property {0}, Device: {1}", m.PropertyID, device);
					return prop;
				};
			// Locking the bag serialises updates to the same icon arriving through this method.
			lock (bag) {
				SetValueIntoBag(bag, getPropDelegate, m.NewValue);
			}
		}

		/// <summary>
		/// Converts the raw value by the bag's type into the icon's units: percentages to 0..1
		/// (INTENSITY 50.0 becomes 0.5f), booleans to 1/0 or to the shutter state, Kelvin and
		/// pan/tilt to floats. A failing cast throws inside the try and is logged, leaving the icon
		/// unchanged.
		/// </summary>
		private void SetValueIntoBag(PropertyBag bag, Func<IDevicePropertyFacade> getPropDelegate, object newValue) {
			try {
				switch (bag.type) {
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.BOOLEAN:
						bag.Icon.Intensity = (float)((bool)(LumosBoolean)newValue ? 1 : 0);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.INTENSITY:
						bag.Icon.Intensity = (float)((double)newValue / 100d);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.COLOR:
						if (newValue is LumosColor) {
							var val = (LumosColor)newValue;
							bag.Icon.BeamColor = val.ToStageViewColor();
						}
						break;
                    case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.COLOR_TEMPERATURE:
                        if (newValue is Kelvin) {
                            bag.Icon.ColorTemp = (float)(Kelvin)newValue;
                        }
                        break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.POSITION:
						var pos = (Position)newValue;
						bag.Icon.SetPosition((float)pos.Pan, (float)pos.Tilt);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.PAN:
						bag.Icon.Pan = (float)(double)newValue;
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.TILT:
						bag.Icon.Tilt = (float)(double)newValue;
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.SHUTTER:
						bag.Icon.Shutter = (bool)((LumosBoolean)newValue);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.STROBE:
					    bag.Icon.SetStrobe(newValue as Strobe);
					    break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.IRIS:
						bag.Icon.Iris = (float)((double)newValue / 100d);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.BLADES:
						bag.Icon.SetBlades(newValue as Blades);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.BLADES_INDEX:
						bag.Icon.BladesIndex = (float)(double)newValue;
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.GOBO:
						bag.Icon.SetGoboNames(newValue as LumosGobo);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.GOBO_ROTATION:
						bag.Icon.SetGoboRotations(newValue as LumosDouble);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.GOBO_INDEX:
						bag.Icon.SetGoboIndexes(newValue as LumosDouble);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.MATRIX:
						bag.Icon.SetMatrix(newValue as Matrix);
						break;
					case org.symefen.lumos.Kernel.DeviceProperties.EPropertyType.RADIX:
						bag.Icon.SetRadix(newValue as Radix);
						break;
					default:
						break;
				}
			} catch (Exception ex) {
				log.Error("Error in LiveView: {0}", ex, ex.Message);
			}
		}
		#endregion
		#region Events

		/// <summary>
		/// Enforce to relisten to default message observed as well as refreshing devices when the window is reselected.
		/// </summary>
		private void LiveStageView_VisibleChanged(object sender, EventArgs e) {
			// Showing the window resumes messages and pulls the current values, because nothing
			// was received while it was hidden. Hiding stops messages and saves the icon
			// positions.
			if (Visible) {
				listen(true);
				RefreshDeviceValues();
			} else {
				listen(false);
				WritePositionsFacadeParameters();
			}
		}

		/// <summary>
		/// Ctrl+A toggles between selecting devices and groups, Ctrl+C remembers the selected
		/// group, and Ctrl+V pastes its programmer values onto the current group.
		/// </summary>
		private void LiveStageView_KeyDown(object sender, KeyEventArgs e) {
			if (e.Control) {
				switch (e.KeyCode) {
					case Keys.A:
						SelectAll();
						break;
					case Keys.C:
						CopySelectedGroupValues();
						break;
					case Keys.V:
						PasteSelectedGroupValues();
						break;
				}
			}
		}

		#endregion

		/// <summary>
		/// Toggles the camera control overlay in the view of the current liveView.
		/// </summary>
		public void ToggleCameraControlOverlay() {
			if (LiveViewControl == null) return;
			LiveViewControl.Camera.ShowCameraControlOverlay = !LiveViewControl.Camera.ShowCameraControlOverlay;
		}

		/// <summary>
		/// Resets the view to the default position in the current liveView.
		/// </summary>
		public void ResetCameraView() {
			if (LiveViewControl == null) return;
			LiveViewControl.ResetCameraView();
		}

		/// <summary>
		/// Selects all Icons in the view of the current liveView.
		/// </summary>
		public void SelectAll() {
			// Alternates on each call between devices and groups, always replacing the previous
			// selection. The flag flips even when the map was empty.
			if (LiveViewControl == null) return;
			LiveViewControl.SuspendSelectionChange();
			LiveViewControl.DeselectAll();
			if (selectDevicesOnControlA) {
				LiveViewControl.SelectIcons(_fixture_icon_mapping.Values.Select(c => c.MemberIcon).ToArray());
			} else {
				LiveViewControl.SelectIcons(_group_icon_mapping.Values.Select(c => c.MemberIcon).ToArray());
			}
			selectDevicesOnControlA = !selectDevicesOnControlA;
			LiveViewControl.ResumeSelectionChange(true);
		}

		/// <summary>
		/// Copy Programmer - Values from the Current Selected Group. All devices in this group will get the equal programmer values.
		/// </summary>
		public void CopySelectedGroupValues() {
			// The selected group ID and the programmer session name are kept in a static field, so
			// a copy made in one stage view can be pasted in another. Nothing is sent to the
			// kernel yet.
			if (ConnectionManager.getInstance().Connected && ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup != null)
				SelectedGroupID =
				   Pair.Create(ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup.ID, ConnectionManager.getInstance().ProgrammerSession.Name);
		}

		/// <summary>
		/// Sends source programmer, source group, current programmer and target group to
		/// copyProgrammerValues. Does nothing unless ValuePasteGroupID yields a different group.
		/// </summary>
		public void PasteSelectedGroupValues() {
			var gid = ValuePasteGroupID;
			if (!string.IsNullOrEmpty(gid)) {
				var cmd = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "copyProgrammerValues");
				cmd.execute(SelectedGroupID.Right, SelectedGroupID.Left, ConnectionManager.getInstance().ProgrammerSession.Name, gid);
			}
		}

		/// <summary>
		/// Activates or deactivates the listening on the messages.
		/// </summary>
		/// <param name="value">true to be listening</param>
		private void listen(bool value) {
			//Hack: Unable to listen at selectedFixtureFilter when FIXTURE_ID filter is set, or filter will not be asigned at these device_ids
			if (value) {
				// Registers for the mixer's PropertyValueChanged messages and then narrows them
				// with SetMessageFilter; deregistering drops the whole subscription.
				ConnectionManager.getInstance().registerMessageListener(this, "SYMEFENMixer", "PropertyValueChanged");
				SetMessageFilter();
			} else {
				ConnectionManager.getInstance().deregisterMessageListener(this, "SYMEFENMixer", "PropertyValueChanged");
			}
		}

		/// <summary>
		/// Sets up the default message filter
		/// </summary>
		private void SetMessageFilter() {
			lock (this) {
				if (LiveViewControl != null) {
					// The filter passes only messages whose device ID belongs to a device with an
					// icon here. It is rebuilt after every device add or remove; with no control
					// no filter is set.
					MessageFilter selectedFixtureFilter = new MessageFilter(PropertyValueChangeMessage.PARA_DEVICE_ID, EFilterOption.OR_LIST_MATCH, _fixture_icon_mapping.Keys.ToArray());
					ConnectionManager.getInstance().setMessageFilter(selectedFixtureFilter, this, "SYMEFENMixer", "PropertyValueChanged");
				}
			}
		}

		/// <summary>
		/// Refresh the Values and state of the devices in this LiveView.
		/// </summary>
		private void RefreshDeviceValues() {
			// Pulls CurrentOutputValue for every mapped top-level property of the devices that own
			// bags and pushes it through SetValueIntoBag, catching up on changes missed while
			// hidden. A lost connection ends the refresh silently.
			try {

				var session = ConnectionManager.getInstance().GuiSession;
				lock (this) {
					var modifiedDevices = _property_bag_mapping.Values
							.Select(c => c.DeviceID)
							.Distinct()
							.Select(c => session.GetDeviceByID(c))
							.NotNull();
					IEnumerable<IDevicePropertyFacade> props = modifiedDevices
							.SelectMany(c => c.GUIProperties)
							.Where(c => _property_bag_mapping.ContainsKey(c.ID));
					foreach (var prop in props) {
						var propertyFacade = prop;
						Func<IDevicePropertyFacade> getPropDelegate = () => propertyFacade;
						SetValueIntoBag(_property_bag_mapping[propertyFacade.ID], getPropDelegate, propertyFacade.CurrentOutputValue);
					}
				}
			} catch (NotConnectedException) {
				// Eat Exception.
			}
		}

		/// <summary>
		/// Disposes the liveview. Removes the content from the panel and disposes the generated texture data in the graphics device.
		/// </summary>
		/// <param name="sender">Sender generating the event.</param>
		/// <param name="arg">Empty arguments.</param>
		private void LiveStageView_Disposed(object sender, EventArgs args) {
			// SystemEvents.PowerModeChanged is a static event that would keep this window
			// referenced, so it is detached first. connectionClosing then stops listening and
			// clears the icons, and any error is only logged.
			Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
			try {
				connectionClosing();
			} catch (Exception ex) {
				log.Error("Error when Disposing LiveStageView: {0}", ex, ex.Message);
			}
		}

		/// <summary>
		/// Initializes the action containers for this live view
		/// </summary>
		private void initializeActionContainer() {
			// Both context menus come from the action manager; LiveView_Click sets their Tag to
			// this window before showing them.
			menuLV = (ContextMenuStrip)Actions.GuiActionManager.getInstance().getActionContainerProviderContainer(LiveViewManager.getInstance(), LiveViewManager.LIVEVIEW_CONTEXT_CONTAINER_ID);
			menuIcon = (ContextMenuStrip)Actions.GuiActionManager.getInstance().getActionContainerProviderContainer(LiveViewManager.getInstance(), LiveViewManager.ICON_CONTEXT_CONTAINER_ID);
		}

		/// <summary>
		/// While a mouse button is held, for example during a rubber-band selection, the tick waits
		/// and tries again after the next interval. Otherwise it asks the kernel to create the
		/// selected group from the buffered IDs, arming the one-shot handler and removing the
		/// other-source handler first. It then clears the buffer, stops the timer and raises
		/// SelectedDeviceGroupChanged.
		/// </summary>
		private void selectionTimer_Tick(object sender, EventArgs e) {
			if (MouseButtons == 0 || !USE_SELECTION_TIMER) {
				if (ConnectionManager.getInstance().Connected && selectionTimerBuffer != null) {
					try {
						var session = ConnectionManager.getInstance().GuiSession;
						var cmd = session.getCommandInstance(Commands.KernelFactory, Commands.CreateSelectedDeviceGroup);
						session.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChangedByThisStageView;
						session.SelectedDeviceGroupChanged += onSelectedDeviceGroupChangedByThisStageView;
						session.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChangedByOtherSource;
						cmd.execute(session.Name, selectionTimerBuffer, null);
					} catch (NotConnectedException) { // ERROR: not connected. ignore.
					}
				}
				selectionTimerBuffer = null;
				selectionTimer.Enabled = false;

				OnSelectedDeviceGroupChanged();
			}
		}

		private void OnSelectedDeviceGroupChanged() {
			if (SelectedDeviceGroupChanged != null) SelectedDeviceGroupChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Keeps the control filling the content panel whenever the panel resizes, for example when
		/// the toolbar is shown or hidden.
		/// </summary>
		private void toolStripContainer1_ContentPanel_Resize(object sender, EventArgs e) {
			if (LiveViewControl != null) LiveViewControl.Size = toolStripContainer1.ContentPanel.Size;
		}

		#region Sortierung

		/// <summary>
		/// Sort all Icons by their Name
		/// </summary>
		public void SortByName() {
			// Each sort method passes one of the private comparers below to the control, which
			// reorders only the selected icons.
			if (LiveViewControl != null) {
				LiveViewControl.SortSelectedIcons(this.SortByName);
			}
		}

		/// <summary>
		/// Sort all Icons by their DMX Address
		/// </summary>
		public void SortByDMXAddress() {
			if (LiveViewControl != null) {
				LiveViewControl.SortSelectedIcons(this.SortByDMXAddress);
			}
		}

		/// <summary>
		/// Sort all Icons by their Device Number
		/// </summary>
		public void SortByDeviceNumber() {
			if (LiveViewControl != null) {
				LiveViewControl.SortSelectedIcons(this.SortByDeviceNumber);
			}
		}

		/// <summary>
		/// Sort all Icons Horizontal. (Left-Right)
		/// </summary>
		public void SortByHorizon() {
			if (LiveViewControl != null) {
				LiveViewControl.SortSelectedIcons(this.SortByHorizon);
			}
		}

		/// <summary>
		/// Sort all Icons Vertical. (Up-Down)
		/// </summary>
		public void SortByVertical() {
			if (LiveViewControl != null) {
				LiveViewControl.SortSelectedIcons(this.SortByVertical);
			}
		}

		public void SortByShuffle() {
			if (LiveViewControl != null) {
				LiveViewControl.ShuffleSelectedIcons();
			}
		}

		public void SortByFlip() {
			if (LiveViewControl != null) {
				LiveViewControl.FlipSelectedIcons();
			}
		}

		/// <summary>
		/// Compares two device icons by the first digit run when it starts at the same index in
		/// both names, so "Par 9" sorts before "Par 10"; otherwise by ordinal string comparison.
		/// Any pair involving a non-device icon compares as equal (0).
		/// </summary>
		private Int32 SortByName(IIcon i, IIcon j) {
			if (_fixture_icon_mapping.ContainsKey(i.ID) && _fixture_icon_mapping.ContainsKey(j.ID)) {
				var numI = numberRegex.Match(i.Name);
				var numJ = numberRegex.Match(j.Name);
				if (numI.Success && numJ.Success && numI.Index == numJ.Index) {
					Int32 i_nr = Convert.ToInt32(numI.Value);
					Int32 j_nr = Convert.ToInt32(numJ.Value);
					return i_nr.CompareTo(j_nr);
				} else return String.Compare(i.Name, j.Name, StringComparison.Ordinal);
			} else return 0;
		}

		/// <summary>
		/// A pair where either device has no DMX address, or where either icon is not a device,
		/// compares as equal.
		/// </summary>
		private Int32 SortByDMXAddress(IIcon i, IIcon j) {
			if (_fixture_icon_mapping.ContainsKey(i.ID) && _fixture_icon_mapping.ContainsKey(j.ID)) {
                IDeviceFacade fi = ConnectionManager.getInstance().GuiSession.GetDeviceByID(i.ID);
                IDeviceFacade fj = ConnectionManager.getInstance().GuiSession.GetDeviceByID(j.ID);

				var addrI = fi.GetDmxAddress();
				var addrJ = fj.GetDmxAddress();
                if (addrI != null && addrJ != null)
					return addrI.Value.CompareTo(addrJ.Value);
			}
			return 0;
		}

		/// <summary>
		/// Orders device icons by device Number; pairs involving non-device icons compare as equal.
		/// </summary>
		private Int32 SortByDeviceNumber(IIcon i, IIcon j) {
			if (_fixture_icon_mapping.ContainsKey(i.ID) && _fixture_icon_mapping.ContainsKey(j.ID)) {
                IDeviceFacade fi = ConnectionManager.getInstance().GuiSession.GetDeviceByID(i.ID);
                IDeviceFacade fj = ConnectionManager.getInstance().GuiSession.GetDeviceByID(j.ID);
				return fi.Number.CompareTo(fj.Number);
			} else return 0;
		}

		/// <summary>
		/// Uses the position stored for this view (Point.Empty when none), not the live icon
		/// location. X decides first, and Y breaks ties.
		/// </summary>
		private Int32 SortByHorizon(IIcon i, IIcon j) {
			if (_fixture_icon_mapping.ContainsKey(i.ID) && _fixture_icon_mapping.ContainsKey(j.ID)) {
                IDeviceFacade fi = ConnectionManager.getInstance().GuiSession.GetDeviceByID(i.ID);
                IDeviceFacade fj = ConnectionManager.getInstance().GuiSession.GetDeviceByID(j.ID);
                var posI = fi.getPositionForLiveView(Metadata.LiveViewID) ?? Point.Empty;
                var posJ = fj.getPositionForLiveView(Metadata.LiveViewID) ?? Point.Empty;
				Int32 xComparison = posI.X.CompareTo(posJ.X);
				if (xComparison == 0) return posI.Y.CompareTo(posJ.Y);
				else return xComparison;
			} else return 0;
		}

		/// <summary>
		/// Same as SortByHorizon with the axes swapped: Y first, X to break ties.
		/// </summary>
		private Int32 SortByVertical(IIcon i, IIcon j) {
			if (_fixture_icon_mapping.ContainsKey(i.ID) && _fixture_icon_mapping.ContainsKey(j.ID)) {
                IDeviceFacade fi = ConnectionManager.getInstance().GuiSession.GetDeviceByID(i.ID);
                IDeviceFacade fj = ConnectionManager.getInstance().GuiSession.GetDeviceByID(j.ID);
                var posI = fi.getPositionForLiveView(Metadata.LiveViewID) ?? Point.Empty;
                var posJ = fj.getPositionForLiveView(Metadata.LiveViewID) ?? Point.Empty;
				Int32 yComparison = posI.Y.CompareTo(posJ.Y);
				if (yComparison == 0) return posI.X.CompareTo(posJ.X);
				else return yComparison;
			} else return 0;
		}
		#endregion

	    #region Designer

	    /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			// Disposes the designer components and the control; errors from the control's own
			// Dispose are swallowed, as in DestroyLiveViewControl.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			if (disposing && LiveViewControl != null) {
				try { LiveViewControl.Dispose(); } catch { }
				LiveViewControl = null;
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveStageView));
			this.selectionTimer = new System.Windows.Forms.Timer(this.components);
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.cmsDragDrop = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.resetTimer = new System.Windows.Forms.Timer(this.components);
			this.toolStripContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// selectionTimer
			// 
			this.selectionTimer.Interval = 500;
			this.selectionTimer.Tick += new System.EventHandler(this.selectionTimer_Tick);
			// 
			// toolStripContainer1
			// 
			this.toolStripContainer1.BottomToolStripPanelVisible = false;
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(486, 239);
			this.toolStripContainer1.ContentPanel.Resize += new System.EventHandler(this.toolStripContainer1_ContentPanel_Resize);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.LeftToolStripPanelVisible = false;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.RightToolStripPanelVisible = false;
			this.toolStripContainer1.Size = new System.Drawing.Size(486, 264);
			this.toolStripContainer1.TabIndex = 0;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// cmsDragDrop
			// 
			this.cmsDragDrop.Name = "cmsDragDrop";
			this.cmsDragDrop.Size = new System.Drawing.Size(61, 4);
			// 
			// resetTimer
			// 
			this.resetTimer.Interval = 1000;
			this.resetTimer.Tick += new System.EventHandler(this.resetTimer_Tick);
			// 
			// LiveStageView
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(486, 264);
			this.Controls.Add(this.toolStripContainer1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
			this.HideOnClose = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "LiveStageView";
			this.TabText = "Stage View";
			this.Text = "Stage View";
			this.VisibleChanged += new System.EventHandler(this.LiveStageView_VisibleChanged);
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.ResumeLayout(false);

		}//InitializeComponent

        

		#endregion

		#endregion
	}//class
}//namespace
