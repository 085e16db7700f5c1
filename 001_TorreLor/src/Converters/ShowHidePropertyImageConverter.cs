using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     Show hide property image converter.
    /// </summary>
    internal class ShowHidePropertyImageConverter : IValueConverter
    {
        /// <summary>
        ///     Convert the specified value, targetType, parameter and culture.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // Hidden unless the value is true; null or false both give the hide icon.
            var result = "hide_icon.png";

            if (value != null)
            {
                // A non-null value that is not a bool throws here.
                if ((bool)value)
                {
                    result = "show_icon.png";
                }
            }

            return result;
        }

        /// <summary>
        ///     Convert the specified value, targetType, parameter and culture.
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
