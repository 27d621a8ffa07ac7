using System;

namespace Lumos.GUI.BaseWindow
{
	/// <summary>
	/// When a window may be opened by the WindowManager (see AllowOpenAttribute).
	/// </summary>
	[Flags]
	public enum EAllowOpen
	{
		NEVER = 0,
		ON_STARTUP = 1,
		ON_LAYOUT_CHANGE = 2,
		WHEN_NOT_CONNECTED = 4,
		WHEN_CONNECTED = ON_STARTUP | ON_LAYOUT_CHANGE,
	}
}
