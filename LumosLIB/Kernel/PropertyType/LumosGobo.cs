using System;
using System.Collections.Generic;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>The gobos of a wheel, one value per slot.</summary>
    [Serializable]
    public class LumosGobo
    {
        public LumosGobo(IList<Gobo> values) { Values = values ?? new Gobo[0]; }

        public IList<Gobo> Values { get; private set; }

        /// <summary>A value that holds just this gobo.</summary>
        public static explicit operator LumosGobo(Gobo gobo) { return new LumosGobo(gobo == null ? null : new[] { gobo }); }

        public Gobo MinValue { get { return GetValueFor(0); } }

        public Gobo GetValueFor(int index)
        {
            return index >= 0 && index < Values.Count ? Values[index] : null;
        }

        public override string ToString() { return string.Join(", ", Values); }
    }
}
