/*
 * Two converters move a min/max count filter between its integer value and the picker text. The
 * first entry of Globals.CountOptions stands for no minimum and the last for no maximum, and each
 * is shown as "Any". ConvertBack maps "Any" back to that same entry, so a round trip keeps the
 * value.
 */
using System;
using System.Linq;
using System.Globalization;
using Xamarin.Forms;
using TorreLor.Model;

namespace TorreLor.Converters
{
    public class MinCountOptionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding is treated as the first option, so an unset minimum displays as
            // "Any".
            if (value == null)
            {
                value = Globals.CountOptions.First();
            }

            // The value must be a boxed int. If the options start at 0, then 0 shows "Any" and 3
            // shows "3".
            if ((int)value == Globals.CountOptions.First())
            {
                return "Any";
            }
            else
            {
                return value.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value.ToString();
            if (s == "Any")
            {
                return Globals.CountOptions.First();
            }
            else
            {
                var i = Globals.CountOptions.First();
                int.TryParse(s, out i);
                return i;
            }
        }
    }

    public class MaxCountOptionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // An unset maximum defaults to the last option and so reads "Any".
                value = Globals.CountOptions.Last();
            }

            if ((int)value == Globals.CountOptions.Last())
            {
                return "Any";
            }
            else
            {
                return value.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value.ToString();
            if (s == "Any")
            {
                return Globals.CountOptions.Last();
            }
            else
            {
                var i = Globals.CountOptions.Last();
                int.TryParse(s, out i);
                return i;
            }
        }
    }
}
