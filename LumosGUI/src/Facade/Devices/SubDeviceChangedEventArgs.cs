/*
 * Event data for a changed device that additionally carries its parent's ID, alongside the changed
 * ID and change kind.
 */
using System;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace Lumos.GUI.Facade.Devices
{
    public class SubDeviceChangedEventArgs : DeviceChangedEventArgs
    {
        public readonly String ParentID;

        public SubDeviceChangedEventArgs(String id, String parentId, AbstractChangedMessage.EChangeType type)
            : base(id, type)
        {
            this.ParentID = parentId;
        }
    }
}
