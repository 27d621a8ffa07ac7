/*
 * Kind of a preset, reported through IGUISceneEntry.GUIPresetType; five named values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Scene.Preset
{
    public enum EPresetType
    {
        Device,
        Property,
        Global,
        PERMANENT,
        TEMPORARY
    }
}
