/*
 * Data models for organising inspections by date. OrganiseDataModel holds a selected day with its
 * properties and inspections. Each OrganisePropertyModel carries a property's details, its
 * inspection slots grouped by DateTime, its travel times and the chosen slot.
 * OrganiseListItemModel wraps one entry of a mixed list together with its time span.
 */
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class OrganiseListItemModel
    {
        public OrganiseListItemType Type { get; set; }

        /// <summary>
        /// Holds any object; Type tells the consumer which kind it is, so casts must match it.
        /// </summary>
        public object ListItem { get; set; }

        public DateTime TimeSpanStart { get; set; }

        public DateTime TimeSpanEnd { get; set; }
    }

    public class OrganiseDataModel
    {
        public OrganiseDataModel()
        {
            // Both lists start empty so callers can add to them without null checks.
            Properties = new List<OrganisePropertyModel>();
            Inspections = new List<InspectionData>();
        }

        public DateTime SelectedDate { get; set; }

        public string SelectedDateString { get; set; }
        public List<OrganisePropertyModel> Properties { get; set; }

        public List<InspectionData> Inspections { get; set; }
    }

    public class OrganisePropertyModel
    {
        public OrganisePropertyModel()
        {
            PropDetail = new PropertyModel();
            AllInspectionTimes = new Dictionary<DateTime, List<OrganiseInspectionTimeModel>>();
            TravelTimes = new List<PropertyTravelTime>();
        }

        public PropertyModel PropDetail { get; set; }

        public Dictionary<DateTime, List<OrganiseInspectionTimeModel>> AllInspectionTimes { get; set; }

        public List<PropertyTravelTime> TravelTimes { get; set; }

        /// <summary>
        /// Starts empty and changes only through SetSelectedDateTimeString or a direct set.
        /// </summary>
        public string SelectedDateTimeString { get; set; } = string.Empty;

        public InspectionStatus EnquiryInspectionStatusID { get; set; }

        public int EnquiryID { get; set; }

        public bool Available { get; set; }

        public DateTime SelectedDateTime { get; set; }

        public DateTime SelectedDateTimeUTC { get; set; }

        public void SetSelectedDateTimeString()
        {
            // Globals.Epoch marks that no time is selected, and in that case the string keeps its
            // old value. The format gives a two-digit day, the full month name, a two-digit year
            // and 12-hour time with AM/PM, in the current culture.
            if (SelectedDateTime != Globals.Epoch)
                SelectedDateTimeString = SelectedDateTime.ToString("dd MMMM yy h:mm tt");
        }
    }

    public class PropertyTravelTime
    {
        public int PropertyID { get; set; }

        public int TimeToProperty { get; set; }
    }

    public class OrganiseInspectionTimeModel
    {
        public int InspectionID { get; set; }

        public int StaffID { get; set; }

        public int Duration { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public DateTime StartDayTimeUTC { get; set; }

        public bool Available { get; set; }
    }
}
