using Akavache.Sqlite3.Internal;
using System;

namespace TorreLor.Model
{
    /// <summary>
    /// Model that stores details of an Activity Item related to a saved property
    /// </summary>
    public class PropertyActivityItemModel
    {
        /// <summary>
        /// Primary key of the local table; items with the same ID replace each other.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }

        public Guid UserID { get; set; }
        /// <summary>
        /// Stores the property contacts initials to display on the activity list
        /// </summary>
        public string Initials { get; set; }

        /// <summary>
        /// Stores number of notifications that are grouped together, so we know how many have been seen. Will be 0 if only 1 notification
        /// </summary>
        public int GroupCount { get; set; }

        /// <summary>
        /// Stores the activity that drove this notification
        /// </summary>
        public PropertyActivityItemType ActivityType { get; set; }

        /// <summary>
        /// Stores the associated activity ID for the activity. e.g  A view in the prop history table has an ID, if this is not 0, then a history items needs to be opened. 
        /// </summary>
        public int ActivityID { get; set; }

        public int StatusID { get; set; }

        public int PropertyID { get; set; }

        /// <summary>
        /// Notification contains limited detail about the property, the PropertyDetails model contains more information about the property. This is stored locally, and we request it if needed
        /// </summary>
        [Akavache.Sqlite3.Internal.Ignore]
        public PropertyModel PropDetail { get; set; }


        /// <summary>
        /// Ignored fields are not saved to the local table and are empty after reload unless filled
        /// again.
        /// </summary>
        [Akavache.Sqlite3.Internal.Ignore]
        public string StatusName { get; set; }

        [Akavache.Sqlite3.Internal.Ignore]
        public string EmailSubject { get; set; }

        [Akavache.Sqlite3.Internal.Ignore]
        public string EmailBody { get; set; }

        /// <summary>
        /// Stores the date of the email, or the inspection. Will be epoch date if not filled
        /// </summary>
        [Akavache.Sqlite3.Internal.Ignore]
        public DateTime EventDate { get; set; }

        /// <summary>
        /// Stores the date the activity happened on, in UTC
        /// </summary>
        public DateTime DateAddedUTC { get; set; }

        /// <summary>
        /// If a mobile user has seen this item already, then it is set to true
        /// </summary>
        public bool Viewed { get; set; }

        /// <summary>
        /// Stores the raw JSON that was used to create this item, so we can show more detail about it later if needed
        /// </summary>
        public string PropertyActivityItemJSON { get; set; }

        /// <summary>
        /// Responsible for deleting the item from the list rather than inspection api being called
        /// </summary>
        public bool IsPropertySetAsDeleted { get; set; } = false;

        /// <summary>
        /// Computed on each read from the current clock and not stored in the table, so bound views
        /// only refresh when notified.
        /// </summary>
        [Akavache.Sqlite3.Internal.Ignore]
        public string TimeSinceDate
        {
            get
            {
                // Elapsed time since the item was added; a DateAddedUTC in the future gives a
                // negative span, and every check below then fails, so it shows "now".
                TimeSpan timeSince = DateTime.UtcNow - DateAddedUTC;

                // Only the largest whole unit is shown, e.g. 2 days 5 hours gives "2d" and 90
                // minutes gives "1h".
                if (timeSince.Days > 365)
                    return "1y+";

                if (timeSince.Days >= 1)
                    return timeSince.Days + "d";

                if (timeSince.Hours >= 1)
                    return timeSince.Hours + "h";

                if (timeSince.Minutes >= 1)
                    return timeSince.Minutes + "m";

                if (timeSince.Seconds >= 1)
                    return timeSince.Seconds + "s";

                return "now";

            }
        }

        /// <summary>
        /// PropDetail starts as an empty model so bindings to it never meet a null before the full
        /// details are loaded.
        /// </summary>
        public PropertyActivityItemModel()
        {
            PropDetail = new PropertyModel();//initialise the model
        }
    }


}
