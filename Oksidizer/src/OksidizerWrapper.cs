/*
 * Declares the native entry point that drives the device, with command codes passed in and status
 * codes returned through the two enums.
 */
using System;
using System.Runtime.InteropServices;

namespace org.symefen.lumos.Kernel.DMX
{
	public enum EOKSIDCommand
	{
		OPEN = 1,
		CLOSE = 2,
		DMXOUTOFF = 3,
		DMXOUT = 4,
		DMXIN = 8
	}

	public enum EOKSIDReturn
	{
		OK = 1,
		ERROR_COMMAND = -1,
		NOTHING = 2
	}

	public static class OksidizerWrapper
	{
		[DllImport("OksidizerDasHard.dll", EntryPoint = "OksidCommand", CallingConvention = CallingConvention.StdCall)]
		public static extern EOKSIDReturn OksidCommand(EOKSIDCommand command, int parameter, IntPtr buffer);
	}
}
