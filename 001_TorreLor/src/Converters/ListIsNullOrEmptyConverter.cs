/*
 * Reports whether a bound IList is null or empty, and the converter parameter can flip the answer.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class ListIsNullOrEmptyConverter : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool returnValue = true;

			// The parameter sets the result for a null or empty list. With parameter "False", an
			// empty list gives false and a list with items gives true.
			if (parameter != null)
			{
				returnValue = System.Convert.ToBoolean(parameter);
			}

			if (value == null)
			{
				return returnValue;
			}
			else if (((System.Collections.IList)value).Count == 0)
			{
				return returnValue;
			}
			else
			{
				return !returnValue;
			}
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
	}
}
