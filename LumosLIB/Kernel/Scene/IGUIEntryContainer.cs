using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Scene
{
    public interface IGUIEntryContainer : ILookupable
    {
        string ID { get; }
        string Name { get; set; }
    }
}
