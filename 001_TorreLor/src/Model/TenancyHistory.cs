/*
 * Records one past or current address of a tenant, with rent, landlord and property manager
 * contacts, lease dates and an address joined into one line.
 */
using System;

namespace TorreLor.Model {
    public class TenancyHistory {
        public int ID { get; set; }

        public int PropertyID { get; set; }

        public string StreetNo { get; set; }

        public string UnitNo { get; set; }

        public string Street { get; set; }

        public string Suburb { get; set; }

        public string Postcode { get; set; }

        public string Country { get; set; }

        public string State { get; set; }

        public float WeeklyRent { get; set; }

        public string Address {
            get {
                // Adds the "UnitNo/" prefix only when UnitNo has text. Unit "4", number "12",
                // street "Main St", suburb "Town" and state "VIC" give "4/12 Main St, Town, VIC".
                // Postcode and Country are left out, and null parts join as empty text.
                return (string.IsNullOrEmpty(UnitNo) ? "" : UnitNo + "/") + StreetNo + " " + Street + ", " + Suburb + ", " + State;
            }
        }

        public int LandlordType { get; set; }

        public bool IsCurrentAddress { get; set; }

        public bool IsOwned { get; set; }

        public string PropertyManagerName { get; set; }

        public string PropertyManagerPhone { get; set; }

        public string PropertyManagerEmail { get; set; }

        public string ContactPhone { get; set; }

        /// <summary>
        /// Every date here starts at 1 January 2000 until it is set.
        /// </summary>
        public DateTime LeaseStartDate { get; set; } = new DateTime(2000, 1, 1);
        public DateTime LeaseEndDate { get; set; } = new DateTime(2000, 1, 1);

        public DateTime DateAddedUTC { get; set; } = new DateTime(2000, 1, 1);

        public DateTime LastUpdatedUTC { get; set; } = new DateTime(2000, 1, 1);
        
    }
   
}
