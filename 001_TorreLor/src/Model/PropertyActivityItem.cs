/*
 * One activity entry on a property: the user, activity type and status, an email subject and body,
 * event and added dates, a viewed flag, and a JSON string.
 */
using System;

namespace TorreLor.Model
{
    public class PropertyActivityItem
    {
        public int ID { get; set; }
        public Guid UserID { get; set; }
        public string Initials { get; set; }
        public int GroupCount { get; set; }
        public int ActivityID { get; set; }
        public int PropertyID { get; set; }
        public int StatusID { get; set; }
        public PropertyActivityItemType ActivityType { get; set; }
        public string EmailSubject { get; set; }
        public string EmailBody { get; set; }
        public DateTime EventDate { get; set; }
        public DateTime DateAddedUTC { get; set; }
        public bool Viewed { get; set; }
        public string PropertyActivityItemJSON { get; set; }
    }
}
