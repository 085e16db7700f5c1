namespace TorreLor.Model
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A booking response model.
	/// </summary>
	public class BookingResponse
	{
		public BookingResponse()
		{
			// Non-null empty list by default; the public setter can still replace it with null.
			AvailableDays = new List<AvailableDayModel>();
		}

		public ResponseStatus Status { get; set; }

		public int PropertyID { get; set; }

		public int EnquiryID { get; set; }

		/// <summary>
		/// The booking ID identifier.
		/// </summary>
		public int InspectionID { get; set; }

		public InspectionStatus InspectionStatus { get; set; }

		/// <summary>
		/// Gets or sets the date of an inspection time. The starting time is always
		/// stored in UTC.
		/// </summary>
		public DateTime InspectionDateTime { get; set; }

		/// <summary>
		/// Defaults to Globals.Epoch. Nothing here keeps it in step with InspectionDateTime.
		/// </summary>
		public DateTime InspectionDateTimeUTC { get; set; } = Globals.Epoch;

		public List<AvailableDayModel> AvailableDays { get; set; }

		// The user id of the agent that updated the response.
		public Guid UserID { get; set; }

		// The user initials of the agent that updated the response.
		public string Initials { get; set; }
	}
}
