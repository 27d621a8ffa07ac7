using System;

namespace org.symefen.lumos.Kernel.HAL.Lists
{
    /// <summary>A kind of item list the kernel can create.</summary>
    [Serializable]
    public class ItemListMetadata
    {
        public string ListType { get; set; }
        public Type ItemType { get; set; }

        public override string ToString() { return ListType; }
    }
}
