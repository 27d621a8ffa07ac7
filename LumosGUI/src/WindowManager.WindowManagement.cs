/*
 * Runs the main window's docked tool windows: it registers them, shows them, saves and loads their
 * layout, and handles closing the program. Startup creates tool windows by reflection in
 * loadDefaultGuiWindows and registers each by WindowID. A layout then places them, either the one
 * stored in the kernel or the built-in default. Every layout change goes through loadLayout, which
 * can keep the previous layout in layoutUndoBuffer for undoWindowLayout. The highlight, blackout
 * and freeze properties read and write the connected kernel session, returning false and ignoring
 * writes when disconnected. A one-second timer keeps refreshing the status bar until the main form
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using log4net;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Project;
using Lumos.GUI.Properties;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;
using Lumos.GUI.Themes;
using Lumos.GUI.WindowManagement.PE;
using Lumos.GUI.Windows;
using Lumos.GUI.Windows.Various;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Settings;
using org.symefen.lumos.Kernel.Resource;
using WeifenLuo.WinFormsUI.Docking;


namespace Lumos.GUI
{
	public sealed partial class WindowManager : AbstractManagerAndService, IActionProvider, IGuiProjectManager
	{
		/// <summary>
		/// Registered windows keyed by WindowID; each WindowBag also records the last seen dock
		/// state for window_DockStateChanged. Guarded by a lock in the add, remove and list paths.
		/// </summary>
		private readonly Dictionary<string, WindowBag> registeredWindows = new Dictionary<string, WindowBag>();
		/// <summary>
		/// Layout bytes captured before the last loadLayout call with storeOld set; while it is
		/// null, undoWindowLayout does nothing.
		/// </summary>
		private byte[] layoutUndoBuffer = null;


		private readonly List<RecentlyUsedFile> _recentlyUsedFiles = new List<RecentlyUsedFile>();
		private bool highlightEnabled = false;
		/// <summary>
		/// Local copy of the highlighted FQN, updated on every set even when the session is not
		/// told.
		/// </summary>
		private string highlightedFQN = null;
		/// <summary>
		/// Last active dock content, or null when the active content is not a BaseWindow.
		/// </summary>
		private BaseWindow.BaseWindow activeContent = null;
		private readonly Lumos.GUI.WindowManagement.WindowManagerDeskLampSupport _deskLampSupport = new Lumos.GUI.WindowManagement.WindowManagerDeskLampSupport();
		private readonly Lumos.GUI.WindowManagement.WindowManagerFogSupport _fogSupport = new Lumos.GUI.WindowManagement.WindowManagerFogSupport();
		private readonly System.Timers.Timer _statusBarRefreshTimer = new System.Timers.Timer();

		/// <summary>
		/// layoutEmpty is captured right after the main form is created, before any window is
		/// added, so it holds the layout of an empty dock panel.
		/// </summary>
		private WindowManager()
		{
			_MainForm = new MainForm();
			layoutEmpty = getCurrentLayoutStream();
			MainFormWindow.FormClosing += OnMainFormClose;
			MainFormWindow.DockPanel.ActiveContentChanged += OnActiveContentChanged;
			_statusBarRefreshTimer.AutoReset = true;
			_statusBarRefreshTimer.Enabled = true;
			_statusBarRefreshTimer.Interval = 1000;
			// The handler switches the timer off while it refreshes and back on in finally, so a
			// slow refresh does not overlap the next tick, and a failing refresh does not stop
			// later ticks.
			_statusBarRefreshTimer.Elapsed += (sender, args) =>
			{
				try
				{
					_statusBarRefreshTimer.Enabled = false;
					GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STATUS_CONTAINER_ID, ERefreshFlags.UPDATE_DISPLAY | ERefreshFlags.ENABLED | ERefreshFlags.UPDATE_NAME | ERefreshFlags.UPDATE_VALUE);
				}
				finally
				{
					_statusBarRefreshTimer.Enabled = true;
				}
			};
		}

		public MainForm MainFormWindow
		{
			get
			{
				return _MainForm;
			}
		}

		public BaseWindow.BaseWindow ActiveContent
		{
			get
			{
				return activeContent;
			}
		}

		private string AddButtonDestination { get; set; }

		public static WindowManager getInstance()
		{
			return _instance;
		}

		public bool ProjectIO { get; private set; }

		public Boolean StoreActive { get; private set; }

		/// <summary>
		/// Clears the StoreActive flag once an element has been stored.
		/// </summary>
		public void ElementStored()
		{
			StoreActive = false;
		}

		/// <summary>
		/// True only while loadLayout is running its body on the UI thread; the finally block
		/// resets it even if loading fails.
		/// </summary>
		private bool LayoutLoadActive { get; set; }

		#region Window Events

		/// <summary>
		/// The exit dialog is filled from current state and settings, and any answer but Yes
		/// cancels the close. After a Yes, the layout is saved to the kernel before the project,
		/// and a failed project save cancels the close. Kernel flags are set next, and window
		/// bounds last.
		/// </summary>
		private void OnMainFormClose(object sender, FormClosingEventArgs e)
		{
			var dialog = new ProgramExitForm();

			try
			{
				// If a NotConnectedException is thrown partway, the remaining dialog fields keep
				// their defaults and the dialog is still shown.
				dialog.SaveProjectEnabled = ProjectManager.getInstance().IsProjectLoaded;
				dialog.SaveProject = !SettingsManager.getInstance().getGuiSetting<String>(SAVE_PROJECT_SETTING).EqualsIgnoreCase("No");
				// Kernel shutdown is offered only when this GUI holds the sole session counted by
				// getSessionsCount(true).
				dialog.ShutdownKernelEnabled = ConnectionManager.getInstance().Connected && (ConnectionManager.getInstance().GuiSession.getSessionsCount(true) == 1);
				dialog.ShutdownKernel = !SettingsManager.getInstance().getGuiSetting<String>(SHUTDOWN_SERVER_SETTING).EqualsIgnoreCase("No");
				dialog.CloseSessionEnabled = ConnectionManager.getInstance().Connected;
				// Closing the session is preselected unless the setting says "Suspend", and not
				// only when it says "No" like the others.
				dialog.CloseSession = !SettingsManager.getInstance().getGuiSetting<String>(ConnectionManager.SESSION_HANDLING_SETTING).EqualsIgnoreCase("Suspend");
				dialog.FreezeOnCloseEnabled = ConnectionManager.getInstance().Connected;
				dialog.FreezeOnClose = ConnectionManager.getInstance().Connected && SettingsManager.getInstance().getSetting<Boolean>(ESettingsType.Kernel, "KERNEL.FREEZE_ON_SHUTDOWN", false);
			}
			catch (Lumos.GUI.Exceptions.NotConnectedException)
			{
				// Do nothing
			}

			var result = dialog.ShowDialog(MainFormWindow);
			if (result != DialogResult.Yes)
			{
				e.Cancel = true;
				return;
			}

			// Actually closing
			LumosResource layout = new LumosResource(DockDefaultFilename.Name, getCurrentLayoutStream());
			ResourceManager.getInstance().saveResource(org.symefen.lumos.Kernel.Resource.EResourceType.LAYOUT, layout);

			if (dialog.SaveProject == true)
			{
				// saveProjectInKernel_Click returns false when the save did not happen; the window
				// then stays open and the steps below are skipped.
				e.Cancel = !saveProjectInKernel_Click();
				if (e.Cancel)
					return;
			}

			GuiRunManager.getInstance().ShutdownKernel = dialog.ShutdownKernel == true;
			GuiRunManager.getInstance().CloseSession = dialog.CloseSession == true;
			if (dialog.FreezeOnClose == true)
			{
				try
				{
					ConnectionManager.getInstance().GuiSession.DeviceManager.Freeze = true;
				}
				catch (Lumos.GUI.Exceptions.NotConnectedException)
				{
					// Do nothing
				}
			}

			// Bounds are stored only in the Normal state, so a maximized or minimized window does
			// not overwrite the restore position; the state itself is always stored.
			if (MainFormWindow.WindowState == FormWindowState.Normal)
			{
				SettingsManager.getInstance().setGuiSetting("MainForm.LEFT", MainFormWindow.Left);
				SettingsManager.getInstance().setGuiSetting("MainForm.TOP", MainFormWindow.Top);
				SettingsManager.getInstance().setGuiSetting("MainForm.WIDTH", MainFormWindow.Width);
				SettingsManager.getInstance().setGuiSetting("MainForm.HEIGHT", MainFormWindow.Height);
			}
			SettingsManager.getInstance().setGuiSetting("MainForm.WINDOW_STATE", (int)MainFormWindow.WindowState);

			_statusBarRefreshTimer.Stop();
			dialog.Dispose();
		}

		/// <summary>
		/// Returns the raw Yes/No/Cancel result; the caller decides what each means.
		/// </summary>
		private DialogResult askSaveProject(string message)
		{
			var result = MessageBox.Show(message, T._("Save project?"), MessageBoxButtons.YesNoCancel,
			                             MessageBoxIcon.Question);
			return result;
		}

		/// <summary>
		/// Every open BaseWindow form is told about the new active content, including forms that
		/// were never registered. A null or non-BaseWindow active content is only logged.
		/// </summary>
		private void OnActiveContentChanged(object sender, EventArgs e)
		{
			activeContent = MainFormWindow.DockPanel.ActiveContent as BaseWindow.BaseWindow;
			if (activeContent != null)
			{
				foreach (BaseWindow.BaseWindow w in OpenGuiWindows)
				{
					w.ActiveContentChanged(activeContent);
				}
			}
			else
			{
				log.Debug("Active Content set to null");
			}
		}

		#endregion

		#region GUI Sync

		public bool HighlightEnabled
		{
			get
			{
				if (ConnectionManager.getInstance().Connected)
					return ((IGUISession)ConnectionManager.getInstance().GuiSession).Highlight;
				else
					return false;
			}
			set
			{
				if (ConnectionManager.getInstance().Connected)
					((IGUISession)ConnectionManager.getInstance().GuiSession).Highlight = value;
			}
		}

		public string HighlightedFQN
		{
			get { return highlightedFQN; }
			// The session is only told when highlighting is on, the connection is up, and the
			// value differs from the local copy. Because the check compares against the local
			// copy, a value stored while highlighting was off is not sent if the same value is set
			// again later.
			set
			{
				if (HighlightEnabled && ConnectionManager.getInstance().Connected
					&& !object.Equals(value, HighlightedFQN))
				{
					((IGUISession)ConnectionManager.getInstance().GuiSession).HighlightedFQN = value;
				}

				highlightedFQN = value;
			}
		}

		public bool BlackoutEnabled
		{
			get
			{
				if (ConnectionManager.getInstance().Connected)
					return ConnectionManager.getInstance().GuiSession.DeviceManager.Blackout;
				return false;
			}
			set
			{
				if (ConnectionManager.getInstance().Connected)
					ConnectionManager.getInstance().GuiSession.DeviceManager.Blackout = value;
			}
		}

		public bool FreezeEnabled
		{
			get
			{
				if (ConnectionManager.getInstance().Connected)
					return ConnectionManager.getInstance().GuiSession.DeviceManager.Freeze;
				return false;
			}
			set
			{
				if (ConnectionManager.getInstance().Connected)
					ConnectionManager.getInstance().GuiSession.DeviceManager.Freeze = value;
			}
		}

		#endregion

		#region Manage GUI Windows

		/// <summary>
		/// Snapshot of registered windows taken under the lock, skipping disposed ones; later
		/// registrations do not change the returned list.
		/// </summary>
		public ReadOnlyCollection<BaseWindow.BaseWindow> GuiWindows
		{
			get
			{
				lock (registeredWindows)
				{
					var ret = registeredWindows.Values
												.Select(c => c.Window)
												.Where(c => !c.IsDisposed)
												.ToList();
					return ret.AsReadOnly();
				}
			}
		}

		/// <summary>
		/// Built from Application.OpenForms rather than the registry, so it can include
		/// unregistered BaseWindow forms and leave out registered ones that are not open.
		/// </summary>
		public ReadOnlyCollection<BaseWindow.BaseWindow> OpenGuiWindows
		{
			get
			{
				var ret = Application.OpenForms.OfType<BaseWindow.BaseWindow>().ToList();
				return ret.AsReadOnly();
			}
		}

		/// <summary>
		/// Null is ignored, and a second window with an existing WindowID throws
		/// AlreadyRegisteredException. After registering, the menu and status bar containers are
		/// rebuilt so actions for the new window appear.
		/// </summary>
		public void AddWindow(BaseWindow.BaseWindow window)
		{
			if (window != null)
			{
				lock (registeredWindows)
				{
					string windowID = window.WindowID;

					if (registeredWindows.ContainsKey(windowID))
						throw new AlreadyRegisteredException(
							"A Window with this ID is already registered: " + windowID);

					// Creates the control before it is registered, so it exists before events are
					// wired and the containers are refreshed.
					if (!window.Created)
						window.CreateControl();
					WindowBag bag = new WindowBag(window);

					registeredWindows.Add(windowID, bag);
					log.Debug("Added Window {0}", window.Text);

                    // AssignEvents unsubscribes before subscribing, so a window is never hooked
                    // twice.
                    AssignEvents(window, true);

					OnActionsChanged();
					GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
					GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STATUS_CONTAINER_ID, ERefreshFlags.ALL);
				}
			}
		}

		/// <summary>
		/// Unknown IDs are ignored silently. Events are removed from the window stored under the
		/// ID, which is the one that was hooked.
		/// </summary>
		public void RemoveWindow(BaseWindow.BaseWindow window)
		{
			if (window != null)
			{
				lock (registeredWindows)
				{
					string windowID = window.WindowID;

					if (registeredWindows.ContainsKey(windowID))
					{
						var bag = registeredWindows[windowID];
                        AssignEvents(bag.Window, false);

						registeredWindows.Remove(windowID);
						log.Debug("Removed Window {0}", window.Text);

						OnActionsChanged();
						GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
						GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STATUS_CONTAINER_ID, ERefreshFlags.ALL);
					}
				}
			}
		}

		/// <summary>
		/// Modal windows block in ShowDialog; all others are docked, with Document as the fallback
		/// state.
		/// </summary>
		public void ShowWindow(BaseWindow.BaseWindow window)
		{
			if (window == null)
				return;

			if (window.IsModalWindow)
				window.ShowDialog(MainFormWindow);
			else
				ShowWindow(window, DockState.Document);
		}

		/// <summary>
		/// Picks the dock state in three steps: the window's current state, then defaultDockState,
		/// then Document or Float. Example: a Hidden window with a default it rejects ends in
		/// Document if it accepts that, else Float. If even that is invalid, only an error is
		/// logged.
		/// </summary>
		public void ShowWindow(BaseWindow.BaseWindow window, DockState defaultDockState)
		{
			if (window == null)
				return;
			DockState ds = window.DockState;
			if (ds == DockState.Unknown || ds == DockState.Hidden || !window.IsDockStateValid(ds)) ds = defaultDockState;
			if (ds == DockState.Unknown || ds == DockState.Hidden || !window.IsDockStateValid(ds)) ds = window.IsDockStateValid(DockState.Document)
			                                                                  	? DockState.Document : DockState.Float;
			if (window.IsDockStateValid(ds))
			{
				// A window with no DockPanel has never been placed in the main panel; a placed
				// window just keeps its current position when shown again.
				if (window.DockPanel == null)
				{
					if (ds != DockState.Float)
						window.Show(MainFormWindow.DockPanel, ds);
					else
					{
						// Float it!
						Size upSize = window.Size;
						// A new floating window keeps its size and opens 50 pixels right of and
						// below the main form's top-left corner.
						Point upLocation = new Point(MainFormWindow.Left + 50, MainFormWindow.Top + 50);
						Rectangle up = new Rectangle(upLocation, upSize);

						window.DockPanel = MainFormWindow.DockPanel;
						window.DockState = DockState.Float;
						window.FloatAt(up);
						window.Show();
					}
				}
				else
				{
					window.Show();
				}
			}
			else
				log.Error("Unable to Show Window {0} because of Invalid DockState {1}!", window, ds);
		}

		/// <summary>
		/// Always detaches both handlers first; with assign set, it attaches them again, so calling
		/// it twice leaves one subscription.
		/// </summary>
		private void AssignEvents(BaseWindow.BaseWindow w, bool assign)
		{
			w.DockStateChanged -= window_DockStateChanged;
			w.MinimizeIconChanged -= window_MinimizeIconChanged;

			if (assign)
			{
				w.DockStateChanged += window_DockStateChanged;
				w.MinimizeIconChanged += window_MinimizeIconChanged;
			}
		}

		/// <summary>
		/// The status bar is refreshed only when a window that minimizes to the status bar enters
		/// or leaves Hidden, e.g. Float to Hidden, but not DockLeft to Float. LastDockState is
		/// updated for every registered window, and a sender that is no longer registered unhooks
		/// itself.
		/// </summary>
		private void window_DockStateChanged(object sender, EventArgs e)
		{
			if (sender is BaseWindow.BaseWindow)
			{
				BaseWindow.BaseWindow wnd = (BaseWindow.BaseWindow)sender;
				if (registeredWindows.ContainsKey(wnd.WindowID))
				{
					var wb = registeredWindows[wnd.WindowID];
					if (wnd.MinimizeToStatusbar && (wnd.DockState != wb.LastDockState))
					{
						// Refresh status bar only if minimized state changed!
						if ((wnd.DockState == DockState.Hidden) || (wb.LastDockState == DockState.Hidden))
							GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STATUS_CONTAINER_ID, ERefreshFlags.ALL);
					}

					wb.LastDockState = wnd.DockState;
				}
				else
					AssignEvents(wnd, false);
			}
		}

		/// <summary>
		/// Only a window hidden into the status bar shows its icon there, so a refresh is needed
		/// only in that case.
		/// </summary>
		private void window_MinimizeIconChanged(object sender, EventArgs e)
		{
			if (sender is BaseWindow.BaseWindow)
			{
				BaseWindow.BaseWindow wnd = (BaseWindow.BaseWindow)sender;
				if (registeredWindows.ContainsKey(wnd.WindowID))
				{
					if (wnd.MinimizeToStatusbar && wnd.DockState == DockState.Hidden)
						GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_STATUS_CONTAINER_ID, ERefreshFlags.ALL);
				}
				else
					AssignEvents(wnd, false);
			}
		}

		#endregion

		#region Window Management

		/// <summary>
		/// Collects every concrete ToolWindow type with an empty public constructor from this
		/// assembly; if some types fail to load, the ones that did load are still used. Failures
		/// inside a constructor are logged and skipped, but other exceptions such as
		/// AlreadyRegisteredException from AddWindow propagate.
		/// </summary>
		private void loadDefaultGuiWindows()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			Type[] types;
			try { types = assembly.GetTypes(); }
			catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }

			int count = 0;

			// The theme is applied before any window is created.
			if (ThemeManager.getInstance().SelectedTheme != null)
				MainFormWindow.DockPanel.Theme = ThemeManager.getInstance().SelectedTheme.WinFormUITheme;

			foreach (Type type in types.Where(c => !c.IsAbstract
					&& c.inherritsType(typeof(ToolWindow))
					&& c.hasEmptyPublicConstructor(false)))
			{

				// Types without AllowOpenAttribute are always opened. With it, ON_STARTUP must be
				// set, and WHEN_NOT_CONNECTED is required only while disconnected.
				if (type.hasAttributeAttached<AllowOpenAttribute>())
				{
					var attr = type.getAttribute<AllowOpenAttribute>();
					if ((attr.AllowOpen & EAllowOpen.ON_STARTUP) == 0)
					{
						// Startup not allowed
						continue;
					}
					if ((attr.AllowOpen & EAllowOpen.WHEN_NOT_CONNECTED) == 0 && !ConnectionManager.getInstance().Connected)
					{
						// Connect state does not match
						continue;
					}
				}

				try
				{
					BaseWindow.ToolWindow w = (BaseWindow.ToolWindow)Activator.CreateInstance(type);
					AddWindow(w);
					count++;
				}
				catch (TargetInvocationException e)
				{
					log.Error("Error creating window {0}", e.InnerException, type);
				}
			}

			log.Info("Successfully loaded {0} Windows.", count);

			// If the kernel layout fails to load, the built-in layout is loaded without consulting
			// the kernel.
			try
			{
				loadDefaultLayout(true, false);
			}
			catch (Exception e)
			{
				// Resource from kernel for some reason broken?
				log.Warn("Stored GUI layout is somehow broken. Reloading default. Error: {0}", e, e.Message);

				// Load default instead without checking Kernel
				loadDefaultLayout(false, false);
			}
		}

		/// <summary>
		/// Reloads with storeOld set, so the undo buffer receives the layout being replaced;
		/// undoing twice returns to where you started.
		/// </summary>
		private void undoWindowLayout()
		{
			if (layoutUndoBuffer != null)
				loadLayout(layoutUndoBuffer, true);
		}

		/// <summary>
		/// Skips the kernel-stored layout and loads the built-in one, keeping the current layout
		/// for undo.
		/// </summary>
		private void resetWindowLayout()
		{
			loadDefaultLayout(false, true);
		}

		/// <summary>
		/// A floating window is left alone if its title bar strip (caption plus border height)
		/// overlaps the primary screen inset by 64 pixels per side. Others are cascaded from
		/// (100,100) in 32-pixel steps. On a 1920x1080 screen at the origin the inset bottom is
		/// 1016, so y passes 916 after 26 windows; the next column then starts at x=196, and each
		/// later column moves 96 pixels right.
		/// </summary>
		private void repositionFloatingWindows()
		{
			LumosForm.MoveFloatingWindowsToPrimaryScreenOnNextOpen();
			var ww = OpenGuiWindows.Where(c => c.DockState == DockState.Float).ToList();

			var ps = Screen.PrimaryScreen;
			int x = 100, y = 100;
			int xh = x + 96;
			var screenRect = new Rectangle(ps.Bounds.X + 64, ps.Bounds.Y + 64, ps.Bounds.Width - 128, ps.Bounds.Height - 128);

			foreach (BaseWindow.BaseWindow lf in ww)
			{
				// Needed for adequat borders
				int borderHeight = SystemInformation.CaptionHeight;
				if (lf.DockHandler != null && lf.DockHandler.FloatPane != null && lf.DockHandler.FloatPane.ParentForm != null)
				{
					switch (lf.DockHandler.FloatPane.ParentForm.FormBorderStyle)
					{
						case FormBorderStyle.None:
							break;
						case FormBorderStyle.Fixed3D:
							borderHeight += SystemInformation.Border3DSize.Height;
							break;
						default:
							borderHeight += SystemInformation.BorderSize.Height;
							break;
					}
				}

				var screenPosition = lf.PointToScreen(lf.Location);
				var nFormRect = new Rectangle(screenPosition, new Size(lf.Width, borderHeight));
				if (nFormRect.IntersectsWith(screenRect))
					continue; // Window is alright!

				var pos = new Point(ps.Bounds.Location.X, ps.Bounds.Location.Y);
				pos.X += x;
				x += 32;
				pos.Y += y;
				y += 32;

				if (x > screenRect.Right - 100 || y > screenRect.Bottom - 100)
				{
					y = 100;
					x = xh;
					xh += 96;
					if (xh > screenRect.Right - 100) { xh = 100; }
				}

				lf.Show(lf.DockPanel, new Rectangle(pos, lf.Size));
			}
		}

		private void loadDefaultLayout(bool check4File, bool storeOld)
		{
			// Uses the kernel's stored layout when asked and when it exists; otherwise it loads
			// the built-in ResourceFiles.DockPanelDefault.
			if (check4File && ResourceManager.getInstance().existsResource(org.symefen.lumos.Kernel.Resource.EResourceType.LAYOUT, DockDefaultFilename))
			{
				var layout = ResourceManager.getInstance().loadResource(EResourceAccess.Kernel, org.symefen.lumos.Kernel.Resource.EResourceType.LAYOUT, DockDefaultFilename);
				loadLayout(layout.RawData, storeOld);
			}
			else
				loadLayout(ResourceFiles.DockPanelDefault, storeOld);
		}

		/// <summary>
		/// Asks for a name until the user chooses. For an existing name, Yes overwrites, No asks
		/// again, and Cancel stops. An OK on a new name or a Yes saves the current layout, rebuilds
		/// the menu and marks the project dirty.
		/// </summary>
		private void saveCurrentLayout()
		{
			var tif = new TextInputForm();
			tif.Headline = T._("Please enter layout name");
			tif.InputText = T._("New layout");
			DialogResult res = DialogResult.None;
			do
			{
				res = tif.ShowDialog(MainFormWindow);
				if (res == DialogResult.OK && layoutBranch.FindRecursive(tif.InputText) != null)
					res = MessageBox.Show(T._("Layout \"{0}\" already exists. Overwrite?", tif.InputText), T._("Overwrite?"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
			}
			while (res == DialogResult.No);

			if (res == DialogResult.OK || res == DialogResult.Yes)
			{
				AddUserDefinedLayout(tif.InputText, getCurrentLayoutStream());
				OnActionsChanged();
				GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ALL);
				Dirty = true;
			}
			tif.Dispose();
		}

		/// <summary>
		/// Serializes the dock panel to UTF-16 XML bytes, the same form that loadLayout reads back.
		/// </summary>
		private byte[] getCurrentLayoutStream()
		{
			using (MemoryStream s = new MemoryStream())
			{
				MainFormWindow.DockPanel.SaveAsXml(s, Encoding.Unicode);
				return s.ToArray();
			}
		}

		/// <summary>
		/// Menu handler: acts only on a left-button release whose tag is a WindowLayout, and keeps
		/// the current layout for undo.
		/// </summary>
		private void loadLayout(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
		{
			if (!down && buttons == EMouseButtons.Left)
			{
				var layout = meta.Tag as Lumos.GUI.WindowManagement.WindowLayout;
				if (layout != null)
				{
					loadLayout(layout.LayoutStream, true);
				}
			}
		}

		/// <summary>
		/// Calls from other threads are queued to the UI thread with BeginInvoke and return before
		/// loading happens. Every content is detached first: registered windows, open windows, then
		/// remaining panel contents, repeated until the panel is empty. LoadFromXml then uses
		/// GetContentFromPersistString to map saved entries back to windows.
		/// </summary>
		private void loadLayout(byte[] data, bool storeOld)
		{
			if (MainFormWindow.InvokeRequired)
				MainFormWindow.BeginInvoke(new Action<byte[], bool>(loadLayout), data, storeOld);
			else
			{
				LayoutLoadActive = true;
				try
				{
					try
					{
						// Enables the undo menu item once a previous layout is held.
						if (storeOld)
						{
							layoutUndoBuffer = getCurrentLayoutStream();
							GuiActionManager.getInstance().tryRefreshActionContainer(MainForm.MAIN_MENU_CONTAINER_ID, ERefreshFlags.ENABLED);
						}

						foreach (var w in GuiWindows.Where(c => c.DockPanel != null))
							w.DockPanel = null;

						foreach (var w in OpenGuiWindows.Where(c => c.DockPanel != null))
							w.DockPanel = null;

						var rest = MainFormWindow.DockPanel.Contents.Cast<DockContent>().ToList();
						while (rest.Count > 0)
						{
							foreach (var c in rest)
								c.DockPanel = null;

							rest = MainFormWindow.DockPanel.Contents.Cast<DockContent>().ToList();
						}

						using (var ms = data.ToMS())
						{
							MainFormWindow.DockPanel.LoadFromXml(ms, GetContentFromPersistString);
						}
					}
					catch (Exception ex)
					{
						log.Error("Unable to load Layout from XML: {0}", ex, ex.Message);
						// A broken layout leaves every window undocked, so the built-in default
						// layout is loaded instead.
						if (!data.SequenceEqual(ResourceFiles.DockPanelDefault))
							loadLayout(ResourceFiles.DockPanelDefault, false);
					}
				}
				finally
				{
					LayoutLoadActive = false;
				}
			}
		}

		/// <summary>
		/// Raises StoreClicked only when it has subscribers.
		/// </summary>
		private void OnStoreClicked( EventArgs e )
		{
			if (StoreClicked!=null) StoreClicked(this, e );
		}

		/// <summary>
		/// Walks dropdown and split-button children depth first and unchecks every
		/// ToolStripMenuItem found; null items are ignored.
		/// </summary>
		private void DecheckAllItems( ToolStripItem item )
		{
			if (item==null) return;
			var dropDownItem = item as ToolStripDropDownItem;
			if (dropDownItem != null)
			{
				foreach (var child in dropDownItem.DropDownItems.OfType<ToolStripItem >()) DecheckAllItems(child);
			}
			var splitButton = item as ToolStripSplitButton;
			if (splitButton != null)
			{
				foreach (var child in splitButton.DropDownItems.OfType<ToolStripItem>())
					DecheckAllItems(child);
			}
			var menuButton = item as ToolStripMenuItem;
			if (menuButton!=null) menuButton.Checked = false;
		}

		#endregion
	}
}
