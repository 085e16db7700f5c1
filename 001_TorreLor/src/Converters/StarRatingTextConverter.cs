using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    /// Caption under a star or smiley rating: 1 "Poor" up to 5 "Excellent"; any other value, such
    /// as an unanswered 0, shows nothing.
    /// </summary>
    public class StarRatingTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            switch ((int)Math.Round(System.Convert.ToDouble(value, CultureInfo.InvariantCulture)))
            {
                case 1:
                    return "Poor";
                case 2:
                    return "Fair";
                case 3:
                    return "Good";
                case 4:
                    return "Very Good";
                case 5:
                    return "Excellent";
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The caption is display only; nothing is written back.
            return Binding.DoNothing;
        }
    }
}
