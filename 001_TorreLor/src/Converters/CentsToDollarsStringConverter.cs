/*
 * Formats an amount in cents as a dollar string through the CentsToDollars extension; ConvertBack
 * always yields null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Extensions;

namespace TorreLor.Converters
{
    public class CentsToDollarsStringConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string rentalAmount = string.Empty;
			if (value == null)
			{
				return rentalAmount;
			}

			// Only a boxed long is converted; an int or any other type yields the empty string.
			if (value is long)
			{
				long cents = (long)value;
				rentalAmount = cents.CentsToDollars();
			}

			return rentalAmount;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
