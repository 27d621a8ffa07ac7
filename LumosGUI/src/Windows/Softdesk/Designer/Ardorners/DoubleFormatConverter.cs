/*
 * A one-way WPF value converter that shows a double rounded to a whole number.
 */
using System;
using System.Windows.Data;

namespace Lumos.GUI.src.Windows.Softdesk.Designer.Ardorners
{
    /// <summary>
    /// Provides methods to format double values.
    /// </summary>
    public class DoubleFormatConverter : IValueConverter
    {
        public object Convert(
            object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double; Math.Round rounds halves to even, so 2.5 gives 2
            // and 3.5 gives 4.
            double number = (double)value;
            return Math.Round(number);
        }

        public object ConvertBack(
            object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
