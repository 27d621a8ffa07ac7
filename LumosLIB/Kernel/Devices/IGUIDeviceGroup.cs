/*
 * A group as the GUI sees it, with group parameters, master and temporary flags, and its members
 * listed as devices, devices without subgroups, subgroups, and devices and groups together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Devices
{
    public interface IGUIDeviceGroup : IGUIDeviceOrGroup, IParameterable<GroupParameter>
    {
        bool GroupMaster { get; }
        bool Temporary { get; }
        ReadOnlyCollection<IGUIDevice> GUIDevices { get; }
        ReadOnlyCollection<IGUIDevice> GUIDevicesWithoutSubgroups { get; }
        ReadOnlyCollection<IGUIDeviceGroup> GUIGroups { get; }
        ReadOnlyCollection<IGUIDeviceOrGroup> GUIDevicesAndGroups { get; }
    }
}
