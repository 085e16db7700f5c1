/*
 * Yields true when the bound enum equals the enum given as the converter parameter, for example to
 * mark one choice as selected.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Model;
using TorreLor.Services;

namespace TorreLor.Converters
{
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Both sides must already be Enum values, so a string parameter gives false. Enums
                // of different types never compare equal, even when they hold the same number.
                return value is Enum enumValue
                       && parameter is Enum enumParameter
                       && Equals(enumValue, enumParameter);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
