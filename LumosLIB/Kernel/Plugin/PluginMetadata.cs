/*
 * Serialisable description of a plug-in: its ID, name and whether it is a kernel or GUI plug-in,
 * all set once in the constructor and read-only from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Plugin
{
    [Serializable]
    public class PluginMetadata
    {
        public PluginMetadata(string id, string name, EPluginType type)
        {
            ID = id;
            Name = name;
            Type = type;
        }

        public string ID { get; private set; }
        public string Name { get; private set; }
        public EPluginType Type { get; private set; }
    }
}
