/*
 * Describes a named, lookupable list of items: its ID, list type, item type, whether it is the
 * default, and its items with their count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.HAL.Lists
{
    public interface IGUIItemList : ILookupable
    {
        string ID { get; }
        string Name { get; set; }
        bool IsDefault { get; }
        Type ItemType { get; }
        string ListType { get; }
        int ItemsCount { get; }
        IEnumerable<object> Items { get; }
    }
}
