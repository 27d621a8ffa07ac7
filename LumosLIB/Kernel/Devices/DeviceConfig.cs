/*
 * A serializable pair of string name and value; IGUIDevice exposes a read-only list of them per
 * device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public class DeviceConfig
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
