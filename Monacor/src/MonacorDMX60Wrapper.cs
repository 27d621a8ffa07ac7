/*
 * Binds DMX60.dll's per-channel output call, with the channel count (64) and identifier that
 * select it.
 */
using System;
using System.Runtime.InteropServices;

namespace org.symefen.lumos.Kernel.DMX
{
	public static class MonacorDMX60Wrapper
	{

		public const UInt16 MAX_CHANNEL = 64;
		public const Byte ID_60 = 3;

		[DllImport("DMX60.dll")]
		public static extern Boolean OutDMX(Byte Channel, Byte Value);
	}
}
