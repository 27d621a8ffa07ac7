/*
 * A boolean property value wrapped in a serializable object.
 */
using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    [Serializable]
    public class LumosBoolean
    {
        /// <summary>
        /// The parameterless constructor leaves Value false.
        /// </summary>
        public LumosBoolean() { }

        public LumosBoolean(bool value) { Value = value; }

        public bool Value { get; set; }

        /// <summary>
        /// A null object casts to false rather than throwing.
        /// </summary>
        public static explicit operator bool(LumosBoolean b) { return b != null && b.Value; }

        public static explicit operator LumosBoolean(bool b) { return new LumosBoolean(b); }

        public override string ToString() { return Value.ToString(); }
    }
}
