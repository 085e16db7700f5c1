using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     Ternary state to image converter.
    ///     This converter solves the problem with a binary image as to whether to
    ///     show grey or maroon (TriState.Yes shows maroon, any other state grey)
    /// </summary>
    internal class TriStateToImageConverter : IValueConverter
    {
        /// <summary>
        /// Only TriState.Yes shows the filled maroon tick. No and any other state show the grey
        /// outline.
        /// </summary>
        private const string selectedImage = "tick_circle_filled_maroon.png",
            unselectedImage = "circle_grey_outline.png";

        /// <summary>
        ///     Convert the specified value, targetType, parameter and culture.
        /// </summary>
        /// <param name="value">The value. Expecting a TriState value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Ignored.</param>
        /// <param name="culture">culture.</param>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // If the value is yes, return a maroon image. Otherwise, return
            // a grey one.
            if ((TriState)value == TriState.Yes)
                return selectedImage;
            else
                return unselectedImage;
        }

        /// <summary>
        ///     Not implemented.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            throw new NotImplementedException();
        }
    }
}
