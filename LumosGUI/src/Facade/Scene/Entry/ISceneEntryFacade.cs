/*
 * Scene entry facade adding fanned delay and fade values that the GUI can read and set.
 */
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Scene.Entry;
using LumosLIB.Kernel.Scene.Fanning;

namespace Lumos.GUI.Facade.Scene.Entry
{
    public interface ISceneEntryFacade : IGUISceneEntry, ILookupable
    {
        NumericFannedValue GUIDelay { get; set; }
        NumericFannedValue GUIFade { get; set; }
    }
}
