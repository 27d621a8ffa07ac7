/*
 * Builds executor page parameters through GenericParameter; COL_COUNT holds the name of the column
 * count parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Executor
{
    [Serializable]
    public class ExecutorPageParameter : GenericParameter
    {
        public static readonly string COL_COUNT = "Column Count";

        public ExecutorPageParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }
    }
}
