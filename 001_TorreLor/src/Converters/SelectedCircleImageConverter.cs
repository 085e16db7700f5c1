using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    /// The filled radio circle for the option that matches the parameter, an empty one otherwise.
    /// </summary>
    public class SelectedCircleImageConverter : IValueConverter
    {
        private const string selectedImage = "circle_selected_maroon.png";
        private const string unselectedImage = "circle_grey_outline.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == parameter?.ToString() ? selectedImage : unselectedImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
