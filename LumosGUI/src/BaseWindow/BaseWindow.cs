using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lumos.GUI.Settings;
using Lumos.GUI.Windows;
using LumosLIB.GUI.Windows;
using LumosLIB.Kernel.Log;
using WeifenLuo.WinFormsUI.Docking;

namespace Lumos.GUI.BaseWindow
{
	/// <summary>
	/// A dockable window of the GUI. The WindowManager registers it by its WindowID (also the
	/// persist string of the layout), lists it in the main menu and tells it about the connection
	/// and the project.
	/// </summary>
	public class BaseWindow : DockContent
	{
		public static readonly string FLOTING_WINDOW_SHOW_TASKBAR_ICON = "BASE_WINDOW.FLOTING_WINDOW_SHOW_TASKBAR_ICON";

		protected readonly ILumosLog log;

		protected ILumosLog Logger
		{
			get { return log; }
		}

		private readonly List<ShortcutKeysBag> _shortcutKeys = new List<ShortcutKeysBag>();
		private string _minimizeIcon;

		public BaseWindow() : this(true) { }

		/// <summary>
		/// With createHandle the window handle exists right after construction, so Invoke works
		/// before the window is shown.
		/// </summary>
		public BaseWindow(bool createHandle)
		{
			log = LumosLogger.getInstance(GetType());
			MainFormMenu = MenuType.None;
			// Closed windows are hidden, so their menu entry (or the status bar) shows them again.
			HideOnClose = true;
			if (createHandle)
				CreateHandle();
		}

		public event EventHandler MinimizeIconChanged;

		/// <summary>
		/// The type name, followed by '#' and WindowContentID for windows that exist more than once.
		/// </summary>
		public string WindowID
		{
			get
			{
				string content = WindowContentID;
				return string.IsNullOrEmpty(content) ? GetType().FullName : GetType().FullName + "#" + content;
			}
		}

		protected virtual string WindowContentID
		{
			get { return null; }
		}

		public MenuType MainFormMenu { get; set; }

		public virtual EMenuGroups MenuGroup
		{
			get { return EMenuGroups.Display; }
		}

		public string MenuIconKey { get; set; }

		public bool IsModalWindow { get; set; }

		public bool MinimizeToStatusbar { get; set; }

		public string MinimizeText { get; set; }

		public string MinimizeIcon
		{
			get { return _minimizeIcon ?? MenuIconKey; }
			set
			{
				_minimizeIcon = value;
				MinimizeIconChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public DateTime LastHideTimestamp { get; private set; }

		/// <summary>
		/// The tool strips whose shortcut keys only work while this window is the active one.
		/// </summary>
		protected virtual IEnumerable<ToolStrip> ToolStrips
		{
			get { yield break; }
		}

		protected override string GetPersistString()
		{
			return WindowID;
		}

		public virtual void connectionEstablished() { }

		public virtual void connectionClosing() { }

		public virtual void loadProject() { }

		public virtual void closeProject() { }

		public virtual void saveProject() { }

		/// <summary>
		/// The active window of the DockPanel changed: this window's tool strip shortcuts are on
		/// only while it is the active one.
		/// </summary>
		public virtual void ActiveContentChanged(BaseWindow activeContent)
		{
			if (activeContent == this)
			{
				_shortcutKeys.ForEach(c => c.RestoreShortcutKeys());
				_shortcutKeys.Clear();
			}
			else if (_shortcutKeys.Count == 0)
				saveShortcuts();
		}

		/// <summary>
		/// Keeps the shortcut keys of the window's tool strips and switches them off until the
		/// window becomes the active one.
		/// </summary>
		protected void saveShortcuts()
		{
			foreach (ToolStrip strip in ToolStrips)
				foreach (ToolStripMenuItem item in AllMenuItems(strip.Items))
					if (item.ShortcutKeys != Keys.None)
						_shortcutKeys.Add(new ShortcutKeysBag(item, item.ShortcutKeys, (bag, keys) => ((ToolStripMenuItem)bag.Control).ShortcutKeys = keys));
			_shortcutKeys.ForEach(c => c.ClearShortcutKeys());
		}

		private static IEnumerable<ToolStripMenuItem> AllMenuItems(ToolStripItemCollection items)
		{
			foreach (ToolStripItem item in items)
			{
				if (item is ToolStripMenuItem)
					yield return (ToolStripMenuItem)item;
				if (item is ToolStripDropDownItem)
					foreach (ToolStripMenuItem sub in AllMenuItems(((ToolStripDropDownItem)item).DropDownItems))
						yield return sub;
			}
		}

		protected virtual void OnVisibleChangedHook() { }

		private bool _hookVisible;

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			_hookVisible = Visible;
			OnVisibleChangedHook();
		}

		/// <summary>
		/// Mono raises no VisibleChanged when a window is shown in a dock pane, so the hook is told
		/// here when that made the window visible (or hid it).
		/// </summary>
		private void CheckVisibleHook()
		{
			if (Visible != _hookVisible)
			{
				_hookVisible = Visible;
				OnVisibleChangedHook();
			}
		}

		protected override void SetVisibleCore(bool value)
		{
			base.SetVisibleCore(value);
			CheckVisibleHook();
		}

		protected override void OnDockStateChanged(EventArgs e)
		{
			base.OnDockStateChanged(e);
			if (DockState == DockState.Hidden)
				LastHideTimestamp = DateTime.Now;
			if (DockState == DockState.Float && FloatPane != null && FloatPane.FloatWindow != null)
				FloatPane.FloatWindow.ShowInTaskbar = SettingsManager.getInstance().getGuiSetting<bool>(FLOTING_WINDOW_SHOW_TASKBAR_ICON, false);
		}
	}
}
