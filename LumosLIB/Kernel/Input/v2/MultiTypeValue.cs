using System;

namespace org.symefen.lumos.Kernel.Input.v2
{
    /// <summary>A value of any of the well known input types, kept with the type it was given as.</summary>
    [Serializable]
    public class MultiTypeValue
    {
        public MultiTypeValue(object value)
        {
            Value = value is MultiTypeValue ? ((MultiTypeValue)value).Value : value;
        }

        public object Value { get; private set; }

        /// <summary>The plain value inside a MultiTypeValue; other objects come back unchanged.</summary>
        public static object Unbox(object value)
        {
            var m = value as MultiTypeValue;
            return m != null ? m.Value : value;
        }

        public override string ToString() { return Value == null ? string.Empty : Value.ToString(); }
    }
}
