/*
 * Picks the colour for an activity menu item: grey unless the bound current tab equals the item's
 * tab given as the converter parameter. A null value or parameter also gives grey, and ConvertBack
 * throws, so bindings can only be one-way.
 */
using System;
using System.Globalization;
using Acr.UserDialogs;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class ActivityMenuSelectedItemCountImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedColor = Colors.Grey;

            if (value == null || parameter == null)
                return selectedColor;

            // Both casts throw if either argument is not an ActivityTab.
            var currentActivity = (ActivityTab)value;
            var tab = (ActivityTab)parameter;

            if (currentActivity == tab)
            {
                // Only the selected item gets the value from Colors.GetDynamicResource, called
                // with Orange and the "SecondaryColor" key.
                selectedColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
            }

            return selectedColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
