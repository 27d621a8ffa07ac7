/*
 * Serialisable extra data of a DMX interface, holding only a dirty flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Plugin
{
    [Serializable]
    public class DMXInterfaceSpecialData
    {
        public bool Dirty { get; set; }
    }
}
