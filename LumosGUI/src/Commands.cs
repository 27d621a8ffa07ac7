namespace Lumos.GUI
{
	/// <summary>
	/// Names of kernel commands the GUI gets through IGUISession.getCommandInstance(factory, name).
	/// </summary>
	public static class Commands
	{
		/// <summary>The factory of the kernel's own commands.</summary>
		public const string KernelFactory = "Kernel";

		/// <summary>
		/// Makes the given devices and groups the session's selected device group
		/// (arguments: session name, selection, null).
		/// </summary>
		public const string CreateSelectedDeviceGroup = "createSelectedDeviceGroup";
	}
}
