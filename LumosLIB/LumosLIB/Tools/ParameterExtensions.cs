using System;
using System.Collections.Generic;
using System.Linq;
using LumosLIB.Kernel;

namespace LumosLIB.Tools
{
    public static class ParameterExtensions
    {
        /// <summary>The parameter with the name, or null.</summary>
        public static T WithName<T>(this IEnumerable<T> parameters, string name) where T : ParameterBase
        {
            return parameters == null ? null : parameters.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>The parameter of the object with the name, or null.</summary>
        public static T WithName<T>(this IParameterable<T> parameterable, string name) where T : ParameterBase
        {
            return WithName(parameterable, name, false);
        }

        /// <summary>The parameter of the object with the name.</summary>
        /// <param name="throwIfMissing">true to throw if there is no such parameter, false to return null</param>
        public static T WithName<T>(this IParameterable<T> parameterable, string name, bool throwIfMissing) where T : ParameterBase
        {
            T p = WithName(parameterable.Parameters, name);
            if (p == null && throwIfMissing)
                throw new KeyNotFoundException("No parameter " + name);
            return p;
        }
    }
}
