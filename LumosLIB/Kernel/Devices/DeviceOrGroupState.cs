/*
 * Base for a serializable snapshot of one property value of a device or group. It holds the entry
 * it belongs to (IDs, group and property names), the value itself, a saved flag, the preset it
 * came from, and its property type.
 */
using org.symefen.lumos.Kernel.DeviceProperties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public abstract class DeviceOrGroupState
    {
        public string ID { get; set; }
        public string GroupName { get; set; }
        public string PropertyName { get; set; }
        public string Name { get; set; }
        public string EntryID { get; set; }
        public string GroupID { get; set; }
        public object Value { get; set; }
        public bool Saved { get; set; }
        /// <summary>Name of the preset the value comes from, or null.</summary>
        public string FromPreset { get; set; }
        public EPropertyType PropertyType { get; set; }
    }
}
