using System;
using System.Linq;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A radial pixel layout: rings with a number of segments each, and a level per segment.</summary>
    [Serializable]
    public class Radix
    {
        private Radix(int[] ringSegments)
        {
            RingSegments = ringSegments;
            Values = ringSegments.Select(c => new double[c]).ToArray();
        }

        public int[] RingSegments { get; private set; }

        public double[][] Values { get; private set; }

        /// <summary>The levels ring by ring from the centre, e.g. "1 | 0 0 0 0 0 0 0 0".</summary>
        public override string ToString() { return string.Join(" | ", Values.Select(r => string.Join(" ", r))); }

        public static Radix FromRings(int rings, int segmentsPerRing)
        {
            return new Radix(Enumerable.Repeat(segmentsPerRing, rings).ToArray());
        }

        /// <summary>A radix with the given layout that keeps the levels of the segments both share.</summary>
        public Radix ToNewRingSegments(int[] ringSegments)
        {
            var r = new Radix((int[])ringSegments.Clone());
            for (int i = 0; i < r.Values.Length && i < Values.Length; i++)
                Array.Copy(Values[i], r.Values[i], Math.Min(Values[i].Length, r.Values[i].Length));
            return r;
        }
    }
}
