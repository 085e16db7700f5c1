/*
 * Builds a centred grey Label style on every call and returns a bold maroon variant of it when the
 * bound value's text equals the parameter's text, so the label for the current setting stands out.
 * A null value or null parameter returns the plain style.
 */
using System;
using System.Globalization;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.Converters
{
    internal class TitleLabelStyleConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            // Default style if not the current setting.
            var labelStyleDefault = new Style(typeof(Label));
            labelStyleDefault.Setters.Add(
                new Setter { Property = Label.TextColorProperty, Value = Colors.Grey }
            );
            labelStyleDefault.Setters.Add(
                new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.Center }
            );
            labelStyleDefault.Setters.Add(
                new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
            );
            labelStyleDefault.Setters.Add(
                new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Center }
            );
            labelStyleDefault.Setters.Add(
                new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
            );

            // No comparison is possible when either side is null, so the plain centred style is
            // returned.
            if (value == null || parameter == null)
                return labelStyleDefault;

            // Custom values for actual setting.
            var labelStyleResult = new Style(typeof(Label));
            // BasedOn carries the centring setters over, so only text color and bold weight are
            // set here; this style's TextColor setter takes precedence over the grey one it
            // inherits.
            labelStyleResult.BasedOn = labelStyleDefault;
            labelStyleResult.Setters.Add(
                new Setter { Property = Label.TextColorProperty, Value = Colors.Maroon }
            );
            labelStyleResult.Setters.Add(
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
            );
            // Both sides are compared through ToString, so an enum value and a string parameter
            // with the same name match; for example, a value whose text is "Price" matches the
            // parameter "Price".
            if (value.ToString() == parameter.ToString())
                return labelStyleResult;

            return labelStyleDefault;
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
