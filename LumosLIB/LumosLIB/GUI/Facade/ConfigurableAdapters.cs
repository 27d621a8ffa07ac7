/*
 * Adapts objects to IConfigurable so that their parameters can be edited. MergedConfigurable
 * stands for several configurables at once, and ParameterableConfigurableAdapter wraps an
 * IParameterable<T>. The merged view lists only the parameters that every member shares, through
 * ParametersMerged. Before each read, write or test it swaps the incoming parameter for each
 * member's own instance with the same name and type.
 */
using System.Collections.Generic;
using System.Linq;
using LumosLIB.Kernel;

namespace LumosLIB.GUI.Facade
{
    /// <summary>Shows several configurables as one: their common parameters; a value is shown if all have it, and set on all.</summary>
    public class MergedConfigurable : IConfigurable
    {
        private readonly List<IConfigurable> configurables;

        public MergedConfigurable(IEnumerable<IConfigurable> configurables, string name)
        {
            // Nulls are dropped here so the calls below can dereference each member; the member
            // list is fixed once the object is constructed.
            this.configurables = configurables.Where(c => c != null).ToList();
            ConfigName = name;
        }

        public string ConfigName { get; private set; }

        public IEnumerable<GenericParameter> ConfigParameters
        {
            get { return configurables.ParametersMerged(); }
        }

        private GenericParameter Own(IConfigurable c, GenericParameter p)
        {
            // When this configurable has no parameter with the same name and type, or null
            // parameters, the parameter passed in is used as it is.
            return (c.ConfigParameters ?? Enumerable.Empty<GenericParameter>()).FirstOrDefault(q => q.Name == p.Name && q.ParameterType == p.ParameterType) ?? p;
        }

        /// <returns>the value all have, or null if they differ</returns>
        public object getConfigParameter(GenericParameter para)
        {
            // Distinct uses default equality. For example, the values 5, 5 and 7 give two entries
            // and so null; with no members there are zero entries, also null.
            var values = configurables.Select(c => c.getConfigParameter(Own(c, para))).Distinct().ToList();
            return values.Count == 1 ? values[0] : null;
        }

        public void setConfigParameter(GenericParameter para, object value)
        {
            foreach (IConfigurable c in configurables)
                c.setConfigParameter(Own(c, para), value);
        }

        public bool testConfigParameter(GenericParameter para, object value)
        {
            // With no members, All returns true.
            return configurables.All(c => c.testConfigParameter(Own(c, para), value));
        }
    }

    /// <summary>An object with parameters shown as configurable.</summary>
    public class ParameterableConfigurableAdapter<T> : IConfigurable where T : GenericParameter
    {
        private readonly IParameterable<T> parameterable;

        public ParameterableConfigurableAdapter(IParameterable<T> parameterable, string name)
        {
            this.parameterable = parameterable;
            ConfigName = name;
        }

        public string ConfigName { get; private set; }

        public IEnumerable<GenericParameter> ConfigParameters
        {
            get { return (parameterable.Parameters ?? new List<T>()).Cast<GenericParameter>().ToList(); }
        }

        public object getConfigParameter(GenericParameter para)
        {
            // A parameter of another type reads as null, is ignored by set and fails the test.
            return para is T ? parameterable.getParameter((T)para) : null;
        }

        public void setConfigParameter(GenericParameter para, object value)
        {
            if (para is T)
                parameterable.setParameter((T)para, value);
        }

        public bool testConfigParameter(GenericParameter para, object value)
        {
            return para is T && parameterable.testParameter((T)para, value);
        }
    }
}
