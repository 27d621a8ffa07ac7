using System.Collections.Generic;
using System.Linq;
using LumosLIB.Kernel;

namespace LumosLIB.GUI.Facade
{
    /// <summary>Something whose parameters can be shown and edited (e.g. in the property grid).</summary>
    public interface IConfigurable
    {
        string ConfigName { get; }
        IEnumerable<GenericParameter> ConfigParameters { get; }
        object getConfigParameter(GenericParameter para);
        void setConfigParameter(GenericParameter para, object value);
        bool testConfigParameter(GenericParameter para, object value);
    }

    public static class ConfigurableTools
    {
        /// <summary>The parameters that all configurables have (same name and type), in the order of the first one.</summary>
        public static IEnumerable<GenericParameter> ParametersMerged(this IEnumerable<IConfigurable> configurables)
        {
            var list = configurables == null ? new List<IConfigurable>() : configurables.Where(c => c != null).ToList();
            if (list.Count == 0)
                return Enumerable.Empty<GenericParameter>();
            var others = list.Skip(1).Select(c => (c.ConfigParameters ?? Enumerable.Empty<GenericParameter>()).ToList()).ToList();
            return (list[0].ConfigParameters ?? Enumerable.Empty<GenericParameter>())
                .Where(p => others.All(o => o.Any(q => q.Name == p.Name && q.ParameterType == p.ParameterType)))
                .ToList();
        }
    }
}
