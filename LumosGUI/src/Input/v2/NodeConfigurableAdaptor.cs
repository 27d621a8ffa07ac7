using System;
using System.Collections.Generic;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Input.v2;
using Lumos.GUI.Facade.Input;

namespace Lumos.GUI.Input.v2
{
    internal class NodeConfigurableAdaptor : IConfigurable
    {
        private readonly NodeMetadata _node;
        private readonly IGraphFacade _facade;

        public NodeConfigurableAdaptor(NodeMetadata meta, IGraphFacade graph)
        {
            if (meta == null) throw new ArgumentNullException(nameof(meta));
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            _node = meta;
            _facade = graph;
        }

        public string ConfigName => _node.Name;

        /// <summary>
        /// Each call casts the facade to IGUIGraph, so a facade that does not implement it throws
        /// InvalidCastException here.
        /// </summary>
        public IEnumerable<GenericParameter> ConfigParameters => ((IGUIGraph)_facade).GetNodeParameters(_node.ID);

        public object getConfigParameter(GenericParameter para)
        {
            return ((IGUIGraph)_facade).getNodeParameter(_node.ID, para);
        }

        public void setConfigParameter(GenericParameter para, object value)
        {
            // Only an explicit false from the graph rejects the value; a true or null test result
            // applies it, matching testConfigParameter.
            if (((IGUIGraph)_facade).testNodeParameter(_node.ID, para, value) != false) ((IGUIGraph)_facade).setNodeParameter(_node.ID, para, value);
        }

        public bool testConfigParameter(GenericParameter para, object value)
        {
            // A null test result counts as valid here, and setConfigParameter applies the value
            // in that case too.
            return ((IGUIGraph)_facade).testNodeParameter(_node.ID, para, value) ?? true;
        }
    }
}
