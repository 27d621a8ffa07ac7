namespace Lumos.GUI.BaseWindow
{
	/// <summary>
	/// A window that the WindowManager opens by itself at start (every ToolWindow with a public
	/// parameterless constructor, unless its AllowOpenAttribute forbids it).
	/// </summary>
	public abstract class ToolWindow : BaseWindow
	{
		public ToolWindow() : this(true) { }

		public ToolWindow(bool createHandle) : base(createHandle) { }
	}
}
