/*
 * Gives the format style for one value type, with numeric adjustments to apply around display.
 */
namespace Lumos.GUI.UICustomization.Formatter
{
    public interface IUiFormatProvider
    {
        string FormatStyle { get; }
        EUiValueType SupportedType { get; }
        /// <summary>
        /// Applied to a value before it is formatted; PostParseCalculation is applied to a value
        /// after it is parsed back.
        /// </summary>
        double PreFormatCalculation(double input);
        double PostParseCalculation(double input);
    }
}
