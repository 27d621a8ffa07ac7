/*
 * Input source facade adding lookup and events for display name and category changes.
 */
using System;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Facade.Input
{
    public interface IInputSourceFacade : IInputSource, ILookupable
    {
        event EventHandler DisplayNameChanged;

        event EventHandler CategoryChanged;
    }
}
