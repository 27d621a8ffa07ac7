/*
 * Declares the native calls of mdmxsvr.dll that open a MiniDMX serial device, set one channel and
 * close it, plus the result codes and the 256- or 512-channel modes they use.
 */
using System;
using System.Runtime.InteropServices;

namespace org.symefen.lumos.Kernel.DMX
{    
    public enum EMDMXReturn
    {
        /// <summary>
        /// OK is the first member, value 0; callers here treat every other code as a failure.
        /// </summary>
        OK,
        ERROR_SERIALPORT,
        ERROR_DEVICENOTFOUND,
        ERROR_CREATETHREAD,
        ERROR_PARAMOUTOFRANGE
    };
    
    public enum EMDMXSerialMode
    { 
        MDMX_256CH,
        
        MDMX_512CH
    }; 

    public static class MiniDMXWrapper
    {
        [DllImport("mdmxsvr.dll", CallingConvention = CallingConvention.StdCall)] 
        public static extern EMDMXReturn MDMX_OpenSerialDevice([MarshalAs(UnmanagedType.LPStr)] string portname, EMDMXSerialMode serialMode);

        [DllImport("mdmxsvr.dll", CallingConvention = CallingConvention.StdCall)] 
        public static extern EMDMXReturn MDMX_SetChannel(Int32 channel, Int32 value);

        [DllImport("mdmxsvr.dll", CallingConvention = CallingConvention.StdCall)] 
        public static extern EMDMXReturn MDMX_GetDMXTansmissions();

        [DllImport("mdmxsvr.dll", CallingConvention = CallingConvention.StdCall)] 
        public static extern EMDMXReturn MDMX_Close();	
    }

}
