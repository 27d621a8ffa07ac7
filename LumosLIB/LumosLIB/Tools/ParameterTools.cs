using System;
using System.Linq;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Resource;

namespace LumosLIB.Tools
{
    /// <summary>The name a type is shown with.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class ParameterTools
    {
        /// <summary>Name of the parameter for one flag <paramref name="flag"/> of the flags parameter <paramref name="parameterName"/>.</summary>
        public static string GetFlagsID(string parameterName, string flag)
        {
            return parameterName + "." + flag;
        }

        /// <summary>Saves the value of each parameter of <paramref name="source"/> as value (by parameter name) of <paramref name="item"/>.</summary>
        public static void SaveParameters<T>(IParameterable<T> source, ManagedTreeItem item) where T : ParameterBase
        {
            foreach (T p in source.Parameters ?? Enumerable.Empty<T>())
                item.setValue(p.Name, source.getParameter(p));
        }

        /// <summary>Sets each parameter of <paramref name="target"/> that has a value in <paramref name="item"/>.</summary>
        public static void LoadParameters<T>(IParameterable<T> target, ManagedTreeItem item) where T : ParameterBase
        {
            foreach (T p in (target.Parameters ?? Enumerable.Empty<T>()).ToList())
                if (item.hasValue(p.Name))
                    target.setParameter(p, item.getValue<object>(p.Name));
        }
    }
}
