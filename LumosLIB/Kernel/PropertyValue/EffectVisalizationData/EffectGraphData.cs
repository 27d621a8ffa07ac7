using System;

namespace org.symefen.lumos.Kernel.PropertyValue.EffectVisalizationData
{
    /// <summary>Sampled course of an effect, for drawing: one row of values per dimension.</summary>
    [Serializable]
    public class EffectGraphData
    {
        public EffectGraphData(int cardinality, double[][] values)
        {
            Cardinality = cardinality;
            Values = values;
        }

        /// <summary>Number of dimensions the effect moves (1: a level, 2: e.g. pan/tilt).</summary>
        public int Cardinality { get; private set; }

        public double[][] Values { get; private set; }
    }
}
