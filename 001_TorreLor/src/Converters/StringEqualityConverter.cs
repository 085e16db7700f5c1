using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    /// True when the value reads the same as the parameter, e.g. an enum value against x:Static.
    /// </summary>
    public class StringEqualityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == parameter?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
