/*
 * The GUI's access to all devices and groups, the global blackout and freeze switches (both
 * readable and settable), and a setter for the fog control state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Project;

namespace org.symefen.lumos.Kernel.Devices
{
    public interface IGUIDeviceManager
    {
        ReadOnlyCollection<IGUIDevice> GUIDevices { get; }
        ReadOnlyCollection<IGUIDeviceGroup> GUIDeviceGroups { get; }
        bool Blackout { get; set; }
        bool Freeze { get; set; }
        void SetFogControlState(EFogControlState state);
    }
}
