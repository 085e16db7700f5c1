using System;
using System.Collections.Generic;
using TorreLor.Services;

namespace TorreLor.Model
{
    /// <summary>
    /// App-wide values. APIType follows GlobalConstants.APIType; APIBaseURL follows APIType until
    /// it is set (the host points it at its back end).
    /// </summary>
    public static class Globals
    {
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static readonly int[] PriceOptions = { 0, 100, 150, 200, 250, 300, 350, 400, 450, 500, 600, 700, 800, 900, 1000, 1250, 1500, 2000, 3000 };

        /// <summary>The first option means any; the last, 11, means no upper limit.</summary>
        public static readonly int[] CountOptions = { 0, 1, 2, 3, 4, 5, 11 };

        /// <summary>English country name to its ISO 3166 code.</summary>
        public static readonly Dictionary<string, string> IsoCountryCode = new Dictionary<string, string>
        {
            { "Australia", "AU" },
            { "New Zealand", "NZ" },
            { "United Kingdom", "GB" },
            { "Ireland", "IE" },
            { "United States", "US" },
            { "Canada", "CA" },
            { "India", "IN" },
            { "China", "CN" },
            { "Singapore", "SG" },
            { "South Africa", "ZA" }
        };

        public static APIType APIType => GlobalConstants.APIType;

        public static APILocation APILocation => PreferencesService.Country == Country.Scotland ? APILocation.UK : APILocation.Australia;

        static string apiBaseURL;
        public static string APIBaseURL
        {
            get => apiBaseURL ?? (APIType == APIType.Local ? GlobalConstants.LocalAPIURL : $"https://{APIType.ToString().ToLowerInvariant()}.api.torrelor.example/");
            set => apiBaseURL = value;
        }

        /// <summary>
        /// Base address of the places autocomplete and geocoding service that SuburbService calls
        /// directly; the host points it at its stand-in.
        /// </summary>
        public static string MapsAPIBaseURL { get; set; } = "https://maps.googleapis.com/";

        public static string ClientID => "TorreLorTenantApp";

        public static string AppSecret => "android=00000000-0000-0000-0000-000000000000";

        /// <summary>Opting in to Early Bird keeps its tips for three months.</summary>
        public static DateTime EarlyBirdUnsubDateUTC => DateTime.UtcNow.AddMonths(3);

        public static string GetApplyURL() => APILocation == APILocation.UK ? "https://apply.example/uk" : "https://apply.example/au";
    }
}
