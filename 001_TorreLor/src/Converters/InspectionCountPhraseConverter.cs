/*
 * Builds the "N available days to" label, ending with Culture.Inspect. The count is in the
 * secondary colour and the rest is in dark grey, or the result is an empty string when there is
 * nothing to show.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Model;

namespace TorreLor.Converters
{
    public class InspectionCountPhraseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int count = 0;
            if (value != null)
            {
                // Accepts any value whose ToString is an integer; non-numeric text leaves the
                // count at 0.
                int.TryParse(value.ToString(), out count);
            }
            FormattedString labelContent = new FormattedString();
            Span span = new Span();

            if (count > 0)
            {
                span.Text = count.ToString();
                span.ForegroundColor = Colors.GetDynamicResource(Colors.Orange , "SecondaryColor");
                span.FontSize = 16;
                labelContent.Spans.Add(span);

                span = new Span();
                // The singular is used only for exactly one. Count 1 gives "1 available day to"
                // and count 3 gives "3 available days to", each followed by Culture.Inspect.
                span.Text = " available " + (count == 1 ? "day" : "days") + " to " + Culture.Inspect;
                span.ForegroundColor = Colors.DarkGrey;
                span.FontSize = 16;
                labelContent.Spans.Add(span);
            }
            else
            {
                // When the count is zero or negative the result is a plain string, not a
                // FormattedString.
                return "";
            }

            return labelContent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
