/*
 * Shows "POA" in place of a missing or zero price string; any other formatted price passes through
 * unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Model;

namespace TorreLor.Converters
{
    public class BlankPriceConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            var s = (string)value;
            // This matches any text that starts with the currency symbol followed by 0. If the
            // symbol is "$", both "$0" and "$0.00" become "POA".
            if (string.IsNullOrEmpty(s) || s.StartsWith(Culture.CurrencySymbol + "0"))
			{
				return "POA";
			}

			return value;
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
