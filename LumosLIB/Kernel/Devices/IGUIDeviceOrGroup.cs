/*
 * The members that devices and groups share, so GUI code can treat both alike: ID, editable name,
 * number, image, procedures and properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.DeviceProperties;

namespace org.symefen.lumos.Kernel.Devices
{
    public interface IGUIDeviceOrGroup : ILookupable
    {
        string ID { get; }
        string Name { get; set; }
        uint Number { get; }
        DeviceImage Image { get; }
        ReadOnlyCollection<ProcedureMetadata> Procedures { get; }
        ReadOnlyCollection<IGUIDeviceProperty> GUIProperties { get; }
    }
}
