/*
 * Builds the "N inspections added" label from the number of organised properties, with the count
 * in the secondary colour and the rest in white.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Model;
using System.Collections.ObjectModel;

namespace TorreLor.Converters
{
    public class OrganiseInspectionCountPhraseConverter : IValueConverter
    {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int count = 0;
			if (value != null)
			{
                // The value must be an ObservableCollection of OrganisePropertyModel, and the
                // label counts its items.
                count = ((ObservableCollection<OrganisePropertyModel>)value).Count;
			}
			FormattedString labelContent = new FormattedString();
			Span span = new Span();

			if (count > 0)
			{
				span.Text = count.ToString();
                span.ForegroundColor = Colors.GetDynamicResource(Colors.Orange,"SecondaryColor");

                span.FontSize = 16;
				labelContent.Spans.Add(span);

				span = new Span();
				// Count 1 uses the lowercased Culture.Inspection term followed by " added". Count
				// 2 or more adds an "s" to the term before " added".
				span.Text = (count == 1 ? " " + Culture.Inspection.ToLower() : " " + Culture.Inspection.ToLower() + "s") + " added";
                span.ForegroundColor = Color.White;
				span.FontSize = 16;
				labelContent.Spans.Add(span);
			}
			else
			{
				// A zero count still yields a FormattedString holding one empty span, so the
				// target always receives the same type.
				span.Text = "";
				labelContent.Spans.Add(span);
			}

			return labelContent;
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
