/*
 * Two converters turn a bound value's text into a boolean according to whether it is null, empty
 * or whitespace only, and each lets the parameter, read through Convert.ToBoolean, choose the
 * value returned. StringIsNullOrWhiteSpaceConverter returns that value for blank input and its
 * opposite for content. InverseStringIsNullOrWhiteSpaceConverter returns the reverse, so with no
 * parameter blank input gives false and content gives true. The first passes ConvertBack values
 * through unchanged; the second does not support ConvertBack.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class StringIsNullOrWhiteSpaceConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            var result = true;

            if (parameter != null)
            {
                // With no parameter, result stays true; a parameter of "False" makes blank input
                // give false and content give true.
                result = System.Convert.ToBoolean(parameter);
            }

            if (value == null)
            {
                return result;
            }

            // Unlike the empty-only converter, text made only of spaces, tabs or newlines counts
            // as blank here.
            if (string.IsNullOrWhiteSpace(value.ToString()))
            {
                return result;
            }

            return !result;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            return value;
        }
    }

    public class InverseStringIsNullOrWhiteSpaceConverter : IValueConverter
    {
        /// <summary>
        ///     If there is content, show it.  If empty or null, don't show it.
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
            var result = true;

            if (parameter != null)
            {
                result = System.Convert.ToBoolean(parameter);
            }

            if (value == null)
            {
                // Blank input yields the negated parameter, so with parameter "False" a null value
                // gives true and "abc" gives false.
                return !result;
            }

            if (string.IsNullOrWhiteSpace(value.ToString()))
            {
                return !result;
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
