using System;
using System.Runtime.InteropServices;

namespace org.symefen.lumos.Kernel.DMX {
    ///<summary>
    /// Wrapper for the OpenDMXDLL.dll
    ///</summary>
    public static class EnttecOpenDmxWrapper {
        ///<summary>
        /// Opens a Dmx interface.
        ///</summary>
        ///<returns>
        /// device handle (&gt;= 0) or error code (&lt; 0)
        ///</returns>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ODMX_Open();

        ///<summary>
        /// Opens a Dmx interface at the specified location in the USB system
        ///</summary>
        ///<param name="locationId">Location id to use</param>
        ///<returns>
        /// device handle (&gt;= 0) or error code (&lt; 0)
        ///</returns>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ODMX_OpenLocation(uint locationId);


        ///<summary>
        /// Gets a pointer to the universe to be sent
        ///</summary>
        ///<param name="handle">Device handle</param>
        ///<returns>
        /// Pointer to 513 byte universe to be sent.
        /// Do not directly change byte 0, accessible through this pointer (Not used for transmission).
        /// Do not write above position 512 of the universe
        /// NULL in case of error.
        ///</returns>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ODMX_GetDmxOutUniverse(int handle);

        ///<summary>
        /// Closes the interface.
        ///</summary>
        ///<param name="handle">Device handle</param>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ODMX_Close(int handle);

        ///<summary>
        /// Make this device start sending.
        ///</summary>
        ///<param name="handle">Device handle</param>
        ///<returns>
        /// 0 on Success, -1 on Failure
        ///</returns>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ODMX_StartSending(int handle);

        ///<summary>
        /// Suspends sending
        ///</summary>
        ///<param name="handle">Device handle</param>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ODMX_StopSending(int handle);

        ///<summary>
        /// Make this device start receiving.
        ///</summary>
        ///<param name="handle">Device handle</param>
        ///<param name="dmxInUniverse">Pointer to array of 513. dmxInUniverse[0] not used.</param>
        ///<param name="callback">Callback funtion to be called when a channel changed</param>
        ///<returns>0 on Success, -1 on Failure</returns>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ODMX_StartReceiving(int handle, IntPtr dmxInUniverse,
                                                     ChangedChannel callback);

        ///<summary>
        /// Suspends receiving.
        ///</summary>
        ///<param name="handle">Device handle</param>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ODMX_StopReceiving(int handle);

        ///<summary>
        /// Changes the sent data at the specified position
        ///</summary>
        ///<param name="handle">Device handle</param>
        ///<param name="channel">0..512</param>
        ///<param name="value">0..255</param>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ODMX_SetChannel(int handle, short channel, byte value);

        ///<summary>
        /// Defines the refresh rate at which the device sends.
        ///</summary>
        ///<param name="handle">Device handle</param>
        ///<param name="rate">1..44</param>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ODMX_SetRefreshRate(int handle, int rate);

        ///<summary>
        /// Sets how many channels the device should send. This doesn't effect
        /// the receiving.
        ///</summary>
        ///<param name="handle">Device handle</param>
        ///<param name="channel">1..512</param>
        [DllImport("OpenDMXDLL.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ODMX_SetMaxTransmitChannel(int handle, int channel);

        ///<summary>
        /// Callback for receiving notification.
        ///</summary>
        ///<param name="channel">Changed channel</param>
        ///<param name="value">New Value</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ChangedChannel(int channel, byte value);
    }
}
