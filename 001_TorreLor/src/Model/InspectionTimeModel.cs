/*
 * Describes one inspection time slot by its start time and its length in minutes, and derives the
 * end times on each read.
 */
namespace TorreLor.Model
{
    using System;

    public class InspectionTimeModel
	{
		public int InspectionID { get; set; }

		public int StaffID { get; set; }

		public int Duration { get; set; }

	    public DateTime StartDayTimeUTC { get; set; }

		public DateTime StartDayTime { get; set; }

	    /// <summary>
	    /// The end is the start plus Duration minutes. For example, a 9:30 start with Duration 45
	    /// ends at 10:15, and under an English culture TimeSlotFormatted shows "9:30 AM-10:15 AM".
	    /// </summary>
	    public DateTime EndDayTimeUTC => StartDayTimeUTC.AddMinutes(Duration); 

		public DateTime EndDayTime => StartDayTime.AddMinutes(Duration);

		public bool Available { get; set; }

		public string TimeSlotFormatted => $"{StartDayTime:h:mm tt}-{EndDayTime:h:mm tt}";
	}
}
