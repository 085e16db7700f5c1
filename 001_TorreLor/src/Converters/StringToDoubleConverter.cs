using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     Value converter for a slider value. We always want
    ///     to need to convert to double
    ///     bind source type decimal
    /// <example>
    ///     20
    /// </example>
    /// </summary>
    internal class StringToDoubleConverter : IValueConverter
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
            var SliderValue = 0.0;
            // Text that does not parse leaves zero.
            double.TryParse($"{value}", out SliderValue);

            // The value is already a double, so this call does not change it.
            SliderValue = System.Convert.ToDouble(SliderValue);

            return SliderValue;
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
            // The slider value goes back as a whole-number string, rounded half to even, so
            // decimals from the slider are lost.
            var priceValue = System.Convert.ToInt32((double)value).ToString();
            return priceValue;
        }
    }
}
