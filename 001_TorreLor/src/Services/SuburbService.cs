/*
 * Keeps the app's suburb data in three forms: a full list fetched from the server and stored
 * locally, a short set of suggestions drawn from the user's own enquiries, and lookups against the
 * Google Places autocomplete and Geocoding web APIs. The shared instance holds state across calls.
 * One piece is the suggestion list, which fills up to four entries and keeps them until they are
 * removed or replaced. The other is a flag that makes the server list download once per instance,
 * retrying on later calls until a download succeeds. GetPredictions turns typed text into
 * candidate places, and GetSuburb then resolves a chosen candidate's place ID into a full suburb,
 * falling back to device geocoding when the API gives no coordinates. Most methods catch and log
 * their own exceptions and return null or an empty list, or leave the input unchanged, rather than
 * throwing.
 */
using PhoneNumbers;
using TorreLor.Extensions;
using TorreLor.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Maps;

namespace TorreLor.Services
{
    public class SuburbService
    {
        #region DataMembers

        /// <summary>
        /// Storage key under which Reload saves and GetAll reads the full suburb list.
        /// </summary>
        private const string keySuburbList = "SuburbList";
        /// <summary>
        /// Upper bound on suggestedFromEnquiries; reaching it both stops filling and makes
        /// GetSuggestionsFromEnquiries return the held list straight away.
        /// </summary>
        private const int maxSuggestions = 4;

        /// <summary>
        /// Suggestions built up by GetSuggestionsFromEnquiries; this same list object is returned
        /// to callers, so it keeps its entries between calls until removed or replaced by
        /// ClearSuggestions.
        /// </summary>
        List<SuburbModel> suggestedFromEnquiries = new List<SuburbModel>();
        private static SuburbService instance;

        public const string ConditionsOfSale = "YardWork";
        /// <summary>
        /// Set only after Reload both fetches and saves the list, so a failed download is tried
        /// again on the next call.
        /// </summary>
        private bool reloaded;

        #endregion DataMembers

        #region Properties

        /// <summary>
        /// Creates the shared instance on first access; after DisposeObject the next access builds
        /// a new one with empty suggestions and reloaded false.
        /// </summary>
        public static SuburbService Instance
        {
            get
            {
                instance = instance ?? new SuburbService();
                return instance;
            }
        }

        #endregion Properties

        #region Constructors

        public SuburbService()
        { }

        /// <summary>
        /// Clears the static reference only when it still points at this object, so a newer
        /// instance stored there is kept.
        /// </summary>
        ~SuburbService()
        {
            if (ReferenceEquals(instance, this))
                instance = null;
        }

        public static void DisposeObject()
        {
            instance = null;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Downloads and stores the server list when forced or not yet loaded, then reads it back
        /// from local storage; any failure is logged and an empty list is returned, so callers
        /// never get null.
        /// </summary>
        private async Task<List<SuburbModel>> GetFullSuburbList(bool forceReload = false)
        {
            List<SuburbModel> suburbList = null;

            try
            {
                if (forceReload || !reloaded)
                {
                    await Reload();
                }

                suburbList = await GetAll();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return suburbList ?? new List<SuburbModel>();
        }

        /// <summary>
        /// Returns up to four suburbs from the user's enquiries, skipping any already in
        /// currentSuburbs or already suggested. Example: with three suggestions held, the first new
        /// suburb found brings the count to four and the loop stops; a later call returns those
        /// four without fetching enquiries.
        /// </summary>
        public async Task<List<SuburbModel>> GetSuggestionsFromEnquiries(List<SuburbModel> currentSuburbs)
        {
            try
            {
                if (suggestedFromEnquiries.Count >= maxSuggestions)
                {
                    return suggestedFromEnquiries;
                }

                // get personal enquiries
                var enquiryList = await App.EnquiryService.GetEnquiries(false);
                if (enquiryList.IsEmpty())
                {
                    return suggestedFromEnquiries;
                }

                // Newest enquiries come first, so the cap keeps the most recent suburbs.
                enquiryList = enquiryList.OrderByDescending(e => e.EnqDetail.EnquiryDateUTC).ToList();

                // get suburb list to compare lats and longs from enquiries
                var suburbList = await GetFullSuburbList() ?? new List<SuburbModel>();

                // loop enquiries - add suburbs not already suggested or selected
                foreach (var enquiry in enquiryList)
                {
                    var property = enquiry?.PropDetail;
                    if (property != null && !property.Suburb.IsEmpty())
                    {
                        // Name match ignores case here but postcode must match exactly; a matched
                        // entry from the stored list is used so its own fields, such as
                        // coordinates, come along.
                        var suburb = suburbList.FirstOrDefault(s => s.SuburbName.ToUpper() == property.Suburb.ToUpper() && s.Postcode == property.PostCode);
                        if (suburb == null)
                        {
                            // Enquiry suburbs absent from the stored list get a model built from
                            // the enquiry's own name, postcode and country.
                            suburb = new SuburbModel
                            {
                                SuburbName = property.Suburb,
                                Postcode = property.PostCode,
                                CountryCode = property.Country.ParseToCountryCode()
                            };
                        }

                        // Enquiry coordinates are kept apart from Latitude and Longitude;
                        // PopulateSuburbLatLong falls back to them when geocoding gives nothing. A
                        // zero in either one counts as missing.
                        if (property.Latitude != 0 && property.Longitude != 0)
                        {
                            suburb.RecentEnquiryLatitude = property.Latitude;
                            suburb.RecentEnquiryLongitude = property.Longitude;
                        }

                        // This duplicate check compares names case-sensitively, unlike the lookup
                        // above.
                        if (!ExistsInSuburbList(suburb, currentSuburbs) && !ExistsInSuburbList(suburb, suggestedFromEnquiries))
                        {
                            suggestedFromEnquiries.Add(suburb);
                            if (suggestedFromEnquiries.Count >= maxSuggestions)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return suggestedFromEnquiries;
        }

        /// <summary>
        /// True when the list holds an entry with exactly the same name and postcode. A suburb with
        /// a null name or postcode never counts as present, and a null list throws inside the try,
        /// which is logged and reported as false.
        /// </summary>
        private bool ExistsInSuburbList(SuburbModel newSuburb, List<SuburbModel> suburbList)
        {
            bool result = false;

            try
            {
                if (newSuburb == null)
                {
                    return result;
                }

                if (newSuburb.SuburbName != null && newSuburb.Postcode != null)
                {
                    for (int index = 0; index < suburbList.Count; index++)
                    {
                        var suburb = suburbList[index];
                        if (suburb.SuburbName == newSuburb.SuburbName && suburb.Postcode == newSuburb.Postcode)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return result;
        }

        /// <summary>
        /// Fills Latitude and Longitude when either is zero: reports the gap, geocodes a text of
        /// name, postcode, state and country, and if that yields nothing or throws, copies the
        /// recent-enquiry coordinates. A null suburb or one with both coordinates set is left
        /// alone.
        /// </summary>
        public async Task PopulateSuburbLatLong(SuburbModel suburb)
        {
            try
            {
                if (suburb == null || (suburb.Latitude != 0 && suburb.Longitude != 0))
                {
                    return;
                }

                // Reported before geocoding, so the logged coordinates are the missing ones.
                TrackErrorSuburbWithoutLatitudeOrLongitude(suburb);

                var positions = await new Geocoder().GetPositionsForAddressAsync(suburb.SuburbName + " " + suburb.Postcode + " " + suburb.State + " " + PreferencesService.Country.ToString());
                // Position is a struct, so an empty result gives 0,0 and falls through to the
                // enquiry fallback below.
                var position = positions.FirstOrDefault();
                if (position.Latitude != 0 && position.Longitude != 0)
                {
                    // A suburb known only by postcode is given the postcode as its name once
                    // geocoding succeeds.
                    if (string.IsNullOrEmpty(suburb.SuburbName) && !string.IsNullOrEmpty(suburb.Postcode))
                    {
                        suburb.SuburbName = suburb.Postcode;
                    }
                    suburb.Latitude = position.Latitude;
                    suburb.Longitude = position.Longitude;
                }
                else
                {
                    GetLatLongFromRecentEnquiry(suburb);
                }
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException ex)
            {
                Logger.LogError(nameof(SuburbService), nameof(PopulateSuburbLatLong) + "-FeatureNotSupportedException", ex);
                GetLatLongFromRecentEnquiry(suburb);
            }
            catch (Exception ex)
            {
                // The network check only changes the log tag; both paths still try the enquiry
                // coordinates.
                if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
                {
                    Logger.LogError(nameof(SuburbService), nameof(PopulateSuburbLatLong) + "-NoInternet", ex);
                }
                else
                {
                    Logger.LogError(nameof(SuburbService), nameof(PopulateSuburbLatLong), ex);
                }

                GetLatLongFromRecentEnquiry(suburb);
            }
        }

        /// <summary>
        /// Sends an error event carrying the suburb's ID, name and current coordinates so suburbs
        /// lacking a position can be found in the error logs.
        /// </summary>
        private void TrackErrorSuburbWithoutLatitudeOrLongitude(SuburbModel suburb)
        {
            try
            {
                if (suburb == null)
                {
                    return;
                }

                Dictionary<string, string> properties = new Dictionary<string, string>();

                properties.TryAdd("SuburbID", suburb.ID.ToString());
                properties.TryAdd("SuburbName", suburb.SuburbName);
                properties.TryAdd("Latitude", suburb.Latitude.ToString());
                properties.TryAdd("Longitude", suburb.Longitude.ToString());

                LoggerService.TrackError(new Exception("Suburb without Latitude or Longitude"), properties);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Last fallback for coordinates: copies the enquiry coordinates only when both are
        /// non-zero, otherwise logs and leaves the suburb at zero.
        /// </summary>
        private void GetLatLongFromRecentEnquiry(SuburbModel suburb)
        {
            try
            {
                if (suburb.RecentEnquiryLatitude != 0 && suburb.RecentEnquiryLongitude != 0)
                {
                    suburb.Latitude = suburb.RecentEnquiryLatitude;
                    suburb.Longitude = suburb.RecentEnquiryLongitude;
                }
                else
                {
                    Logger.LogError(nameof(SuburbService), "Geocode position null - property lat long 0");
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Removes every suggestion whose name and postcode match exactly; a later
        /// GetSuggestionsFromEnquiries call can add it back if it is not among the caller's current
        /// suburbs. A null suburb throws inside the try and is only logged.
        /// </summary>
        public void RemoveSuggestionFromEnquiries(SuburbModel suburb)
        {
            try
            {
                if (suggestedFromEnquiries.Count == 0)
                {
                    return;
                }

                suggestedFromEnquiries.RemoveAll(s => s.SuburbName == suburb.SuburbName && s.Postcode == suburb.Postcode);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Replaces rather than clears the list, so a list handed out earlier keeps its entries
        /// while the service starts empty.
        /// </summary>
        public void ClearSuggestions()
        {
            suggestedFromEnquiries = new List<SuburbModel>();
        }

        /// <summary>
        /// Reads the stored full list; a missing entry yields an empty list.
        /// </summary>
        private async Task<List<SuburbModel>> GetAll()
        {
            return await LocalDataService.Instance.Get<List<SuburbModel>>(keySuburbList) ?? new List<SuburbModel>();
        }

        private async Task Reload()
        {
            try
            {
                // A null response is stored as an empty list, replacing whatever was saved before;
                // reloaded is set only after the save completes.
                var suburbList = await RemoteDataService.Instance.HttpGet<List<SuburbModel>>("api/Property/GetSuburbInformation", true) ?? new List<SuburbModel>();
                await LocalDataService.Instance.Save(keySuburbList, suburbList);
                reloaded = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Asks the Places autocomplete API for matches to the text, limited to the current
        /// culture's country, and maps each non-null prediction to a SuburbModel. Returns null when
        /// offline, for text under three characters, without an API key, on a non-success status, a
        /// status other than "OK", no predictions, or any error. Example: "Ri" returns null with no
        /// request; "Ric" is sent.
        /// </summary>
        public async Task<List<SuburbModel>> GetPredictions(string text)
        {
            try
            {
                if (ConnectivityService.IsOffline || text.IsEmpty() || text.Length < 3)
                {
                    return null;
                }

                var apiKey = await KeyService.Instance.GetGoogleMapsApiKey();

                if (apiKey.IsEmpty())
                {
                    return null;
                }

                string json = null;
                // Cancels the request after ten seconds; the cancellation exception is caught
                // below and yields null.
                var timeoutTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                var httpClientTokenCancellation = timeoutTokenSource.Token;
                using (var client = new HttpClient())
                using (var request = new HttpRequestMessage(HttpMethod.Get, $"{Globals.MapsAPIBaseURL}maps/api/place/autocomplete/json?key={apiKey}&input={WebUtility.UrlEncode(text)}&components=country:{Culture.CountryCode}"))
                using (var message = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, httpClientTokenCancellation).ConfigureAwait(false))
                {
                    if (message.IsSuccessStatusCode)
                    {
                        json = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }

                if (json.IsEmpty())
                {
                    return null;
                }

                var twoAutoCompleteList = JsonConvert.DeserializeObject<PlacesLocationPredictions>(json);

                if (twoAutoCompleteList == null || twoAutoCompleteList.Status != "OK" || twoAutoCompleteList.Predictions.IsEmpty())
                {
                    return null;
                }

                var values = twoAutoCompleteList.Predictions.Where(x => x != null).ToList();

                if (values.IsEmpty())
                {
                    return null;
                }

                return values.Select(prediction => new SuburbModel(prediction)).ToList();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Resolves a candidate from GetPredictions by its place ID through the Geocoding API and
        /// builds a suburb from the first result. Returns null when offline, for a null address or
        /// empty place ID, without an API key, or on an error; a failed or empty response still
        /// goes on to the fallback in the private overload.
        /// </summary>
        public async Task<SuburbModel> GetSuburb(SuburbModel address)
        {
            try
            {
                if (ConnectivityService.IsOffline || address == null || address.PlaceID.IsEmpty())
                {
                    return null;
                }

                var apiKey = await KeyService.Instance.GetGoogleMapsApiKey();

                if (apiKey.IsEmpty())
                {
                    return null;
                }

                string json = null;
                using (var client = new HttpClient())
                using (var request = new HttpRequestMessage(HttpMethod.Get, string.Format("{0}maps/api/geocode/json?key={1}&place_id={2}", Globals.MapsAPIBaseURL, apiKey, address.PlaceID)))
                using (var message = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead).ConfigureAwait(false))
                {
                    if (message.IsSuccessStatusCode)
                    {
                        json = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }

                var mapResult = this.GetMapResult(json);
                return await this.GetSuburb(mapResult, address);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Deserializes the geocode response and returns its first result, or null for empty text
        /// or no results.
        /// </summary>
        private MapResult GetMapResult(string json)
        {
            if (json.IsEmpty())
            {
                return null;
            }

            var result = JsonConvert.DeserializeObject<GeocodeResult>(json);

            if (result == null || result.Results.IsEmpty())
            {
                return null;
            }

            return result.Results.First();
        }

        /// <summary>
        /// Builds the suburb from the geocode result; if there is none or it has a zero coordinate,
        /// uses the address's full text as the name and geocodes on the device instead. Incomplete
        /// results are logged, not rejected, so callers may still get a suburb lacking state,
        /// country or coordinates.
        /// </summary>
        private async Task<SuburbModel> GetSuburb(MapResult mapResult, SuburbModel address)
        {
            SuburbModel suburb = new SuburbModel();
            if (mapResult == null || mapResult.Geometry.location.lat == 0 || mapResult.Geometry.location.lng == 0)
            {
                suburb.SuburbName = address.FullAddress;
                await PopulateSuburbLatLong(suburb);
            }
            else
            {
                // The place name carried from the prediction wins over the name in the geocode
                // result.
                suburb.SuburbName = address.PlaceName ?? mapResult.SuburbName;
                suburb.Postcode = mapResult.PostCode;
                suburb.State = mapResult.State;
                suburb.Latitude = mapResult.Latitude;
                suburb.Longitude = mapResult.Longitude;
                suburb.CountryCode = mapResult.CountryCode;
            }

            // Postcode is not required here; a missing one is only recorded as "NULL" in the log.
            if (suburb.SuburbName.IsEmpty() || suburb.State.IsEmpty() || suburb.Latitude == 0 || suburb.Longitude == 0 || suburb.CountryCode.IsEmpty())
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();

                properties.TryAdd("SuburbName", suburb.SuburbName);
                properties.TryAdd("Postcode", suburb.Postcode ?? "NULL");
                properties.TryAdd("State", suburb.State);
                properties.TryAdd("Latitude", suburb.Latitude.ToString());
                properties.TryAdd("Longitude", suburb.Longitude.ToString());
                properties.TryAdd("CountryCode", suburb.CountryCode);
                properties.TryAdd("PlaceID", address.PlaceID);
                properties.TryAdd("PlaceName", address.PlaceName);
                properties.TryAdd("FullAddress", address.FullAddress);

                LoggerService.TrackError(new Exception("Suburb missing data"), properties);
            }

            return suburb;
        }

        #endregion Methods
    }
}
