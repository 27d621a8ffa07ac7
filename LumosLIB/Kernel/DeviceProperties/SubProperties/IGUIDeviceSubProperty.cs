/*
 * A sub-property: a lookupable property base that adds a category, a hidden flag, its direct
 * parent and the top-level device property above it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.DeviceProperties.SubProperties
{
    public interface IGUIDeviceSubProperty : IGUIDevicePropertyBase, ILookupable, IParameterable<DevicePropertyParameter>
    {
        string SubPropertyCategory { get; }
            bool Hidden { get; }
        IGUIDevicePropertyBase ParentGUIDeviceProperty { get; }
        IGUIDeviceProperty RootGUIDeviceProperty { get; }
    }
}
