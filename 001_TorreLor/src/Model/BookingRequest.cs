namespace TorreLor.Model
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A booking request model.
	/// </summary>
	public class BookingRequest
	{
		public BookingRequest()
		{
			// Starts empty so callers can add days without a null check.
			AvailableDays = new List<AvailableDayModel>();
		}

		/// <summary>
		/// Creates a new set as an alternative option for the selected date, or a
		/// pending inspection date.
		/// </summary>
		public RequestType RequestType { get; set; }

		public int PropertyID { get; set; }

		public int EnquiryID { get; set; }

		/// <summary>
		/// The booking ID identifier.
		/// </summary>
		public int InspectionID { get; set; }

		public string Message { get; set; }

		public InspectionStatus InspectionStatus { get; set; }

		/// <summary>
		/// Gets or sets the date of an inspection time. The starting time is always
		/// stored in UTC.
		/// </summary>
		public DateTime InspectionDateTime { get; set; }

		/// <summary>
		/// Defaults to Globals.Epoch rather than DateTime.MinValue. InspectionDateTime is set
		/// separately and is not derived from this.
		/// </summary>
		public DateTime InspectionDateTimeUTC { get; set; } = Globals.Epoch;
		public List<AvailableDayModel> AvailableDays { get; set; }
	}
}
