/*
 * Builds the image file name for an activity menu item from its tab, which is passed as the
 * converter parameter, choosing the filled variant when that tab equals the bound current tab. A
 * null value or parameter gives an empty string.
 */
using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class ActivityMenuSelectedItemImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return "";

            var currentActivity = (ActivityTab)value;
            var tab = (ActivityTab)parameter;

            // The tab name is lower-cased, so a tab named Abc gives inboxmenu_abc.png, or
            // inboxmenu_abc_filled.png when it is the current tab.
            var name = $"inboxmenu_{tab.ToString().ToLower()}";
            var extension = currentActivity == tab ? "_filled.png" : ".png";

            return $"{name}{extension}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
