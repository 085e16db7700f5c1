/*
 * Returns true when the licence country is Australia or not yet set, and false for anything else;
 * errors are logged and read as false.
 */
using TorreLor.Extensions;
using System;
using System.Globalization;
using Xamarin.Forms;
using Logger = TorreLor.Extensions.Logger;

namespace TorreLor.Converters
{
    public class LicenseCountryToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            try
            {
                // A non-string value becomes null here while value itself is not null, so it
                // yields false. Only a null value or the exact, case-sensitive text "Australia"
                // gives true.
                string currentValue = value as string;
                if (value == null || currentValue == "Australia")
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }

            catch (Exception ex)
            {
                Logger.LogError(" LicenseCountryToBooleanConverter", "Converter value" + value.ToString(), ex);
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
