/*
 * Decides whether an activity row shows its arrow. Only the four item types listed give true; null
 * or any other type gives false.
 */
using System;
using Xamarin.Forms;

using TorreLor.Model;

namespace TorreLor.Converters
{
    class PropertyActivityArrowVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var show = false;
            if (value != null)
            {
                // This is an unboxing cast, so a non-null value must be a
                // PropertyActivityItemType.
                var t = (PropertyActivityItemType)value;
                // Agent contact and the three application events are the only types that get the
                // arrow; add to this list to show it for other types.
                if (t == PropertyActivityItemType.AgentContacted
                    || t == PropertyActivityItemType.ApplicationAck
                    || t == PropertyActivityItemType.ApplicationReceived
                    || t == PropertyActivityItemType.ApplicationStatusUpdate)
                {
                    show = true;
                }
            }
            return show;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
