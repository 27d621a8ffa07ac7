/*
 * Wraps a DMX interface's metadata in a serialisable object, adding a flag that marks it unusable
 * and a flag for its availability.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using DMXLIB;

namespace org.symefen.lumos.Kernel.Plugin
{
    [Serializable]
    public class DMXInterfaceMetadataContainer
    {
        public DMXInterfaceMetadata Metadata { get; set; }
        public bool UnusableInterface { get; set; }
        /// <summary>Whether the interface is attached and working.</summary>
        public bool Available { get; set; }
    }
}
