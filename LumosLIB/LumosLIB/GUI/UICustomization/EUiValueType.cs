using System;
using org.symefen.lumos.Kernel.DeviceProperties;
using Lumos.GUI.UICustomization;

namespace Lumos.GUI.UICustomization
{
    /// <summary>How a value is shown and entered.</summary>
    public enum EUiValueType
    {
        /// <summary>As the value itself.</summary>
        ABSOLUTE,
        /// <summary>As level (percent of the range).</summary>
        Levels,
        /// <summary>As time.</summary>
        Time
    }
}

namespace LumosLIB.GUI.UICustomization
{
    /// <summary>Which <see cref="EUiValueType"/> a property type is shown as.</summary>
    public class PropertyTypeMapper
    {
        private readonly Func<EPropertyType, EUiValueType> map;

        public PropertyTypeMapper(Func<EPropertyType, EUiValueType> map)
        {
            this.map = map;
        }

        /// <summary>Intensity-like properties as levels, everything else as value.</summary>
        public static PropertyTypeMapper CreateDefault()
        {
            return new PropertyTypeMapper(t => t.ToString().IndexOf("INTENSITY", StringComparison.OrdinalIgnoreCase) >= 0 ? EUiValueType.Levels : EUiValueType.ABSOLUTE);
        }

        public EUiValueType GetMapping(EPropertyType type)
        {
            return map(type);
        }
    }
}
