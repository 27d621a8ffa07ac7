/*
 * Describes one port of a graph node: its ID, direction, category, names and descriptions, whether
 * it starts hidden, and the IDs of the ports connected to it.
 */
using System;

namespace org.symefen.lumos.Kernel.Input.v2
{
    [Serializable]
    public class PortMetadata
    {
        public GraphNodePortID ID { get; set; }
        public bool IsInput { get; set; }
        public LumosLIB.Kernel.ParameterCategory Category { get; set; }
        public string DisplayName { get; set; }
        public string ShortName { get; set; }
        public bool IsDefaultHidden { get; set; }
        public string Description { get; set; }
        public string ShortDescription { get; set; }
        public System.Collections.Generic.IEnumerable<GraphNodePortID> ConnectedPorts { get; set; }
    }
}
