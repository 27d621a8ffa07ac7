using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.DeviceProperties;

namespace org.symefen.lumos.Kernel.Devices
{
    /// <summary>
    /// A beam of a device as the GUI sees it: its ID, an editable name, its beam number and the
    /// properties it holds.
    /// </summary>
    public interface IGUIDeviceBeam : ILookupable
    {
        string ID { get; }
        string Name { get; set; }
        uint BeamNumber { get; }
        ReadOnlyCollection<IGUIDeviceProperty> GUIProperties { get; }
    }
}
