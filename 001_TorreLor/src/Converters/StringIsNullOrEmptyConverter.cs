/*
 * Returns whether the bound value is null or has empty text, and the parameter can invert the
 * answer.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class StringIsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            var result = true;

            if (parameter != null)
            {
                // The parameter sets what null or empty input yields, and content yields its
                // opposite; with "False", "" gives false and "abc" gives true.
                result = System.Convert.ToBoolean(parameter);
            }

            if (value == null)
            {
                return result;
            }

            // Only exactly empty text counts here, so a string of spaces is treated as content.
            if (value.ToString() == "")
            {
                return result;
            }

            return !result;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            return value;
        }
    }
}
