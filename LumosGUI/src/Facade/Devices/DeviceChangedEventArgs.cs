/*
 * Immutable event data holding the ID of a changed device and the kind of change, taken from the
 * kernel's changed-message types.
 */
using System;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace Lumos.GUI.Facade.Devices
{
    public class DeviceChangedEventArgs : EventArgs
    {
        public readonly String ID;
        public readonly AbstractChangedMessage.EChangeType Type;

        public DeviceChangedEventArgs(String id, AbstractChangedMessage.EChangeType type) : base()
        {
            this.ID = id;
            this.Type = type;
        }
    }
}
