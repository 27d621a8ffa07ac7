/*
 * A project-explorer node for a sub-device: it offers no node options, deletes itself by running
 * the kernel's deleteSubDevice command through the current GUI session, and prefixes the base
 * label with "Sub".
 */
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using LumosLIB.GUI.Windows.ProjectExplorer;
using System;
using org.symefen.lumos.Kernel.Command;


namespace Lumos.GUI.Windows
{
    class SubDeviceNode : DeviceNode
    {

        public SubDeviceNode(IDeviceFacade device, String opid)
            : base(device, opid)
        {

        }

        public override ENodeOptions NodeOptions
        {
            get
            {
                return ENodeOptions.None;
            }
        }

        public override Boolean deleteItem()
        {
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                org.symefen.lumos.Kernel.Command.ICommand cmd = session.getCommandInstance(
                    "Kernel",
                    "deleteSubDevice");
                // Passes the device's ID and then its GUI parent's ID; a non-Boolean, non-null
                // result fails the cast and escapes the catch below.
                Boolean? success = (Boolean?)cmd.execute(Device.ID, Device.GUIParentDevice.ID);
                return (success != true);
            }
            catch (NotConnectedException)
            {
            }
            // Reached only after a NotConnectedException.
            return false;
        }

        public override string ToString()
        {
            return "Sub" + base.ToString();
        }
    }
}
