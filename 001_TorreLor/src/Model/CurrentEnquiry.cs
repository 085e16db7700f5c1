namespace TorreLor.Model
{
    using System;

    /// <summary>
    /// Carries the inspection status both as an enum and as name and group strings; nothing here
    /// keeps them in step.
    /// </summary>
    public class CurrentEnquiry
    {
        public CurrentEnquiry()
        {
        }

        public int ID { get; set; }

        public string Status { get; set; }

        public string StatusGroup { get; set; }

		public InspectionStatus InspectionStatus { get; set; }

		public string InspectionStatusName { get; set; }

        public string InspectionStatusGroup { get; set; }

        /// <summary>
        /// Unset times stay DateTime.MinValue, since this model has no epoch default.
        /// </summary>
        public DateTime InspectionStatusDateUTC { get; set; }

        public DateTime EnquiryDateUTC { get; set; }

        public Guid EnquiryGUID { get; set; }

        public int ProspectID { get; set; }

        /// <summary>
        /// The booking ID identifier.
        /// </summary>
        public int InspectionID { get; set; }

        /// <summary>
        /// Gets or sets the start time of an inspection (UTC).
        /// </summary>
        public DateTime InspectionStartTimeUTC { get; set; }

        public int InspectionDuration { get; set; }

        // The user id of the agent that created the enquiry.
        public Guid UserID { get; set; }

        // The user initials of the agent of the inspection.
        public string Initials { get; set; }
    }
}
