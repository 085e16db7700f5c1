/*
 * Two converters move a min/max price filter between its integer value and the picker text, which
 * is the currency symbol, the amount and Culture.PriceFrequency. The first entry of
 * Globals.PriceOptions stands for no lower limit and the last for no upper limit. ConvertBack
 * recognises those phrases; otherwise it strips the symbol and the frequency before parsing.
 */
using System;
using System.Linq;
using System.Globalization;
using Xamarin.Forms;
using TorreLor.Model;

namespace TorreLor.Converters
{
    public class MinPriceOptionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unset minimum defaults to the first option, which reads "No lower limit".
            if (value == null)
            {
                value = Globals.PriceOptions.First();
            }

            if ((int)value == Globals.PriceOptions.First())
            {
                return "No lower limit";
            }
            else
            {
                // If the symbol is "$" and the frequency is "pw", then 500 becomes "$500 pw".
                return Culture.CurrencySymbol + value.ToString() + " " + Culture.PriceFrequency;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value.ToString();
            if (s == "No lower limit")
            {
                return Globals.PriceOptions.First();
            }
            else
            {
                // This reverses Convert's format: removing "$" and " pw" from "$500 pw" leaves
                // "500", which parses to 500.
                s = s.Replace(Culture.CurrencySymbol, "").Replace(" " + Culture.PriceFrequency, "");
                var i = Globals.PriceOptions.First();
                int.TryParse(s, out i);
                return i;
            }
        }
    }

    public class MaxPriceOptionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                value = Globals.PriceOptions.Last();
            }

            if ((int)value == Globals.PriceOptions.Last())
            {
                return "No upper limit";
            }
            else
            {
                return Culture.CurrencySymbol + value.ToString() + " " + Culture.PriceFrequency;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null display value passes through as null.
            if (value == null)
            {
                return null;
            }

            var s = value.ToString();
            if (s == "No upper limit")
            {
                return Globals.PriceOptions.Last();
            }
            else
            {
                s = s.Replace(Culture.CurrencySymbol, "").Replace(" " + Culture.PriceFrequency, "");
                var i = Globals.PriceOptions.Last();
                int.TryParse(s, out i);
                return i;
            }
        }
    }
}
