/*
 * Holds one application's summary: identifiers, creation and status dates in UTC with local-time
 * views, rent, applicants and status data. StatusGroup derives the display group from
 * StatusRequiredID and IsCurrentStatus.
 */
namespace TorreLor.Model
{
    using System;

    public class ApplicationModel
    {
        public int ID { get; set; }
        public int PropertyID { get; set; }
        public int ApplicationID { get; set; }
        public string ApplicationIDPrefix { get; set; }
        public DateTime DateCreatedUTC { get; set; }
        /// <summary>
        /// The conversion runs on every read. A value whose Kind is Unspecified is treated as UTC
        /// by ToLocalTime.
        /// </summary>
        public DateTime DateCreated => DateCreatedUTC.ToLocalTime();

        public int StatusID { get; set; }
        public int StatusRequiredID { get; set; }
        /// <summary>
        /// Maps StatusRequiredID onto an AppStatusGroup by comparing it with the enum's integer
        /// values, so the numbering of this ID must stay in step with the enum.
        /// </summary>
        public AppStatusGroup StatusGroup
        {
            get
            {
                switch (StatusRequiredID)
                {
                    case (int)AppStatusGroup.Received:
                        return AppStatusGroup.Received;
                    case (int)AppStatusGroup.Paid:
                        return AppStatusGroup.Paid;
                    case (int)AppStatusGroup.Unsuccessful:
                        return AppStatusGroup.Unsuccessful;
                    case (int)AppStatusGroup.Withdrawn:
                        return AppStatusGroup.Withdrawn;
                    // Any ID other than Received, Paid, Unsuccessful or Withdrawn falls back on
                    // IsCurrentStatus. When IsCurrentStatus is true the result is Processing; when
                    // it is false the result is Unsuccessful. A non-current application in any
                    // intermediate status therefore groups with the unsuccessful ones.
                    default:
                        if (IsCurrentStatus)
                        {
                            return AppStatusGroup.Processing;
                        }
                        else
                        {
                            return AppStatusGroup.Unsuccessful;
                        }
                }
            }
        }

        public DateTime StatusDateUTC { get; set; }
        public DateTime StatusDateLTC => StatusDateUTC.ToLocalTime();

        public string RentOnApp { get; set; }

        public string ApplicantList { get; set; }

        public bool IsCurrentStatus { get; set; }

        public bool HasChanged { get; set; }

        public string StatusMessage { get; set; }

        public ApplicationExternalStatus ExternalStatus { get; set; }
    }
}
