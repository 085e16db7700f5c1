/*
 * Picks a ticked or an empty-circle image for a selectable row, either from a bool or by comparing
 * the bound value with a converter parameter.
 */
using PlacesSearchBar.Core.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class BoolSelectedImageConverter : IValueConverter
    {
        private const string selectedImage = "tick_circle_filled_maroon.png";
        private const string unselectedImage = "circle_grey_outline.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a parameter the value must be a bool. With one, the two string forms are
            // compared, so a value of 2 with parameter "2" selects the row.
            if (parameter == null && (bool)value)
            {
                return selectedImage;
            }
            else if ((parameter != null) && (value.ToString() == parameter.ToString()))
            {
                return selectedImage;
            }

            return unselectedImage;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
