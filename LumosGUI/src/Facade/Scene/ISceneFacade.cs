/*
 * Scene facade that holds entries, supports lookup and ordering, and raises an event on rename.
 */
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Scene;
using System;

namespace Lumos.GUI.Facade.Scene
{
    public interface ISceneFacade : IGUIScene, IGUIEntryContainer, ILookupable, IComparable<ISceneFacade>
    {
        event FacadeChangedEvent<string> NameChanged;
    }
}
