using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    /// True for a date of birth less than 18 years before today.
    /// </summary>
    public class AgeIsUnder18Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime dateOfBirth && dateOfBirth.Date > DateTime.Today.AddYears(-18);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
