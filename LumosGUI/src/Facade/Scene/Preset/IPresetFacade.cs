/*
 * Preset facade holding entries, comparable for sorting, with events when its name or its entries
 * change.
 */
using org.symefen.lumos.Kernel.Naming;
using System;

using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Preset;

namespace Lumos.GUI.Facade.Scene.Preset
{
    public interface IPresetFacade : IGUIPreset, IGUIEntryContainer, ILookupable, IComparable<IPresetFacade>
    {
        event FacadeChangedEvent<string> NameChanged;
        event EventHandler PresetEntrysChanged;
    }
}
