using System;
using System.Collections.Generic;

namespace org.symefen.lumos.Kernel.PropertyValue.Attachable
{
    /// <summary>Which device properties under a root property of a device group have attachables (effects).</summary>
    [Serializable]
    public class AttachableState
    {
        public string DeviceGroup { get; set; }
        public string RootDeviceProperty { get; set; }
        public IEnumerable<string> DeviceProperties { get; set; }
    }
}
