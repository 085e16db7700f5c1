using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     Property type list to string converter.
    /// </summary>
    internal class PropertyTypeListToStringConverter : IValueConverter
    {
        /// <summary>
        ///     The full category array.  Useful for testing if all property types are selected.
        /// </summary>
        private static PropertyCategory[] fullCategoryArray = (PropertyCategory[])
            Enum.GetValues(typeof(PropertyCategory));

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
            if (value == null)
            {
                return "";
            }

            // A hard cast: only a List of categories is accepted, and any other collection type
            // throws.
            var categoryList = (List<PropertyCategory>)value;

            // Empty means no filter. One less than every enum value also counts as all, so
            // selecting everything but one category reads as any type. With 8 enum values, 7 or
            // more selected gives "Any property type".
            if ((categoryList.Count == 0) || (categoryList.Count >= (fullCategoryArray.Length - 1)))
            {
                return "Any property type";
            }

            var result = new StringBuilder();

            foreach (var category in categoryList)
            {
                // Each name gets a ", " prefix, and the first two characters are cut off below, so
                // "Flat" and "House" become "Flat, House".
                result.Append(", " + Enumerations.GetDisplayString(category));
            }

            return result.ToString().Substring(2);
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
