using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    /// Heart shown on a search card: filled when the property is liked (shortlisted), outlined
    /// otherwise.
    /// </summary>
    public class PropertyLikeStateImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is LikeState likeState && likeState == LikeState.Liked ? "heart_filled.png" : "heart_outline.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The heart is display only; taps go through LikeCommand.
            return Binding.DoNothing;
        }
    }
}
