/*
 * Builds a FormattedString for a suburb suggestion, with the part that matches the search text
 * (passed as the converter parameter) in bold.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Model;

namespace TorreLor.Converters
{
    class HighlightMatchingTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FormattedString fs = new FormattedString();
            if (value == null)
            {
                return fs;
            }

            var suburb = (string)value;
            // A null parameter becomes the empty string, which IndexOf finds at 0, so nothing is
            // bold and the whole suburb goes into the plain span.
            var match = parameter == null ? "" : (string)parameter;

            // Matching ignores case. For suburb "Richmond" and match "ric", the index is 0, the
            // bold span is "Ric" and the plain span is "hmond".
            var highlightedTextIndex = suburb.ToLower().IndexOf(match.ToLower());
            var highlightedText = highlightedTextIndex > -1 ? suburb.Substring(highlightedTextIndex, match.Length) : "";
            var remainingText = highlightedTextIndex > -1 ? suburb.Substring(highlightedTextIndex + match.Length) : suburb;

            fs.Spans.Add(new Span { Text = highlightedText, ForegroundColor = Colors.DarkGrey, FontSize = 16f, FontAttributes = FontAttributes.Bold });
            fs.Spans.Add(new Span { Text = remainingText, ForegroundColor = Colors.DarkGrey, FontSize = 16f });

            return fs;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
