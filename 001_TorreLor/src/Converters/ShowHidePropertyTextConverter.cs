using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     Show hide property text converter.
    /// </summary>
    internal class ShowHidePropertyTextConverter : IValueConverter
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
            // The label names the action the tap will take: a property not yet hidden offers "Hide
            // Property", a hidden one offers "Un-Hide Property".
            var result = "Hide Property";

            if (value != null)
            {
                // A non-null value that is not a bool throws here.
                if ((bool)value)
                {
                    result = "Un-Hide Property";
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
