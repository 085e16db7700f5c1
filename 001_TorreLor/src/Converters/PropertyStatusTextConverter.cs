/*
 * Turns a PropertyStatus into the label text shown for it; ConvertBack is not supported.
 */
using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    public class PropertyStatusTextConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            switch ((PropertyStatus)value)
            {
                case PropertyStatus.New:
                    return "New";

                case PropertyStatus.Updated:
                    return "Updated";

                case PropertyStatus.Other:
                    // Other is shown to the user as "Viewed", not as its enum name.
                    return "Viewed";

                default:
                    // Any status without a case reads as "New", the same text as
                    // PropertyStatus.New.
                    return "New";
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
