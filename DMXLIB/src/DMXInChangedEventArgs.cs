using System;

namespace DMXLIB
{
    /// <summary>
    /// EventArgs for Generic DMXValueChanged
    /// </summary>
    /// <typeparam name="T">Used Datatype by the Client. Expects either byte or byte[]</typeparam>
    [Serializable]
    public sealed class DMXInChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// The Port of the change. May be as well '0' for port-independent values
        /// </summary>
        public readonly int Port;

        /// <summary>
        /// The Starting address of the change
        /// </summary>
        public readonly int Address;

        /// <summary>
        /// The Value(s) of the change
        /// </summary>
        public readonly T Value;

        /// <summary>
        /// The DMXInterfaceID of the data(for Bridging the DMX-API)
        /// </summary>
        public readonly string InterfaceID;

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="interfaceId"></param>
        /// <param name="port"></param>
        /// <param name="address"></param>
        /// <param name="value"></param>
        public DMXInChangedEventArgs(string interfaceId, int port, int address, T value)
        {
            // Fields are readonly, so the event data cannot be changed by handlers.
            InterfaceID = interfaceId;
            Address = address;
            Port = port;
            Value = value;
        }
    }
}
