/*
 * Extends the generic parameter with a ShowInTitle flag for graph nodes, and passes the name,
 * type, options and values straight to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input.v2
{
    [Serializable]
    public class GraphNodeParameter : GenericParameter
    {
        public GraphNodeParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }

        /// <summary>The value is shown in the title of the node.</summary>
        public bool ShowInTitle { get; set; }
    }
}
