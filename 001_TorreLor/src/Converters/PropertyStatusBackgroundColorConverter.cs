/*
 * Turns a PropertyStatus into a hex color string for a background binding; New and any status
 * without its own case share one color.
 */
using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class PropertyStatusBackgroundColorConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // The value is unboxed directly to PropertyStatus, so it must be that enum type; a
            // numeric value outside the three named members falls to the default case.
            switch ((PropertyStatus)value)
            {
                case PropertyStatus.New:
                    return "#42BBAC";

                case PropertyStatus.Updated:
                    return "#D45120";

                case PropertyStatus.Other:
                    return "#6AACE2";

                default:
                    return "#42BBAC";
            }
        }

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
