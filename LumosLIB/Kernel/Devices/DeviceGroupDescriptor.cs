/*
 * A serializable snapshot of a group: its ID, its name, the IDs of its devices, and descriptors of
 * its properties.
 */
using System;
using System.Collections.Generic;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public class DeviceGroupDescriptor
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public ICollection<string> DeviceIDs { get; set; }
        public IEnumerable<DevicePropertyDescriptor> Properties { get; set; }
    }
}
