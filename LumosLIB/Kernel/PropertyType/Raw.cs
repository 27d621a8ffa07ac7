/*
 * A DMX level held as an int, with casts and comparisons.
 */
using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A raw DMX level of a property.</summary>
    [Serializable]
    public class Raw : IComparable<Raw>
    {
        public Raw(int value) { Value = value; }

        public int Value { get; private set; }

        public static explicit operator Raw(int v) { return new Raw(v); }

        /// <summary>
        /// Casting a null Raw to int throws.
        /// </summary>
        public static explicit operator int(Raw r) { return r.Value; }

        /// <summary>
        /// Any instance sorts after null.
        /// </summary>
        public int CompareTo(Raw other) { return other == null ? 1 : Value.CompareTo(other.Value); }

        /// <summary>Compares the levels; false if either side is null.</summary>
        public static bool operator <(Raw a, Raw b) { return a != null && b != null && a.Value < b.Value; }

        public static bool operator >(Raw a, Raw b) { return a != null && b != null && a.Value > b.Value; }

        /// <summary>
        /// Equals compares Value, while == and != are not overloaded and stay reference equality;
        /// only &lt; and &gt; are defined.
        /// </summary>
        public override bool Equals(object obj) { return obj is Raw && ((Raw)obj).Value == Value; }

        /// <summary>
        /// The level itself is the hash, which matches Equals.
        /// </summary>
        public override int GetHashCode() { return Value; }

        public override string ToString() { return Value.ToString(); }
    }
}
