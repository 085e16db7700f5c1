using DurianCode.PlacesSearchBar;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace TorreLor.Model
{
    public class SuburbModel
    {
        /// <summary>
        /// Stores the ID of the suburb in our watchlist table, used to remove items from the watchlist
        /// </summary>
        public int ID { get; set; }

        public string SuburbName { get; set; }

        /// <summary>
        /// Contains the postcode of the suburb
        /// </summary>
        public string Postcode { get; set; }

        /// <summary>
        /// Contains the state of the suburb
        /// </summary>
        public string State { get; set; }

        public string CountryCode { get; set; }

        /// <summary>
        /// Contains the latitude of the suburb
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Contains the longitude of the suburb
        /// </summary>
        public double Longitude { get; set; }

        public double MinLatitude { get; set; }

        public double MaxLatitude { get; set; }

        public double MinLongitude { get; set; }

        public double MaxLongitude { get; set; }

        public double Radius { get; set; }

        /// <summary>
        /// Stores the users last response of a recent enquiry - used to determine when we ask about tenant needing an extended search radius
        /// </summary>
        public double RecentEnquiryLatitude { get; set; }

        /// <summary>
        /// Stores the users last response of a recent enquiry - used to determine when we ask about tenant needing an extended search radius
        /// </summary>
        public double RecentEnquiryLongitude { get; set; }

        /// <summary>
        /// Radius is held in metres, e.g. 2500 gives 2.5 km.
        /// </summary>
        public double RadiusInKm
        {
            get
            {
                return Math.Round((this.Radius / 1000.0), 1);
            }
        }

        public double RadiusInMiles
        {
            get
            {
                // Metres to miles rounded to one decimal, e.g. 2500 × 0.62137 / 1000 gives 1.6 mi.
                return Math.Round((this.Radius * 0.62137 / 1000.0), 1);
            }
        }

        /// <summary>
        /// The UK API location uses miles; all others use kilometres.
        /// </summary>
        public double RadiusCulture
        {
            get
            {
                return Globals.APILocation == APILocation.UK ? RadiusInMiles : RadiusInKm;
            }
        }

        public string RadiusString
        {
            get
            {
                return RadiusCulture.ToString() + " " + (Globals.APILocation == APILocation.UK ? "mi" : "km");
            }
        }

        public string PredictionAddress { get; set; }

        public string FullAddress { get; set; }

        public string StreetNo { get; set; }

        public string UnitNo { get; set; }

        public string Street { get; set; }

        public string Suburb { get; set; }

        public string Country { get; set; }

        public string PlaceID { get; set; }

        public string PlaceName { get; set; }

        public bool IsPartial { get; set; }

        /// <summary>
        /// Compares to see if two suburbs are equal.
        /// </summary>
        public bool IsEqualTo(object obj)
        {
            // Only the exact SuburbModel type is compared; subclasses never count as equal.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            SuburbModel suburb = (SuburbModel)obj;
            // Names and addresses are ignored; suburbs count as equal when latitude, longitude and
            // radius each differ by less than 0.0001.
            if (Math.Abs(Latitude - suburb.Latitude) < 0.0001
            && Math.Abs(Longitude - suburb.Longitude) < 0.0001
            && Math.Abs(Radius - suburb.Radius) < 0.0001)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public SuburbModel() { }
        /// <summary>
        /// Only prediction text and place ID are set here, so IsPartial marks that coordinates and
        /// address parts are still missing.
        /// </summary>
        public SuburbModel(MapsPrediction prediction)
        {
            FullAddress = prediction.Description;
            PlaceName = prediction.StructuredFormatting?.MainText;
            PlaceID = prediction.PlaceId;
            IsPartial = true;
        }
        public SuburbModel(Place place)
        {
            // Address parts are read from the raw place-details JSON; a part whose type is absent
            // is left null.
            PlaceDetails details = JsonConvert.DeserializeObject<PlaceDetails>(place.Raw);
            FullAddress = details.result.formatted_address;
            StreetNo = details.result.address_components.Where(c => c.types.Contains("street_number")).Select(c => c.short_name).FirstOrDefault();
            Street = details.result.address_components.Where(c => c.types.Contains("route")).Select(c => c.long_name).FirstOrDefault();            
            Suburb = details.result.address_components.Where(c => c.types.Contains("locality")).Select(c => c.short_name).FirstOrDefault();
            State = details.result.address_components.Where(c => c.types.Contains("administrative_area_level_1")).Select(c => c.short_name).FirstOrDefault();
            Postcode = details.result.address_components.Where(c => c.types.Contains("postal_code")).Select(c => c.short_name).FirstOrDefault();
            Country = details.result.address_components.Where(c => c.types.Contains("country")).Select(c => c.long_name).FirstOrDefault();
            // When the place itself is a subpremise its short name is the unit number; otherwise
            // the last word of the subpremise name is taken, e.g. "Unit 4" or "4" gives "4".
            if (details.result.types[0] == "subpremise")
            {
                UnitNo = details.result.address_components.Where(c => c.types.Contains("subpremise")).Select(c => c.short_name).FirstOrDefault();
            }
            else
            {
                UnitNo = details.result.address_components.Where(c => c.types.Contains("subpremise")).Select(c => c.short_name.Split(' ').Last()).FirstOrDefault();
            }
            IsPartial = true;
        }
        public SuburbModel(Place place, AutoCompletePrediction prediction) : this(place)
        {
            // Inserts the postcode before ", Country", e.g. "1 Main St, Town, Australia" with
            // postcode "3000" gives "1 Main St, Town 3000, Australia". If ", Country" is missing,
            // the description is kept as it is.
            var countryPos = prediction.Description.IndexOf(", " + Country);
            PredictionAddress = countryPos < 0 ? prediction.Description : prediction.Description.Insert(countryPos, " " + Postcode);
            // The text before the street name overrides StreetNo from place details, so "5/12 Main
            // St" gives "5/12" and "12 Main St" gives "12".
            var streetPos = PredictionAddress.IndexOf(" " + Street);
            if (streetPos > 0)
            {
                StreetNo = PredictionAddress.Substring(0, streetPos);
            }
            // A slash marks a unit prefix, e.g. "5/12 Main St" gives UnitNo "5".
            var firstSlashIndex = PredictionAddress.IndexOf('/');
            if (firstSlashIndex != -1)
            {
                UnitNo = PredictionAddress.Substring(0, firstSlashIndex);
            }
            IsPartial = true;
        }
    }
}
