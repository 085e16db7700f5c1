/*
 * Maps an application status group to a hex colour string used as a badge background; binding back
 * is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Model;

namespace TorreLor.Converters
{
	public class AppStatusBGColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// This is an unboxing cast, so the value must be a non-null AppStatusGroup.
			AppStatusGroup appStatus = (AppStatusGroup)value;
            switch (appStatus)
            {
                case AppStatusGroup.Received:
                    return "#D26028";
                case AppStatusGroup.Paid:
                    return "#29BCB7";
                case AppStatusGroup.Unsuccessful:
                    return "#EF6467";
                case AppStatusGroup.Withdrawn:
                    return "#7384A0";
                // Every enum member not matched above gets this fallback colour.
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
