using System;
using System.Runtime.InteropServices;

namespace org.symefen.lumos.Kernel.DMX
{
    /// <summary>
    /// P/Invoke layer over the DasHard library that drives the USBDMX interface. Every action is one
    /// command code (plus the instance number) with a parameter and a buffer.
    /// </summary>
    public static class SoundlightDasHardWrapper
    {
        [DllImport("DasHard.dll", EntryPoint = "DasHardCommand", CallingConvention = CallingConvention.StdCall)]
        public static extern int DasHardCommand(int command, int param, IntPtr bloc);

        [DllImport("DasHard.dll", EntryPoint = "DasHardCommand", CallingConvention = CallingConvention.StdCall)]
        public static extern int DasHardCommand(int command, int param, byte[] bloc);
    }
}
