/*
 * Picks the image for an inverted tri-state answer: Yes and NotAnswered both show the empty
 * circle.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Model;

namespace TorreLor.Converters
{
    public class InverseTriStateToImageConverter : IValueConverter
    {
        private const string selectedImage = "tick_circle_filled_maroon.png";
        private const string unselectedImage = "circle_grey_outline.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is an unboxing cast, so the value must be a non-null TriState. Every other
            // member falls through to the ticked image.
            if ((TriState)value == TriState.Yes || (TriState)value == TriState.NotAnswered)
            {
                return unselectedImage;
            }

            return selectedImage;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
