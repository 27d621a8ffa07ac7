/*
 * GUI view of one entry in a scene or preset: its kind, the device group, property and value it
 * sets, its preset type, and its delay and fade. Delay and fade exist once as fanned values for
 * the whole entry and again as overrides keyed by device ID.
 */
using org.symefen.lumos.Kernel.Scene.Preset;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;
using LumosLIB.Kernel.Scene.Fanning;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Scene.Entry
{
    public interface IGUISceneEntry : ILookupable
    {
        string ID { get; }
        ESceneEntryType Type { get; }
        IGUIDeviceGroup GUIDeviceGroup { get; }
        IGUIDeviceProperty GUIDeviceProperty { get; }
        IGUIPropertyValue GUIPropertyValue { get; }
        EPresetType? GUIPresetType { get; }
        NumericFannedValue GUIDelay { get; set; }
        NumericFannedValue GUIFade { get; set; }
        /// <summary>
        /// Read-only view keyed by device ID; changes go through SetDeviceDelay, and GUIDeviceFade
        /// likewise through SetDeviceFade.
        /// </summary>
        IReadOnlyDictionary<string, long> GUIDeviceDelay { get; }
        IReadOnlyDictionary<string, long> GUIDeviceFade { get; }
        bool SetDeviceDelay(string deviceID, long? delay);
        bool SetDeviceFade(string deviceID, long? fade);
    }
}
