/*
 * Declares the GUI's view of a graph: its name, active flag and state, its nodes, and reading,
 * setting and testing of each node's parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Input.v2
{
    public interface IGUIGraph : ILookupable
    {
        string ID { get; }
        string Name { get; set; }
        bool Active { get; set; }
        EGraphState State { get; }
        ReadOnlyCollection<NodeMetadata> Nodes { get; }
        List<GenericParameter> GetNodeParameters(GraphNodeID node);
        object getNodeParameter(GraphNodeID node, GenericParameter parameter);
        /// <summary>
        /// setNodeParameter and testNodeParameter return a nullable bool, so a caller has to handle
        /// null as a third outcome beside true and false.
        /// </summary>
        bool? setNodeParameter(GraphNodeID node, GenericParameter parameter, object value);
        bool? testNodeParameter(GraphNodeID node, GenericParameter parameter, object value);
    }
}
