/*
 * Declares what the property grid reads from a value it shows: a description, lower and upper
 * bounds, example values, allowed enum values and the UI value type, plus optional flags that may
 * be left null.
 */
using System.Collections.Generic;
using Lumos.GUI.UICustomization;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosLIB.GUI.Windows.PropertyGrid
{
    /// <summary>What the property grid needs to show and edit a value.</summary>
    public interface IPropertyGridElement
    {
        string Description { get; }
        bool HasFanning { get; }
        object UpperBound { get; }
        object LowerBound { get; }
        object[] ValueExamples { get; }
        int? DeviceCount { get; }
        bool? AllowZero { get; }
        bool? FixedEnumValues { get; }
        bool? CanBeEmpty { get; }
        IEnumerable<IEnumObject> EnumValues { get; }
        EUiValueType ValueType { get; }
    }
}
