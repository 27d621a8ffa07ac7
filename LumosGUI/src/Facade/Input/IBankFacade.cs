/*
 * Bank facade listing its graphs with a settable sort index, and events for graph, name and
 * activity changes.
 */
using org.symefen.lumos.Kernel.Input.v2.Bank;
using org.symefen.lumos.Kernel.Naming;
using System;
using System.Collections.Generic;

namespace Lumos.GUI.Facade.Input
{
    public interface IBankFacade : IGUIBank, ILookupable
    {
        event EventHandler GraphsChanged;
        event EventHandler NameChanged;
        event EventHandler ActiveChanged;

        IEnumerable<IGraphFacade> Graphs { get; }

        int SortIndex { get; set; }
    }
}
