/*
 * A serializable pair of ID and display text for one allowed parameter value; equality and hashing
 * use only the ID.
 */
using System;

namespace LumosLIB.Kernel
{
    /// <summary>One allowed value of a parameter (an item of its EnumValues): an ID and the text shown.</summary>
    [Serializable]
    public class ParameterValueContainer
    {
        public ParameterValueContainer(string id, string displayName, object value = null)
        {
            ID = id;
            DisplayName = displayName;
            // Without an explicit value, the ID itself serves as the value.
            Value = value ?? id;
        }

        public string ID { get; private set; }
        public string DisplayName { get; private set; }
        public object Value { get; private set; }

        public override bool Equals(object obj)
        {
            var o = obj as ParameterValueContainer;
            return o != null && o.ID == ID;
        }

        public override int GetHashCode()
        {
            // A null ID hashes like an empty string, which keeps this consistent with Equals,
            // where two null IDs are equal.
            return (ID ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return DisplayName ?? ID;
        }
    }
}
