/*
 * One geocoding result deserialised by Newtonsoft.Json from snake_case fields, with computed
 * properties that pull address parts out of its components. Each lookup takes the ShortName of the
 * first component whose Types contain a given tag. It gives null when AddressComponents is null or
 * nothing matches. Country and the choice of state tag come from PreferencesService.Country, an
 * app setting, not from the result itself.
 */
using TorreLor.Extensions;
using TorreLor.Services;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
    public class MapResult
    {
        [JsonProperty("address_components")]
        public List<AddressComponents> AddressComponents { get; set; }

        [JsonProperty("formatted_address")]
        public string FormattedAddress { get; set; }

        [JsonProperty("place_id")]
        public string PlaceID { get; set; }

        [JsonProperty("types")]
        public List<string> Types { get; set; }

        [JsonProperty("geometry")]
        public Geometry Geometry { get; set; }

        public string Country => PreferencesService.Country.ToString();

        public string State
        {
            get
            {
                switch (PreferencesService.Country)
                {
                    // For Scotland the level-2 area serves as the state; every other country,
                    // listed or not, uses level 1.
                    case TorreLor.Model.Country.Scotland:
                        return AddressComponents?.Where(c => c.Types.Contains("administrative_area_level_2")).Select(c => c.ShortName).FirstOrDefault();
                    case TorreLor.Model.Country.Australia:
                    case TorreLor.Model.Country.NewZealand:
                    default:
                        return AddressComponents?.Where(c => c.Types.Contains("administrative_area_level_1")).Select(c => c.ShortName).FirstOrDefault();
                }
            }
        }

        public string PostCode => AddressComponents?.Where(c => c.Types.Contains("postal_code")).Select(c => c.ShortName).FirstOrDefault();

        public string SuburbName => AddressComponents?.Where(c => c.Types.Contains("locality")).Select(c => c.ShortName).FirstOrDefault();

        /// <summary>
        /// Falls back to 0.0 when the geometry or its location is missing.
        /// </summary>
        public double Latitude => Geometry?.location?.lat ?? 0.0;

        public double Longitude => Geometry?.location?.lng ?? 0.0;

        public string CountryCode => Country.ParseToCountryCode();
    }
}
