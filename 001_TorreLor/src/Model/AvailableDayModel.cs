namespace TorreLor.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A available date and a list of inspection times model.
    /// </summary>
    public class AvailableDayModel
    {
        public AvailableDayModel()
        {
            // Starts empty, so the list is non-null unless replaced.
            AvailableTimes = new List<InspectionTimeModel>();
        }

        /// <summary>
        /// Gets or sets the available date. The date is always stored in UTC.
        /// </summary>
        public DateTime AvailableDayUTC { get; set; }

        /// <summary>
        /// Gets or sets the available date. The date is always stored in local time.
        /// </summary>
        public DateTime AvailableDay { get; set; }

        public List<InspectionTimeModel> AvailableTimes { get; set; }

        /// <summary>
        /// Formats the local AvailableDay, not the UTC one. The output is the short day name, the
        /// day without a leading zero and the short month, with no year, in the current culture.
        /// </summary>
        public string AvailableDayFormatted => AvailableDay.ToString("ddd, d MMM");
    }
}
