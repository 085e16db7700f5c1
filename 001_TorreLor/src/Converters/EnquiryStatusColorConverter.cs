/*
 * Picks the colour for an inspection status badge. It checks enquired, invited, booked, attended
 * and missed in that order, and the first match wins.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using TorreLor.Extensions;
using TorreLor.Model;

namespace TorreLor.Converters
{
	public class EnquiryStatusColorConverter : IValueConverter
	{
		/// <summary>
		/// While left at Globals.Epoch the date counts as unknown, and booked statuses stay teal.
		/// </summary>
		public DateTime InspectionDateUTC { get; set; } = Globals.Epoch;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			InspectionStatus status = (InspectionStatus)value;
			if (status.IsEnquired())
			{
				return Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
			}
			if (status.IsInvited())
			{
				return Colors.Teal;
			}
			if (status.IsBooked())
			{
				// A booked inspection whose time has already passed gets the same colour as an
				// attended one.
				if (InspectionDateUTC != Globals.Epoch && InspectionDateUTC < DateTime.UtcNow)
				{
                    return Colors.LightBlue;
				}
				return Colors.Teal;
			}
			if (status.IsAttended())
			{
                return Colors.LightBlue;
			}
			if (status.IsMissed())
			{
				return Colors.Red;
			}
            return Colors.LightGrey;
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
	}
}
