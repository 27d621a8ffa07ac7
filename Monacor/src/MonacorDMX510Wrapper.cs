/*
 * Binds DMX510.dll, which takes all channel values in one byte array per call.
 */
using System;
using System.Runtime.InteropServices;

namespace org.symefen.lumos.Kernel.DMX
{
	public static class MonacorDMX510Wrapper
	{

		public const UInt16 MAX_CHANNEL = 510;
		public const Byte ID_510 = 1;

		[DllImport("DMX510.dll")]
		[return: MarshalAs(UnmanagedType.LPStr)]
		public static extern String GetDMXInterface();

		/// <summary>
		/// The interface passes the buffer's last index as high.
		/// </summary>
		[DllImport("DMX510.dll")]
		public static extern Boolean SetLevel(Byte[] byteArray, Int32 high);

		[DllImport("DMX510.dll")]
		public static extern Int32 GetMaxChannels();
	}
}
