using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     This is a value converter to determine the visibility of a progress indicator.
    ///     It returns true (default) if there are zero items to show, return false otherwise
    /// </summary>
    public class ZeroCountToBooleanConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // The parameter sets the result for a zero count, and a non-zero count gets the
            // opposite; with no parameter, zero is true.
            var result = true;

            if (parameter != null)
            {
                result = System.Convert.ToBoolean(parameter);
            }

            var count = 0;
            // Text that does not parse counts as zero. A null value throws on ToString before the
            // parse.
            int.TryParse(value.ToString(), out count);

            return count == 0 ? result : !result;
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
