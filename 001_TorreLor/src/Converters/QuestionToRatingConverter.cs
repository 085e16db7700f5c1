using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     Question to rating converter.
    /// </summary>
    internal class QuestionToRatingConverter : IValueConverter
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
            // A null or empty list shows a rating of "0".
            if (value == null)
            {
                return "0";
            }

            var result = (List<PropertyQuestionResult>)value;
            if ((result == null) || (result.Count == 0))
            {
                return "0";
            }

            // Only the answer to question 1 is used; if the list has no such entry, First throws.
            var questionResult = result.Where(r => r.QuestionID == 1).First();

            return questionResult.Answer;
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
