using System;

namespace Lumos.GUI.Windows.LiveView
{
	/// <summary>
	/// The switchable options of a live view. The SHOW_ names (and LOCK_MOVEMENT) are the same flags as seen by the
	/// stage view. In the shared library, because the kernel keeps the project's stage view
	/// defaults ("Stageview") with this type.
	/// </summary>
	[Flags]
	public enum ELiveViewOptions
	{
		NONE = 0,
		LOCK_MOVEMENT = 1,
		LOCK_ICON_POSITON = LOCK_MOVEMENT,
		DEVICE_NUMBER = 4,
		SHOW_DEVICE_NUMBER = DEVICE_NUMBER,
		SEL_NUMBER = 8,
		SHOW_SELECTION_ID = SEL_NUMBER,
		DEVICE_NAME = 16,
		SHOW_DEVICE_NAME = DEVICE_NAME,
		INTENSITY = 32,
		SHOW_INTENSITY = INTENSITY,
		GRID = 64,
		SHOW_GRID = GRID,
		SHOW_MENU_STRIP = 128,
		SHOW_TOOLBAR = SHOW_MENU_STRIP,
	}
}
