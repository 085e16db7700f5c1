using Akavache.Sqlite3.Internal;
using System;

namespace TorreLor.Model
{
    /// <summary>
    /// Stores the return from the GetRoutineInspectionForProspect web service. 
    /// </summary>
    public class RoutineInspectionResponse : BookingResponse
    {
        /// <summary>
        /// Contains the staff member name for the inspection
        /// </summary>
        public string StaffFullName { get; set; } = "";

        /// <summary>
        /// Contains the URL of the profile pic for the staff member
        /// </summary>
        public string StaffProfileImageURL { get; set; } = "";

        /// <summary>
        /// Contains the staff phone number so the user can call them if needed
        /// </summary>
        public string StaffPhone { get; set; } = "";

        /// <summary>
        /// Contains the staff email address so the user can email them if needed
        /// </summary>
        public string StaffEmail { get; set; } = "";

        /// <summary>
        /// Stores whether the inspection has maintenance
        /// </summary>
        public bool HasMaintenance { get; set; }

        public string AcceptingProspectName { get; set; }

        public string Address { get; set; } = "";

        [Akavache.Sqlite3.Internal.Ignore]
        public string TimeSinceDate
        {
            get
            {
                // Time remaining until the inspection; once it has passed the span is negative and
                // this returns "now".
                TimeSpan timeSince = InspectionDateTimeUTC - DateTime.UtcNow;//used to return the time until the inspection

                if (timeSince.Days > 365)
                    return "more than 1 year";

                // Singular and plural are chosen from the largest non-zero unit, e.g. 1 day 3
                // hours gives "1 day".
                if (timeSince.Days == 1)
                    return timeSince.Days + " day";
                else if (timeSince.Days > 1)
                    return timeSince.Days + " days";

                if (timeSince.Hours == 1)
                    return timeSince.Hours + " hour";
                else if (timeSince.Hours > 1)
                    return timeSince.Hours + " hours";

                if (timeSince.Minutes == 1)
                    return timeSince.Minutes + " minute";
                else if (timeSince.Minutes > 1)
                    return timeSince.Minutes + " minutes";

                // Exactly one second falls through to "now", since only counts above 1 get a
                // seconds label.
                if (timeSince.Seconds > 1)
                    return timeSince.Seconds + " seconds";

                return "now";

            }
        }

        [Akavache.Sqlite3.Internal.Ignore]
        public string ScheduledInText
        {
            get
            {
                // Same countdown as TimeSinceDate in short form, e.g. 2 days 4 hours gives
                // "Scheduled in 2d".
                TimeSpan timeSince = InspectionDateTimeUTC - DateTime.UtcNow;//used to return the time until the inspection


                if (timeSince.Days > 365)
                {
                    return "Scheduled in > 1y";
                }
                else if (timeSince.Days >= 1)
                {
                    return $"Scheduled in {timeSince.Days}d";
                }
                else if (timeSince.Hours >= 1)
                {
                    return $"Scheduled in {timeSince.Hours}h";
                }
                else if (timeSince.Minutes >= 1)
                {
                    return $"Scheduled in {timeSince.Minutes}m";
                }
                else if (timeSince.Seconds > 1)
                {
                    return $"Scheduled in {timeSince.Seconds}s";
                }
                else
                {
                    return "now";
                }

            }
        }

        [Akavache.Sqlite3.Internal.Ignore]
        public bool HasAcceptingProspectName
        {
            get
            {
                // Whitespace-only names count as absent.
                return !string.IsNullOrWhiteSpace(AcceptingProspectName);
            }
        }
    }
}
