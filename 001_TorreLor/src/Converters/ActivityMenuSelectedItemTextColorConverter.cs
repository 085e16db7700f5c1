/*
 * Gives an activity menu item's text colour: grey by default. When the bound current tab equals
 * the tab passed as the parameter, the colour comes from Colors.GetDynamicResource with Maroon and
 * the "PrimaryColor" key. Null input yields grey, and ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class ActivityMenuSelectedItemTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedColor = Colors.Grey;

            if (value == null || parameter == null)
                return selectedColor;

            var currentActivity = (ActivityTab)value;
            var tab = (ActivityTab)parameter;

            if (currentActivity == tab)
            {
                selectedColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
            }

            return selectedColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
