/*
 * Declares what the GUI sees of a bank: a lookupable element with an ID, an editable name, number
 * and active flag, and the graphs it holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Input.v2;

namespace org.symefen.lumos.Kernel.Input.v2.Bank
{
    public interface IGUIBank : ILookupable
    {
        string ID { get; }
        string Name { get; set; }
        uint Number { get; set; }
        bool Active { get; set; }
        IEnumerable<IGUIGraph> Graphs { get; }
    }
}
