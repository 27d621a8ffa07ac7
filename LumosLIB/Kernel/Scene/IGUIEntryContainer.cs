/*
 * Shared GUI view of scenes and presets: an ID, an editable name, delay and fade times as fanned
 * values, each with a Down variant, and the ordered entries it holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Scene.Entry;

namespace org.symefen.lumos.Kernel.Scene
{
    public interface IGUIEntryContainer : ILookupable
    {
        string ID { get; }
        string Name { get; set; }
        NumericFannedValue GUIDelay { get; set; }
        NumericFannedValue GUIDelayDown { get; set; }
        NumericFannedValue GUIFade { get; set; }
        NumericFannedValue GUIFadeDown { get; set; }
        ReadOnlyCollection<IGUISceneEntry> GUISceneEntrys { get; }
    }
}
