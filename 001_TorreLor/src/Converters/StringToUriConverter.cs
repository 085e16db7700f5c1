using System;
using System.Globalization;
using TorreLor.Extensions;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    ///     String to URI converter.
    /// </summary>
    public class StringToUriConverter : IValueConverter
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
            try
            {
                var valueString = value as string;
                // A null value or the placeholder name both load the placeholder resource. The
                // null case reaches FromResource with null and ends in the catch below.
                if (valueString == null || valueString.Equals("no_property_image.png"))
                {
                    return ImageSource.FromResource((string)value);
                }

                // Only text containing "://" is treated as a remote URI; any other non-empty text
                // gets the placeholder rather than being loaded as a resource.
                if (valueString.Contains("://"))
                {
                    return ImageSource.FromUri(new Uri((string)value));
                }

                return ImageSource.FromResource("no_property_image.png");
            }
            catch (Exception ex)
            {
                // A null value is logged as empty text here.
                Logger.LogError("StringToUriConverter", "Converter value" + value?.ToString(), ex);
                return ImageSource.FromResource("no_property_image.png");
            }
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
