/*
 * Gives true for a bound DateTime whose calendar day is before today; any other value, null
 * included, gives false, and converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    /// True for a date before today.
    /// </summary>
    public class DateIsInThePastConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Comparing .Date drops the time of day, so yesterday at 23:59 gives true and today at
            // 00:00 gives false.
            return value is DateTime date && date.Date < DateTime.Today;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
