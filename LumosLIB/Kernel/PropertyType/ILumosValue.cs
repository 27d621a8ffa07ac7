using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A property value made of sub-values (one per sub-property).</summary>
    public interface ILumosValue
    {
        ILumosValue Clone();

        object GetSubValue(string subPropertyName);
        bool SetSubValue(string subPropertyName, object value);
        void SetBaseValue(object value);
    }
}
