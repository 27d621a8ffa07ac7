/*
 * Wraps a node ID string in a serializable struct compared by ordinal string equality; Value
 * returns the same string as NodeID.
 */
using System;

namespace org.symefen.lumos.Kernel.Input.v2
{
    [Serializable]
    public struct GraphNodeID : IEquatable<GraphNodeID>
    {
        public GraphNodeID(string nodeID) { NodeID = nodeID; }

        public string NodeID { get; private set; }

        public string Value { get { return NodeID; } }

        public bool Equals(GraphNodeID other) { return string.Equals(NodeID, other.NodeID); }

        public override bool Equals(object obj) { return obj is GraphNodeID && Equals((GraphNodeID)obj); }

        /// <summary>
        /// default(GraphNodeID) has a null NodeID, hashes to 0 and equals only another null-ID
        /// value.
        /// </summary>
        public override int GetHashCode() { return NodeID == null ? 0 : NodeID.GetHashCode(); }

        public override string ToString() { return NodeID; }
    }
}
