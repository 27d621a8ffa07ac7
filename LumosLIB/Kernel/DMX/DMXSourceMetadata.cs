/*
 * Serializable description of a DMX source: its ID, its name and a sequence of DMX channel
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.DMX
{
    [Serializable]
    public class DMXSourceMetadata
    {
        public string SourceID { get; set; }
        public string SourceName { get; set; }
        public IEnumerable<int> DMXChannels { get; set; }
    }
}
