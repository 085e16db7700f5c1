using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     Value converter for a slider value.  We always want to move in units of 5
    /// <example>
    ///     20
    /// </example>
    /// </summary>
    internal class RoundToNearest5Converter : IValueConverter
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
            // Text that does not parse leaves zero, so the slider starts at zero rather than
            // throwing.
            double.TryParse($"{value}", out SliderValue);

            // Adds 2.5, divides by 5 and truncates, which rounds half up to a multiple of five for
            // values at or above zero: 22.4 gives 20 and 22.5 gives 25. Below zero the truncation
            // moves toward zero, so -7 gives -5.
            SliderValue = System.Convert.ToDouble((int)((SliderValue + 2.5) / 5) * 5);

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
            // The slider value is rounded to an int and sent back as a string. Convert.ToInt32
            // rounds halves to even: 12.5 gives "12".
            var priceValue = System.Convert.ToInt32((double)value).ToString();
            return priceValue;
        }
    }
}
