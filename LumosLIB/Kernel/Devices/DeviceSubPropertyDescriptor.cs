using System;

namespace org.symefen.lumos.Kernel.Devices
{
    /// <summary>Describes a sub-property (e.g. the red part of a colour) for the property grid.</summary>
    [Serializable]
    public class DeviceSubPropertyDescriptor : DevicePropertyDescriptor
    {
        public string SubPropertyCategory { get; set; }
        public bool Hidden { get; set; }
        public int DisplaySortOrder { get; set; }
    }
}
