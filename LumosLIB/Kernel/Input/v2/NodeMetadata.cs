using System;
using System.Collections.Generic;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input.v2
{
    [Serializable]
    public class NodeMetadata
    {
        public GraphNodeID ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TypeID { get; set; }
        public ENodeType Type { get; set; }
        public ParameterCategory Category { get; set; }
        public IEnumerable<PortMetadata> Ports { get; set; }
        /// <summary>The value a member node is set to, shown beside its name.</summary>
        public object MemberInputValue { get; set; }
    }
}
