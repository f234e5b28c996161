using System;
using System.Globalization;
using System.Windows.Data;

namespace Selvinix.Converters
{
    /// <summary>
    /// Converts a boolean into its inverse, in both directions.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Returns the inverse of the boolean <paramref name="value"/>.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }

        /// <summary>
        /// Returns the inverse of the boolean <paramref name="value"/>.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool) value;
        }
    }
}
