/*
 * GUI-side device property: on top of the shared base members, it exposes whether it is global,
 * its HAL metadata, a merged property type, the current GUI value and the current output value as
 * an untyped object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.HAL;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue;

namespace org.symefen.lumos.Kernel.DeviceProperties
{
    public interface IGUIDeviceProperty : IGUIDevicePropertyBase, ILookupable, IParameterable<DevicePropertyParameter>, IStringParameterable
    {
                bool IsGlobal { get; }
        HALDevicePropertyMetadata HALMetadata { get; }
        IGUIPropertyType MergedGUIPropertyType { get; }
        IGUIPropertyValue CurrentGUIValue { get; }
        object CurrentOutputValue { get; }
    }
}
