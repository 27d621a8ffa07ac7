/*
 * Members shared by device properties and sub-properties: ID, name and display name, the property
 * kind, the owning device and beam, and the child sub-properties, with DevicePropertyParameter
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DeviceProperties.SubProperties;

namespace org.symefen.lumos.Kernel.DeviceProperties
{
    public interface IGUIDevicePropertyBase : IParameterable<DevicePropertyParameter>
    {
        string ID { get; }
        string Name { get; }
        string DisplayName { get; }
        EPropertyType PropertyType { get; }
        IGUIDevice ParentGUIDevice { get; }
        IGUIDeviceBeam ParentGUIBeam { get; }
        ReadOnlyCollection<IGUIDeviceSubProperty> GUISubProperties { get; }
    }
}
