/*
 * Serializable node in a tree of property value sources. Each node has an ID, a name, a kind and
 * an optional parent. It also has the IDs of the property, group, device and device property it
 * refers to, and a Used flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.SceneList
{
    [Serializable]
    public class PropertyValueSource
    {
        /// <summary>
        /// Sets only ID, name, type and parent; the referenced IDs stay null and Used stays false
        /// until set.
        /// </summary>
        public PropertyValueSource(string id, string name, EPropertyValueSourceType type, PropertyValueSource parent = null)
        {
            ID = id;
            Name = name;
            Type = type;
            Parent = parent;
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public bool Used { get; set; }
        public PropertyValueSource Parent { get; set; }
        public EPropertyValueSourceType Type { get; set; }
        public string PropertyID { get; set; }
        public string GroupID { get; set; }
        public string DeviceID { get; set; }
        public string DevicePropertyID { get; set; }
    }
}
