using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;
using org.symefen.lumos.Kernel.Settings;
using WeifenLuo.WinFormsUI.Docking;

namespace Lumos.GUI
{
	/// <summary>
	/// The main window: the main menu, tool strip and status strip (filled by the GuiActionManager
	/// from the action providers) around the DockPanel that holds every BaseWindow.
	/// </summary>
	public class MainForm : LumosForm, IActionContainerProvider
	{
		public static readonly string MAIN_MENU_CONTAINER_ID = "{6E1C42A4-0B1F-4C4E-9C5B-2B1E6C0F3A01}";
		public static readonly string MAIN_STRIP_CONTROL_CONTAINER_ID = "{6E1C42A4-0B1F-4C4E-9C5B-2B1E6C0F3A02}";
		public static readonly string MAIN_STATUS_CONTAINER_ID = "{6E1C42A4-0B1F-4C4E-9C5B-2B1E6C0F3A03}";

		private const string TITLE = "Lumos";

		// the designer's component container: the VisualToolTipManager gives a form's tool strips their tip provider in it
		private readonly System.ComponentModel.IContainer components = new System.ComponentModel.Container();
		private readonly DockPanel _dockPanel;
		private string _projectName;
		private string _fileName;
		private FormBorderStyle _borderBeforeFullScreen;
		private FormWindowState _stateBeforeFullScreen;
		private bool _fullScreen;

		/// <summary>
		/// Runs while the WindowManager is created, before most managers are initialized: only the
		/// DockPanel is set up here, the containers come with initializeActionContainer.
		/// </summary>
		public MainForm()
		{
			Text = TITLE;
			Size = new Size(1280, 800);
			StartPosition = FormStartPosition.CenterScreen;
			KeyPreview = true;

			_dockPanel = new DockPanel();
			_dockPanel.Dock = DockStyle.Fill;
			_dockPanel.DocumentStyle = DocumentStyle.DockingWindow;
			_dockPanel.Theme = new VS2005Theme();
			Controls.Add(_dockPanel);
		}

		public DockPanel DockPanel
		{
			get { return _dockPanel; }
		}

		public string ProjectName
		{
			set
			{
				_projectName = value;
				RefreshTitle();
			}
		}

		public string FileName
		{
			set
			{
				_fileName = value;
				RefreshTitle();
			}
		}

		private void RefreshTitle()
		{
			string title = TITLE;
			if (!string.IsNullOrEmpty(_projectName))
				title = _projectName + " - " + title;
			if (!string.IsNullOrEmpty(_fileName))
				title += " [" + _fileName + "]";
			if (InvokeRequired)
				BeginInvoke(new Action(() => Text = title));
			else
				Text = title;
		}

		/// <summary>
		/// Registers the three main containers with the GuiActionManager and docks their controls:
		/// the menu on top, the tool strip below it and the status strip at the bottom.
		/// </summary>
		public void initializeActionContainer()
		{
			GuiActionManager gam = GuiActionManager.getInstance();
			gam.registerActionContainerProvider(this);

			SuspendLayout();
			Control status = gam.getActionContainerProviderContainer(this, MAIN_STATUS_CONTAINER_ID);
			status.Dock = DockStyle.Bottom;
			Controls.Add(status);
			Control strip = gam.getActionContainerProviderContainer(this, MAIN_STRIP_CONTROL_CONTAINER_ID);
			strip.Dock = DockStyle.Top;
			Controls.Add(strip);
			Control menu = gam.getActionContainerProviderContainer(this, MAIN_MENU_CONTAINER_ID);
			menu.Dock = DockStyle.Top;
			Controls.Add(menu);
			if (menu is MenuStrip)
				MainMenuStrip = (MenuStrip)menu;
			ResumeLayout(true);
		}

		public void ToggleFullScreen()
		{
			if (_fullScreen)
			{
				FormBorderStyle = _borderBeforeFullScreen;
				WindowState = _stateBeforeFullScreen;
			}
			else
			{
				_borderBeforeFullScreen = FormBorderStyle;
				_stateBeforeFullScreen = WindowState;
				FormBorderStyle = FormBorderStyle.None;
				WindowState = FormWindowState.Normal;
				WindowState = FormWindowState.Maximized;
			}
			_fullScreen = !_fullScreen;
		}

		public void TranslateForm()
		{
			RefreshTitle();
		}

		/// <summary>
		/// Registers (hidden) and restores the bounds the WindowManager saves at shutdown.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			SettingsManager sm = SettingsManager.getInstance();
			foreach (string path in new[] { "MainForm.LEFT", "MainForm.TOP", "MainForm.WIDTH", "MainForm.HEIGHT", "MainForm.WINDOW_STATE" })
				sm.registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", path, path) { Hidden = true }, 0);
			int width = sm.getGuiSetting<int>("MainForm.WIDTH", false);
			int height = sm.getGuiSetting<int>("MainForm.HEIGHT", false);
			if (width > 0 && height > 0)
			{
				StartPosition = FormStartPosition.Manual;
				Bounds = new Rectangle(sm.getGuiSetting<int>("MainForm.LEFT", false), sm.getGuiSetting<int>("MainForm.TOP", false), width, height);
			}
			if ((FormWindowState)sm.getGuiSetting<int>("MainForm.WINDOW_STATE", false) == FormWindowState.Maximized)
				WindowState = FormWindowState.Maximized;
		}

		/// <summary>
		/// Connects to the kernel when the user asked for it at start (or when the GUI runs without
		/// network and starts its own kernel).
		/// </summary>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (ConnectionManager.getInstance().AutoConnect || GuiRunManager.getInstance().NoNetwork)
				Task.Run(() => ConnectionManager.getInstance().tryConnect());
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (GuiActionManager.getInstance().handleKeyEvent(keyData))
				return true;
			return base.ProcessCmdKey(ref msg, keyData);
		}

		#region IActionContainerProvider

		public string ID
		{
			get { return GetType().FullName; }
		}

		public event EventHandler<VisibleChangedEventArgs> ContainerVisibleChanged;

		public ReadOnlyCollection<ActionContainerMetadata> ActionContainers
		{
			get
			{
				return new ReadOnlyCollection<ActionContainerMetadata>(new[]
				{
					new ActionContainerMetadata(MAIN_MENU_CONTAINER_ID, EActionContainerType.MENU_STRIP),
					new ActionContainerMetadata(MAIN_STRIP_CONTROL_CONTAINER_ID, EActionContainerType.TOOL_STRIP),
					new ActionContainerMetadata(MAIN_STATUS_CONTAINER_ID, EActionContainerType.STATUS_STRIP),
				});
			}
		}

		public bool getVisible(string containerId)
		{
			return true;
		}

		public object getContext(string containerId)
		{
			return null;
		}

		#endregion
	}
}
