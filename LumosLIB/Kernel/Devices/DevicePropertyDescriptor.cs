using System;
using org.symefen.lumos.Kernel.PropertyType;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.DeviceProperties;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public class DevicePropertyDescriptor
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public EPropertyType PropertyType { get; set; }
        public PropertyTypeDescriptor Type { get; set; }
        // kept as object: under Mono a remote beam deserialized straight into an interface-typed field can't be called
        // through the interface until it is cast (the cast makes the proxy take on the interface)
        private object parentBeam;
        public IGUIDeviceBeam ParentBeam { get { return (IGUIDeviceBeam)parentBeam; } set { parentBeam = value; } }
        public object CurrentUIValue { get; set; }
        public ReadOnlyCollection<DeviceSubPropertyDescriptor> SubProperties { get; set; }
    }
}
