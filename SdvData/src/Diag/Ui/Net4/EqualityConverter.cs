/*
 * A one-way WPF binding converter that yields true when the bound value and the converter
 * parameter have the same text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>True when the bound value equals the converter parameter (compared as text).</summary>
    public class EqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both sides are formatted with the binding's culture before an ordinal comparison, so
            // an int 5 matches the parameter "5".
            return string.Equals(System.Convert.ToString(value, culture), System.Convert.ToString(parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
