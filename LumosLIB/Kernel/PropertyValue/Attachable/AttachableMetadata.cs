/*
 * Serializable data describing an attachable: display name, image, saved ID, group, type, disabled
 * flag, a free Tag object, animation support and cardinality.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.PropertyValue.Attachable
{
    [Serializable]
    public class AttachableMetadata
    {
        public string DisplayName { get; set; }
        public string ImageFile { get; set; }
        public string SavedID { get; set; }
        public string GroupName { get; set; }
        public string Type { get; set; }
        public bool Disabled { get; set; }
        public object Tag { get; set; }
        public bool SupportsAnimation { get; set; }
        public int Cardinality { get; set; }
    }
}
