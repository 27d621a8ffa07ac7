using System;

namespace Lumos.GUI.Exceptions
{
	/// <summary>
	/// Thrown by a window's constructor when the window is not to be opened (for example from a
	/// layout whose content no longer exists); the WindowManager skips it without an error.
	/// </summary>
	public class IgnoreWindowOpenException : Exception
	{
		public IgnoreWindowOpenException(string message) : base(message) { }
	}
}
