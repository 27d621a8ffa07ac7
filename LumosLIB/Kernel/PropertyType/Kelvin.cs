/*
 * Wraps a temperature as a double, with casts to and from numbers and comparison operators that
 * all go through CompareTo.
 */
using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A colour temperature in kelvin.</summary>
    [Serializable]
    public class Kelvin : IComparable<Kelvin>
    {
        /// <summary>
        /// Min and Max are plain instances; the constructor does not clamp, so values outside
        /// 1000..20000 can still be made.
        /// </summary>
        public static readonly Kelvin Min = new Kelvin(1000);
        public static readonly Kelvin Max = new Kelvin(20000);

        public Kelvin(double value) { Value = value; }

        public double Value { get; private set; }

        public static explicit operator float(Kelvin k) { return (float)k.Value; }

        public static explicit operator double(Kelvin k) { return k.Value; }

        public static explicit operator Kelvin(double v) { return new Kelvin(v); }

        /// <summary>
        /// The comparison operators call CompareTo on the left operand, so a null left side throws,
        /// while a null right side counts as smaller.
        /// </summary>
        public static bool operator >(Kelvin a, Kelvin b) { return a.CompareTo(b) > 0; }

        public static bool operator <(Kelvin a, Kelvin b) { return a.CompareTo(b) < 0; }

        public static bool operator >=(Kelvin a, Kelvin b) { return a.CompareTo(b) >= 0; }

        public static bool operator <=(Kelvin a, Kelvin b) { return a.CompareTo(b) <= 0; }

        public int CompareTo(Kelvin other) { return other == null ? 1 : Value.CompareTo(other.Value); }

        public override string ToString() { return Value + " K"; }
    }
}
