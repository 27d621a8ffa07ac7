/*
 * Identifies a port by its node ID and a port name, with value equality over both parts and a
 * "node.port" string form.
 */
using System;

namespace org.symefen.lumos.Kernel.Input.v2
{
    [Serializable]
    public struct GraphNodePortID : IEquatable<GraphNodePortID>
    {
        public GraphNodePortID(GraphNodeID nodeID, string portID)
        {
            NodeID = nodeID;
            PortID = portID;
        }

        public GraphNodeID NodeID { get; private set; }

        public string PortID { get; private set; }

        public bool Equals(GraphNodePortID other) { return NodeID.Equals(other.NodeID) && string.Equals(PortID, other.PortID); }

        public override bool Equals(object obj) { return obj is GraphNodePortID && Equals((GraphNodePortID)obj); }

        /// <summary>
        /// Uses the same multiply-by-397-then-xor mix as the input IDs; a null port name counts as
        /// 0.
        /// </summary>
        public override int GetHashCode() { return NodeID.GetHashCode() * 397 ^ (PortID == null ? 0 : PortID.GetHashCode()); }

        public override string ToString() { return NodeID + "." + PortID; }
    }
}
