/*
 * Declares the read-only listings the GUI gets from an input manager: class providers, available
 * nodes, banks, and the IDs of registered sources and sinks.
 */
using System.Collections.Generic;
using org.symefen.lumos.Kernel.Input.v2.Bank;

namespace org.symefen.lumos.Kernel.Input.v2
{
    public interface IGUIInputManager
    {
        IEnumerable<IInputClassProvider> RegisteredInputClassProviders { get; }
        IEnumerable<NodeMetadata> AvailableNodes { get; }
        IEnumerable<IGUIBank> RegisteredBanks { get; }
        IEnumerable<string> RegisteredSourceIDs { get; }
        IEnumerable<string> RegisteredSinkIDs { get; }
    }
}
