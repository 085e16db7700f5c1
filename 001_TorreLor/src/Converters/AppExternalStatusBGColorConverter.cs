/*
 * Maps an application's external status to a hex colour string for a status badge background;
 * conversion is one-way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Model;

namespace TorreLor.Converters
{
	public class AppExternalStatusBGColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// This is an unboxing cast, so the value must be a non-null ApplicationExternalStatus.
			ApplicationExternalStatus appStatus = (ApplicationExternalStatus)value;
			switch (appStatus)
			{
				case ApplicationExternalStatus.Received:
                    return "#D26028";
				// Approved uses the same colour as Received, so the two statuses look identical on
				// screen.
				case ApplicationExternalStatus.Approved:
					return "#D26028";
				case ApplicationExternalStatus.Accepted:
					return "#29BCB7";
				case ApplicationExternalStatus.Declined:
					return "#EF6467";
				case ApplicationExternalStatus.Withdrawn:
					return "#7384A0";
				// Any status not listed above falls back to this colour.
				default:
					return "#6B323F";
			}
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
	}
}
