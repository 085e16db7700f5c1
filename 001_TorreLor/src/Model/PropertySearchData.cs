/*
 * Carries a property search request: centre coordinates and a radius, each of which may be null,
 * plus the user searching.
 */
using System;

namespace TorreLor.Model
{
    /// <summary>
    /// Performs a property search
    /// </summary>
    public class PropertySearchData
    {
        public Nullable<double> Latitude { get; set; }

        public Nullable<double> Longitude { get; set; }

        public Nullable<double> Radius { get; set; }

        public UserModel User { get; set; }
    }
}
