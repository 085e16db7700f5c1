/*
 * Classes for deserializing a place-details JSON response. The lowercase snake_case property names
 * match the JSON keys directly, so no attribute mapping is needed. PlaceDetails is the root: a
 * status string, attributions and one Result, whose Geometry gives a point location and a
 * Viewport.
 */
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class AddressComponent
    {
        public string long_name { get; set; }
        public string short_name { get; set; }
        public List<string> types { get; set; }
    }

    public class Location
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Northeast
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Southwest
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    /// <summary>
    /// Northeast and Southwest share the same lat/lng shape; they are the corners of a box around
    /// the place.
    /// </summary>
    public class Viewport
    {
        public Northeast northeast { get; set; }
        public Southwest southwest { get; set; }
    }

    public class Geometry
    {
        public Location location { get; set; }
        public Viewport viewport { get; set; }
    }

    public class Result
    {
        public List<AddressComponent> address_components { get; set; }
        public string adr_address { get; set; }
        public string formatted_address { get; set; }
        public Geometry geometry { get; set; }
        public string icon { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string place_id { get; set; }
        public string reference { get; set; }
        public string scope { get; set; }
        public List<string> types { get; set; }
        public string url { get; set; }
        public int utc_offset { get; set; }
        public string vicinity { get; set; }
    }

    public class PlaceDetails
    {
        /// <summary>
        /// Elements are kept as plain objects because no typed shape is defined for them.
        /// </summary>
        public List<object> html_attributions { get; set; }
        public Result result { get; set; }
        public string status { get; set; }
    }
}
