/*
 * Binds DMX120.dll's per-channel output call, with the channel count and identifier that select
 * it.
 */
using System;
using System.Runtime.InteropServices;

namespace org.symefen.lumos.Kernel.DMX
{
	public static class MonacorDMX120Wrapper
	{
		public const UInt16 MAX_CHANNEL = 120;
		public const Byte ID_120 = 2;

		[DllImport("DMX120.dll")]
		public static extern Boolean OutDMX(Byte Channel, Byte Value);
	}
}
