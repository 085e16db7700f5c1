/*
 * EnquiryData bundles one enquiry with its property and inspection models, and its constructor
 * creates all three so none starts null. EnquiryModel holds the enquiry's IDs, status, message and
 * times. It turns InspectionStatus into short and long labels by checking which band of status
 * values it falls in. Both labels also look at RegisteredTimeUTC, so a registration whose time has
 * passed shows as inspected while the status is still in the registered band.
 */
using System;

namespace TorreLor.Model
{
    public class EnquiryData
    {
        public EnquiryData()
        {
            EnqDetail = new EnquiryModel();
            PropDetail = new PropertyModel();
            InspDetail = new InspectionModel();
        }

        public EnquiryModel EnqDetail { get; set; }
        public PropertyModel PropDetail { get; set; }
        public InspectionModel InspDetail { get; set; }
    }

    public class EnquiryModel
    {
        #region Public Properties

        public int ID { get; set; }
        public int ProspectID { get; set; }
        public ActiveState ActiveState { get; set; }
        public int PropertyID { get; set; }
        public int InspectionID { get; set; }
        /// <summary>
        /// Status of prospect at Agent's property detail in the 
        /// light of each online application
        /// </summary>
        public InspectionStatus InspectionStatusID { get; set; }
        /// <summary>
        /// The label depends on the enum's numeric order, split at four boundaries: below
        /// TimesAdvised is Waiting, from there up to Registered is Unregistered, then Registered up
        /// to InspectionNoShow, then Culture.Inspected up to CancelInspection, and Cancelled from
        /// CancelInspection upward.
        /// </summary>
        public string ShortInspectionStatus
        {
            get
            {
                // In the registered band, the result is Culture.Inspected when RegisteredTimeUTC
                // is not Globals.Epoch and is earlier than the current UTC time. For example, a
                // registration an hour ago reads as inspected, while one an hour from now reads
                // Registered.
                if (InspectionStatusID < InspectionStatus.TimesAdvised)
                    return "Waiting";
                else if (InspectionStatusID >= InspectionStatus.TimesAdvised && InspectionStatusID < InspectionStatus.Registered)
                    return "Unregistered";
                else if (InspectionStatusID >= InspectionStatus.Registered && InspectionStatusID < InspectionStatus.InspectionNoShow)
                    return (RegisteredTimeUTC != Globals.Epoch && RegisteredTimeUTC < DateTime.UtcNow) ? Culture.Inspected : "Registered";
                else if (InspectionStatusID >= InspectionStatus.InspectionNoShow && InspectionStatusID < InspectionStatus.CancelInspection)
                    return Culture.Inspected;
                else if (InspectionStatusID >= InspectionStatus.CancelInspection)
                    return "Cancelled";
                else
                    return "Unknown";
            }
        }
        /// <summary>
        /// Uses the same bands and the same registered-time check as ShortInspectionStatus, and
        /// only the first two labels are worded longer. A change to the band boundaries has to be
        /// made in both getters.
        /// </summary>
        public string LongInspectionStatus
        {
            get
            {
                if (InspectionStatusID < InspectionStatus.TimesAdvised)
                    return "Waiting For Times";
                else if (InspectionStatusID >= InspectionStatus.TimesAdvised && InspectionStatusID < InspectionStatus.Registered)
                    return "Not Registered";
                else if (InspectionStatusID >= InspectionStatus.Registered && InspectionStatusID < InspectionStatus.InspectionNoShow)
                    return (RegisteredTimeUTC != Globals.Epoch && RegisteredTimeUTC < DateTime.UtcNow) ? Culture.Inspected : "Registered";
                else if (InspectionStatusID >= InspectionStatus.InspectionNoShow && InspectionStatusID < InspectionStatus.CancelInspection)
                    return Culture.Inspected;
                else if (InspectionStatusID >= InspectionStatus.CancelInspection)
                    return "Cancelled";
                else
                    return "Unknown";
            }
        }
        public DateTime EnquiryDateUTC { get; set; }
        /// <summary>
        /// Converted on every read using the device's current time zone. A stored value whose Kind
        /// is Unspecified is treated as UTC by ToLocalTime, and one whose Kind is Local comes back
        /// unchanged.
        /// </summary>
        public DateTime EnquiryDate { get { return EnquiryDateUTC.ToLocalTime(); } }
        public string Message { get; set; }
        public DateTime RegisteredTimeUTC { get; set; }

        public bool HasChanged { get; set; }
        #endregion
    }
}
