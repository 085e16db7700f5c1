/*
 * Supplies a visibility boolean read from the app-wide tip service and falls back to false if
 * reading it throws.
 */
using System;
using System.Globalization;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    /// <summary>
    /// The bound value is ignored; visibility depends only on HasFENLATIARewards of the app-wide
    /// TipService.
    /// </summary>
    public class PropertyInsightsVisibleConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            try
            {
                return App.TipService.HasFENLATIARewards;
            }
            catch (Exception ex)
            {
                // The error is tracked and swallowed, so the binding gets false instead of an
                // exception.
                LoggerService.TrackError(ex);
            }

            return false;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // Values go back to the source unchanged, because no reverse mapping exists for a flag
            // that ignores its input.
            return value;
        }
    }
}
