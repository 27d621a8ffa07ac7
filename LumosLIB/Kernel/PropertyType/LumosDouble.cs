using System;
using System.Collections.Generic;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A numeric property value, one value per slot (e.g. per gobo of a wheel).</summary>
    [Serializable]
    public class LumosDouble
    {
        public LumosDouble(IList<double?> values) { Values = values ?? new double?[0]; }

        public IList<double?> Values { get; private set; }

        public double? MinValue { get { return GetValueFor(0); } }

        public double? GetValueFor(int index)
        {
            return index >= 0 && index < Values.Count ? Values[index] : null;
        }

        public override string ToString() { return string.Join(", ", Values); }
    }
}
