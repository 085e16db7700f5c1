using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class SearchParameters
    {
        public bool PopulatePreferences { get; set; }

        public string CurrentDateTime { get; set; }

        public bool UseCurrentMap { get; set; }

        public Region Region { get; set; }

        public UserPreferences Preferences { get; set; }
    }

    public class Region
    {
        public int ID { get; set; }

        public string Description { get; set; }

        public double MinLatitude { get; set; }

        public double MaxLatitude { get; set; }

        public double MinLongitude { get; set; }

        public double MaxLongitude { get; set; }
    }

    public class UserPreferences
    {
        public UserPreferences()
        {
            // Holds exactly four category flags; index positions must match the order the service
            // expects.
            PropertyCategories = new bool[4];
            // Starts with an empty region list so callers can add regions without a null check.
            Regions = new List<Region>();
        }

        /// <summary>
        /// Stores ID of the user preference
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Stores th UserID that belongs to this preference
        /// </summary>
        public Guid UserID { get; set; }

        /// <summary>
        /// Stores the minimum bed preference
        /// </summary>
        public int MinBeds { get; set; }

        /// <summary>
        /// Store the maximum bed preference
        /// </summary>
        public int MaxBeds { get; set; }

        public int MinBaths { get; set; }

        public int MaxBaths { get; set; }

        public int MinCars { get; set; }

        public int MaxCars { get; set; }

        /// <summary>
        /// Stores the minimum price preference
        /// </summary>
        public double MinPrice { get; set; }

        /// <summary>
        /// Stores the maximum price preference
        /// </summary>
        public double MaxPrice { get; set; }

        public MoveInBy MoveInBy { get; set; }

        public string MoveInDate { get; set; }

        public bool[] PropertyCategories { get; set; }

        public List<Region> Regions { get; set; }
    }

}
