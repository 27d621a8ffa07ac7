using System;

namespace Lumos.GUI.Exceptions
{
	/// <summary>
	/// The GUI has no connection to the kernel, or the connection broke during a call.
	/// </summary>
	public class NotConnectedException : Exception
	{
		public NotConnectedException() : base("The GUI is not connected to the kernel.") { }

		public NotConnectedException(string message) : base(message) { }

		public NotConnectedException(Exception innerException) : base(innerException.Message, innerException) { }
	}
}
