/*
 * An immutable pair of X and Y factors, shown as "X x Y", e.g. "2 x 0.5".
 */
using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A scale factor on two axes.</summary>
    [Serializable]
    public class Scale
    {
        public Scale(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }

        public override string ToString() { return X + " x " + Y; }
    }
}
