using Plugin.Calendars.Abstractions;
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    /// <summary>
    /// TenantApp application
    /// </summary>
    public class TAApplication
    {
        public Guid UserID { get; set; }

        public int PropertyID { get; set; }

        /// <summary>
        /// Represents proposed lease start date.
        /// </summary>
        public DateTime LeaseStart { get; set; } = new DateTime(2000, 1, 1);

        /// <summary>
        /// Represents other applicants. Those won't have the app. Your application is the main one with extra information.
        /// </summary>
        public List<ApplicationContact> OtherApplicants { get; set; }

        public double AppRent { get; set; }

        /// <summary>
        /// An applicant chooses manually fixed/periodic/monthly. Not shown if link-based lease term exists on the listing.
        /// </summary>
        public ApplicationManualLeaseTerm ManualLeaseTerm { get; set; }

        /// <summary>
        /// Nullable so an unanswered occupant count stays distinct from zero.
        /// </summary>
        public int? AdultOccupants { get; set; }

        public int? ChildOccupants { get; set; }
    }
}
