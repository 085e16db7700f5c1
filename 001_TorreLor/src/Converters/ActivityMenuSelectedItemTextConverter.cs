/*
 * Turns the selected activity tab into the caption shown above the filtered property list; binding
 * back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Model;

namespace TorreLor.Converters
{
	public class ActivityMenuSelectedItemTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // The empty string is the result for a null value and for any tab not listed in the
            // switch, so the caption disappears instead of failing.
            var s = "";

            if (value == null)
            {
                return s;
            }

            // This is an unboxing cast, so a non-null value must be an ActivityTab or it throws
            // InvalidCastException.
            var t = (ActivityTab)value;
            switch (t)
            {
                case ActivityTab.All:
                    s = "Showing all properties you have activity on";
                    break;

                case ActivityTab.Unread:
                    s = "Showing all properties with unread activity";
                    break;

                case ActivityTab.Applied:
                    s = "Showing all properties you have applied for";
                    break;

                case ActivityTab.Cancelled:
                    // The term comes from Culture.Inspection and a plain "s" makes it plural, so
                    // the caption follows whatever word the Culture class holds.
                    s = "Showing properties with recently cancelled " + Culture.Inspection + "s";
                    break;

                case ActivityTab.Inspected:
                    s = "Showing properties with recent past " + Culture.Inspection + "s";
                    break;

                case ActivityTab.Registered:
                    s = "Showing properties you have recently booked";
                    break;

                case ActivityTab.Shortlist:
                    s = "Showing all properties you shortlisted";
                    break;

                case ActivityTab.Waiting:
                    s = "Showing properties you recently requested times for";
                    break;

                default:
                    break;
            }

            return s;
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
	}
}
