// Stands in for the app's back end (the tenant API), which cannot be had here, and for the places web
// service the app calls directly (Services/SuburbService.cs, the PlacesSearchBar stand-in): autocomplete,
// place details and geocoding in that service's JSON shape (Model/MapsPrediction.cs, PlacesResult.cs,
// GeocodeResult.cs, MapResult.cs), answered from the seeded suburbs and the listings' street addresses.
// A request must carry one of the keys api/Key/GoogleMaps hands out.
using System.Globalization;

namespace TorreLor.Api
{
    /// <summary>
    /// Serves place autocomplete, place details and geocoding from a list that All rebuilds on
    /// every request: the state's seeded suburbs first, then one place per listed property. Each
    /// endpoint first checks the key against the state's GoogleMaps key values. On a bad key it
    /// answers REQUEST_DENIED, with an empty list under that endpoint's own field name.
    /// </summary>
    public static class Places
    {
        const int MaxPredictions = 5;

        sealed class Place
        {
            public string PlaceID;
            public bool IsAddress;
            public string MainText;
            public string SecondaryText;
            public string Description;
            public string FormattedAddress;
            public double Latitude;
            public double Longitude;
            public double ViewportMetres;
            public string CountryCode;
            public TimeZoneInfo Zone;
            public List<object> Components;
            public List<string> Types;
        }

        public static string SuburbAddress(SeedSuburb s) => s.CountryCode == "GB"
            ? $"{s.SuburbName}, {s.City} {s.Postcode}, {s.Country}"
            : $"{s.SuburbName} {s.State} {s.Postcode}, {s.Country}";

        public static void Map(WebApplication app)
        {
            // GET maps/api/place/autocomplete/json?input=&key=[&components=country:au|country:gb][&types=address|(regions)|geocode]
            app.MapGet("maps/api/place/autocomplete/json", (HttpContext ctx, string input, string key, string components, string types) =>
            {
                var state = Web.StateOf(ctx);
                if (!KeyAccepted(state, key)) return Denied("predictions");
                if (string.IsNullOrWhiteSpace(input)) return Results.Json(new { predictions = Array.Empty<object>(), status = "INVALID_REQUEST" });

                var text = input.Trim().ToLowerInvariant();
                var countries = (components ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries)
                    .Select(c => c.Trim()).Where(c => c.StartsWith("country:", StringComparison.OrdinalIgnoreCase))
                    .Select(c => c.Substring("country:".Length).ToUpperInvariant()).ToHashSet();
                var kind = (types ?? "").Trim().ToLowerInvariant();

                // In this stub, a prediction needs the lower-cased input to appear exactly where a
                // word of the description starts. Suburbs rank ahead of street addresses, then by
                // how early the hit falls. A types value outside the switch yields ZERO_RESULTS
                // rather than an error.
                var predictions = All(state)
                    .Where(p => countries.Count == 0 || countries.Contains(p.CountryCode))
                    .Where(p => kind switch
                    {
                        "" or "geocode" => true,
                        "address" => p.IsAddress,
                        "(regions)" or "(cities)" or "regions" or "cities" or "locality" => !p.IsAddress,
                        _ => false,
                    })
                    .Select(p => (p, at: MatchAt(p.Description, text)))
                    .Where(x => x.at >= 0)
                    .OrderBy(x => x.p.IsAddress).ThenBy(x => x.at).ThenBy(x => x.p.Description, StringComparer.Ordinal)
                    .Take(MaxPredictions)
                    .Select(x => Prediction(x.p, x.at, text.Length))
                    .ToList();
                return Results.Json(new { predictions, status = predictions.Count > 0 ? "OK" : "ZERO_RESULTS" });
            });

            // GET maps/api/place/details/json?placeid=&key= (place_id= too)
            app.MapGet("maps/api/place/details/json", (HttpContext ctx, string placeid, string place_id, string key) =>
            {
                var state = Web.StateOf(ctx);
                if (!KeyAccepted(state, key)) return Denied("html_attributions");
                var id = placeid ?? place_id;
                if (string.IsNullOrWhiteSpace(id)) return Results.Json(new { html_attributions = Array.Empty<object>(), status = "INVALID_REQUEST" });
                var place = All(state).FirstOrDefault(p => p.PlaceID == id);
                if (place == null) return Results.Json(new { html_attributions = Array.Empty<object>(), status = "NOT_FOUND" });
                var offset = (int)place.Zone.GetUtcOffset(DateTime.UtcNow).TotalMinutes;
                // In the real service, adr_address is HTML microformat markup. This stub gives the
                // plain formatted address there, and its icon and url point back at this server.
                return Results.Json(new
                {
                    html_attributions = Array.Empty<object>(),
                    result = new
                    {
                        address_components = place.Components,
                        adr_address = place.FormattedAddress,
                        formatted_address = place.FormattedAddress,
                        geometry = Geometry(place),
                        icon = $"{Web.BaseUrl(ctx)}images/places/{(place.IsAddress ? "geocode" : "locality")}.png",
                        id = place.PlaceID,
                        name = place.MainText,
                        place_id = place.PlaceID,
                        reference = place.PlaceID,
                        scope = "GOOGLE",
                        types = place.Types,
                        url = $"{Web.BaseUrl(ctx)}maps/place/{place.PlaceID}",
                        utc_offset = offset,
                        vicinity = place.IsAddress ? place.SecondaryText.Split(',')[0] : place.MainText,
                    },
                    status = "OK",
                });
            });

            // GET maps/api/geocode/json?place_id=&key= | ?address=&key= | ?latlng=LAT,LNG&key=
            app.MapGet("maps/api/geocode/json", (HttpContext ctx, string place_id, string address, string latlng, string key) =>
            {
                var state = Web.StateOf(ctx);
                if (!KeyAccepted(state, key)) return Denied("results");
                var all = All(state);
                List<Place> found;
                // In this stub, address geocoding keeps a place only if every word left after
                // dropping the listed country words occurs in its formatted address. Reverse
                // geocoding gives nothing farther than 2000 metres from the point.
                if (!string.IsNullOrWhiteSpace(place_id))
                    found = all.Where(p => p.PlaceID == place_id).ToList();
                else if (!string.IsNullOrWhiteSpace(address))
                {
                    var words = address.ToLowerInvariant().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Where(w => w != "australia" && w != "scotland" && w != "uk" && w != "united" && w != "kingdom").ToList();
                    found = all.Where(p => words.Count > 0 && words.All(w => p.FormattedAddress.ToLowerInvariant().Contains(w)))
                        .OrderBy(p => p.IsAddress).Take(MaxPredictions).ToList();
                }
                else if (TryLatLng(latlng, out var lat, out var lng))
                    found = all.Select(p => (p, d: Geo.Metres(lat, lng, p.Latitude, p.Longitude)))
                        .Where(x => x.d <= 2000).OrderBy(x => x.d).Select(x => x.p).Take(MaxPredictions).ToList();
                else
                    return Results.Json(new { results = Array.Empty<object>(), status = "INVALID_REQUEST" });

                var results = found.Select(p => new
                {
                    address_components = p.Components,
                    formatted_address = p.FormattedAddress,
                    geometry = Geometry(p),
                    place_id = p.PlaceID,
                    types = p.Types,
                }).ToList();
                return Results.Json(new { results, status = results.Count > 0 ? "OK" : "ZERO_RESULTS" });
            });
        }

        static bool KeyAccepted(State state, string key) =>
            !string.IsNullOrEmpty(key) && state.Seed.Keys.GoogleMaps.Values.Contains(key);

        static IResult Denied(string listName) => Results.Json(new Dictionary<string, object>
        {
            [listName] = Array.Empty<object>(),
            ["status"] = "REQUEST_DENIED",
            ["error_message"] = "The provided API key is invalid.",
        });

        /// <summary>Where the typed text starts a word of the description (-1: nowhere).</summary>
        static int MatchAt(string description, string text)
        {
            var d = description.ToLowerInvariant();
            for (var i = d.IndexOf(text, StringComparison.Ordinal); i >= 0; i = d.IndexOf(text, i + 1, StringComparison.Ordinal))
                if (i == 0 || " ,/".Contains(d[i - 1])) return i;
            return -1;
        }

        static object Prediction(Place p, int at, int length)
        {
            var terms = new List<object>();
            var offset = 0;
            foreach (var part in p.Description.Split(", "))
            {
                terms.Add(new { offset, value = part });
                offset += part.Length + 2;
            }
            var mainAt = MatchAt(p.MainText, p.Description.Substring(at, length).ToLowerInvariant());
            return new
            {
                description = p.Description,
                id = p.PlaceID,
                matched_substrings = new[] { new { length, offset = at } },
                place_id = p.PlaceID,
                reference = p.PlaceID,
                structured_formatting = new
                {
                    main_text = p.MainText,
                    main_text_matched_substrings = mainAt >= 0 ? new object[] { new { length, offset = mainAt } } : Array.Empty<object>(),
                    secondary_text = p.SecondaryText,
                },
                terms,
                types = p.Types,
            };
        }

        static object Geometry(Place p)
        {
            // The viewport is a fixed half-size, 1500 m for suburbs and 75 m for addresses, rather
            // than the place's real extent. For example, 1500 / 111320 gives about 0.0135 degrees
            // of latitude each way.
            var dLat = p.ViewportMetres / 111320.0;
            var dLng = p.ViewportMetres / (111320.0 * Math.Cos(p.Latitude * Math.PI / 180));
            return new
            {
                location = new { lat = p.Latitude, lng = p.Longitude },
                location_type = p.IsAddress ? "ROOFTOP" : "APPROXIMATE",
                viewport = new
                {
                    northeast = new { lat = p.Latitude + dLat, lng = p.Longitude + dLng },
                    southwest = new { lat = p.Latitude - dLat, lng = p.Longitude - dLng },
                },
            };
        }

        static bool TryLatLng(string text, out double lat, out double lng)
        {
            lat = lng = 0;
            var parts = (text ?? "").Split(',');
            return parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng);
        }

        static object Component(string longName, string shortName, params string[] types) =>
            new { long_name = longName, short_name = shortName, types };

        /// <summary>Every place this service knows: the suburbs, then the listings' street addresses.</summary>
        static List<Place> All(State state)
        {
            var list = new List<Place>();
            foreach (var s in state.Suburbs)
                list.Add(SuburbPlace(s));
            foreach (var r in state.Properties)
                list.Add(AddressPlace(r));
            return list;
        }

        static List<object> AreaComponents(SeedSuburb s)
        {
            var c = new List<object>();
            if (s.CountryCode == "GB")
            {
                c.Add(Component(s.SuburbName, s.SuburbName, "neighborhood", "political"));
                c.Add(Component(s.City, s.City, "locality", "political"));
                c.Add(Component(s.City, s.City, "postal_town"));
                c.Add(Component(s.StateName ?? s.State, s.State, "administrative_area_level_2", "political"));
                c.Add(Component("Scotland", "Scotland", "administrative_area_level_1", "political"));
            }
            else
            {
                c.Add(Component(s.SuburbName, s.SuburbName, "locality", "political"));
                if (!string.IsNullOrEmpty(s.Council)) c.Add(Component(s.Council, s.Council, "administrative_area_level_2", "political"));
                c.Add(Component(s.StateName ?? s.State, s.State, "administrative_area_level_1", "political"));
            }
            c.Add(Component(s.Country, s.CountryCode, "country", "political"));
            c.Add(Component(s.Postcode, s.Postcode, "postal_code"));
            return c;
        }

        static Place SuburbPlace(SeedSuburb s)
        {
            var gb = s.CountryCode == "GB";
            var secondary = gb ? $"{s.City}, {s.Country}" : $"{s.State}, {s.Country}";
            return new Place
            {
                PlaceID = s.PlaceID,
                MainText = s.SuburbName,
                SecondaryText = secondary,
                Description = gb ? $"{s.SuburbName}, {secondary}" : $"{s.SuburbName} {secondary}",
                FormattedAddress = SuburbAddress(s),
                Latitude = s.Latitude,
                Longitude = s.Longitude,
                ViewportMetres = 1500,
                CountryCode = s.CountryCode,
                Zone = ZoneOf(s),
                Components = AreaComponents(s),
                Types = gb ? new List<string> { "neighborhood", "political" } : new List<string> { "locality", "political" },
            };
        }

        static Place AddressPlace(PropertyRecord r)
        {
            var p = r.Base;
            var s = r.Suburb;
            var gb = s.CountryCode == "GB";
            var slash = p.StreetNo.IndexOf('/');
            var unit = slash > 0 ? p.StreetNo.Substring(0, slash) : null;
            var number = slash > 0 ? p.StreetNo.Substring(slash + 1) : p.StreetNo;
            var components = new List<object>();
            if (unit != null) components.Add(Component(unit, unit, "subpremise"));
            components.Add(Component(number, number, "street_number"));
            components.Add(Component(p.Street, ShortStreet(p.Street), "route"));
            components.AddRange(AreaComponents(s));

            var main = $"{p.StreetNo} {p.Street}";
            var secondary = gb ? $"{s.City}, {s.Country}" : $"{s.SuburbName} {s.State}, {s.Country}";
            return new Place
            {
                PlaceID = $"torrelor-address-{p.ID}",
                IsAddress = true,
                MainText = main,
                SecondaryText = secondary,
                Description = $"{main}, {secondary}",
                FormattedAddress = gb ? $"{main}, {s.City} {s.Postcode}, {s.Country}" : $"{main}, {s.SuburbName} {s.State} {s.Postcode}, {s.Country}",
                Latitude = p.Latitude,
                Longitude = p.Longitude,
                ViewportMetres = 75,
                CountryCode = s.CountryCode,
                Zone = r.Zone,
                Components = components,
                Types = unit != null ? new List<string> { "subpremise" } : new List<string> { "street_address" },
            };
        }

        static string ShortStreet(string street)
        {
            var words = street.Split(' ');
            var last = words[^1] switch
            {
                "Street" => "St", "Road" => "Rd", "Avenue" => "Ave", "Crescent" => "Cres", "Place" => "Pl",
                "Lane" => "Ln", "Terrace" => "Tce", "Parade" => "Pde", "Drive" => "Dr",
                _ => words[^1],
            };
            words[^1] = last;
            return string.Join(' ', words);
        }

        static TimeZoneInfo ZoneOf(SeedSuburb s)
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById(s.TimeZone); }
            catch (Exception) { return TimeZoneInfo.CreateCustomTimeZone(s.TimeZone ?? "fixed", TimeSpan.FromHours(s.UtcOffsetHours), s.TimeZone, s.TimeZone); }
        }
    }
}
