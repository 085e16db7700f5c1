using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    /// Shows the group badge on an activity item that a share-group member made (it carries
    /// their initials).
    /// </summary>
    public class PropertyActivityGroupVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is PropertyActivityItemModel item && !string.IsNullOrEmpty(item.Initials);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
