using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.PropertyValue.Attachable
{
    [Serializable]
    public class AttachableParameterBag
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public AttachableParameterBag(AttachableMetadata value)
        {
            Value = value;
        }

        /// <summary>What the parameters are for (the attachable being dragged or configured).</summary>
        public AttachableMetadata Value { get; private set; }

        public bool Disabled { get; set; }

        /// <summary>Names of the parameters set so far, in the order they were first set.</summary>
        public List<string> Parameters { get; } = new List<string>();

        public object GetParameter(string name)
        {
            object v;
            return _values.TryGetValue(name, out v) ? v : null;
        }

        public void SetParameter(string name, object value)
        {
            if (!_values.ContainsKey(name)) Parameters.Add(name);
            _values[name] = value;
        }
    }
}
