using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using Selvinix.Utilities.Attributes;

namespace Selvinix.ISD.Diagnostic.WPF.Converters
{
    /// <summary>
    /// Gives the display text of an enum member from its <see cref="DisplayTextAttribute"/>. A member
    /// without one (or any other value) shows as its name.
    /// </summary>
    public class DisplayTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var field = value is Enum ? value.GetType().GetField(value.ToString()) : null;
            return field?.GetCustomAttribute<DisplayTextAttribute>()?.GetText() ?? value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
