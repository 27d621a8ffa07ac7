/*
 * A read-only view of a device for the GUI: its definition data, configuration entries, enabled
 * and parked flags, beams, sub devices and parent. It adds device and string parameters to the
 * members shared with groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Devices
{
    public interface IGUIDevice : IGUIDeviceOrGroup, IParameterable<DeviceParameter>, IStringParameterable
    {
        bool Initialized { get; }
        bool IsSubDevice { get; }
        string Type { get; }
        string Model { get; }
        string Mode { get; }
        string Vendor { get; }
        string Author { get; }
        ReadOnlyCollection<DeviceConfig> DeviceConfigs { get; }
        bool Enabled { get; }
        bool Parked { get; }
        bool IsWrappingDevice { get; }
        ReadOnlyCollection<IGUIDeviceBeam> GUIBeams { get; }
        ReadOnlyCollection<IGUIDevice> GUISubDevices { get; }
        IGUIDevice GUIParentDevice { get; }
    }
}
