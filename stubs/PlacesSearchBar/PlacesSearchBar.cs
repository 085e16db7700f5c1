// Stand-in for the DurianCode.PlacesSearchBar package (not served here): only the members the app calls.
// A SearchBar that asks a places autocomplete service for predictions as the person types, and a place
// details look-up. The service's base address is the environment variable TORRELOR_PLACES_URL (ending
// with '/'), by default http://127.0.0.1:45455/ (stubs/Api answers these routes from its suburb data):
//   GET {base}maps/api/place/autocomplete/json?input=...&key=...[&types=...][&components=...]
//   GET {base}maps/api/place/details/json?placeid=...&key=...
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DurianCode.PlacesSearchBar
{
    public enum PlaceType
    {
        Address
    }

    public class Components
    {
        public Components(string components)
        {
            Value = components;
        }

        internal string Value { get; }
    }

    public class AutoCompletePrediction
    {
        [JsonProperty("place_id")]
        public string Place_ID { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    public class AutoCompleteResult
    {
        [JsonProperty("predictions")]
        public List<AutoCompletePrediction> AutoCompletePlaces { get; set; } = new List<AutoCompletePrediction>();
    }

    public class Place
    {
        /// <summary>The place-details response text, as the service sent it.</summary>
        public string Raw { get; set; }
    }

    public static class Places
    {
        const string DefaultBaseUrl = "http://127.0.0.1:45455/";

        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        internal static string BaseUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("TORRELOR_PLACES_URL");
                if (string.IsNullOrWhiteSpace(url))
                    url = DefaultBaseUrl;
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>The details of one place, or null when the service cannot be reached or refuses.</summary>
        public static async Task<Place> GetPlace(string placeId, string apiKey)
        {
            string url = $"{BaseUrl}maps/api/place/details/json?placeid={Uri.EscapeDataString(placeId ?? "")}&key={Uri.EscapeDataString(apiKey ?? "")}";
            try
            {
                using (var response = await Http.GetAsync(url))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;
                    return new Place { Raw = await response.Content.ReadAsStringAsync() };
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (TaskCanceledException)
            {
                return null;
            }
        }

        /// <summary>The predictions for the text; an empty list when the service cannot be reached or refuses.</summary>
        internal static async Task<AutoCompleteResult> GetPredictions(string input, string apiKey, PlaceType type, Components components)
        {
            string url = $"{BaseUrl}maps/api/place/autocomplete/json?input={Uri.EscapeDataString(input)}&key={Uri.EscapeDataString(apiKey ?? "")}"
                         + $"&types={type.ToString().ToLowerInvariant()}";
            if (!string.IsNullOrEmpty(components?.Value))
                url += "&components=" + Uri.EscapeDataString(components.Value);

            try
            {
                using (var response = await Http.GetAsync(url))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<AutoCompleteResult>(await response.Content.ReadAsStringAsync());
                        if (result != null)
                        {
                            result.AutoCompletePlaces ??= new List<AutoCompletePrediction>();
                            return result;
                        }
                    }
                }
            }
            catch (HttpRequestException)
            {
            }
            catch (TaskCanceledException)
            {
            }
            catch (JsonException)
            {
            }

            return new AutoCompleteResult();
        }
    }

    public class PlacesBar : SearchBar
    {
        int latestRequest;

        public PlacesBar()
        {
            TextChanged += OnTextChanged;
        }

        public PlaceType Type { get; set; }

        public int MinimumSearchText { get; set; } = 2;

        public Components Components { get; set; }

        public string ApiKey { get; set; }

        /// <summary>Raised on the main thread with the predictions for the latest text.</summary>
        public event EventHandler<AutoCompleteResult> PlacesRetrieved;

        async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change makes older answers stale, including a change to text too short to search.
            int request = Interlocked.Increment(ref latestRequest);
            string text = e.NewTextValue;

            if (string.IsNullOrEmpty(text) || text.Length < MinimumSearchText)
                return;

            var result = await Places.GetPredictions(text, ApiKey, Type, Components);

            if (request != Volatile.Read(ref latestRequest))
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (request == Volatile.Read(ref latestRequest))
                    PlacesRetrieved?.Invoke(this, result);
            });
        }
    }
}

namespace PlacesSearchBar
{
    // Keeps the imported namespace present; the app uses nothing from it.
    internal static class NamespaceMarker
    {
    }
}

namespace PlacesSearchBar.Core.Enums
{
    // Keeps the imported namespace present; the app uses nothing from it.
    internal static class NamespaceMarker
    {
    }
}
