using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Settings;
using LumosLIB.Kernel.Log;

namespace Lumos.GUI.BaseWindow
{
	/// <summary>
	/// A top-level form (dialog) of the GUI.
	/// </summary>
	public class LumosForm : Form
	{
		private static bool _moveToPrimaryScreen;

		protected readonly ILumosLog log;

		public LumosForm()
		{
			log = LumosLogger.getInstance(GetType());
		}

		private string PositionSetting(string name)
		{
			return GetType().FullName + "." + name;
		}

		/// <summary>
		/// Puts the form where SaveWindowPosition left it (nothing is changed if it was never saved).
		/// </summary>
		protected void RestoreWindowPosition(bool restoresize, bool restorelocation)
		{
			SettingsManager sm = SettingsManager.getInstance();
			int width = sm.getGuiSetting<int>(PositionSetting("WIDTH"), false);
			int height = sm.getGuiSetting<int>(PositionSetting("HEIGHT"), false);
			if (width <= 0 || height <= 0)
				return;
			if (restoresize)
				Size = new Size(width, height);
			if (restorelocation)
			{
				StartPosition = FormStartPosition.Manual;
				Location = new Point(sm.getGuiSetting<int>(PositionSetting("LEFT"), false), sm.getGuiSetting<int>(PositionSetting("TOP"), false));
			}
		}

		/// <summary>
		/// Keeps size and location of this kind of form in the GUI settings.
		/// </summary>
		protected void SaveWindowPosition(bool savesize, bool savelocation)
		{
			if (WindowState != FormWindowState.Normal)
				return;
			SettingsManager sm = SettingsManager.getInstance();
			if (savesize || savelocation)
			{
				sm.setUnregisteredGuiSetting(PositionSetting("WIDTH"), Width);
				sm.setUnregisteredGuiSetting(PositionSetting("HEIGHT"), Height);
			}
			if (savelocation)
			{
				sm.setUnregisteredGuiSetting(PositionSetting("LEFT"), Left);
				sm.setUnregisteredGuiSetting(PositionSetting("TOP"), Top);
			}
		}

		/// <summary>
		/// Centres the form on the mouse pointer, inside the screen the pointer is on.
		/// </summary>
		protected void SetWindowPositionByMouse()
		{
			Point mouse = Control.MousePosition;
			Rectangle area = Screen.FromPoint(mouse).WorkingArea;
			int left = Math.Max(area.Left, Math.Min(mouse.X - Width / 2, area.Right - Width));
			int top = Math.Max(area.Top, Math.Min(mouse.Y - Height / 2, area.Bottom - Height));
			StartPosition = FormStartPosition.Manual;
			Location = new Point(left, top);
		}

		/// <summary>
		/// From now on a form that opens outside every screen is moved onto the primary screen.
		/// </summary>
		public static void MoveFloatingWindowsToPrimaryScreenOnNextOpen()
		{
			_moveToPrimaryScreen = true;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (_moveToPrimaryScreen && !Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(Bounds)))
				Location = Screen.PrimaryScreen.WorkingArea.Location;
		}
	}
}
