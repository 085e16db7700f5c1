/*
 * Adds string helpers for display text, blank checks, file names, Guid parsing and strikethrough
 * rendering. ParseToCountryCode maps a few country names and codes to CountrySettings types and
 * returns their CountryCode.
 */
using System;
using System.Linq;
using TorreLor.Model;

namespace TorreLor.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The first pass splits a run of capitals from the word after it, and the second splits
        /// lower-to-upper boundaries. For example, "parseHTMLText" becomes "parseHTML Text" and
        /// then "parse HTML Text". Note that \P{Ll} also matches digits and spaces.
        /// </summary>
        public static string SplitCamelCase(this string str)
        {
            return System.Text.RegularExpressions.Regex.Replace(
                System.Text.RegularExpressions.Regex.Replace(
                    str,
                    @"(\P{Ll})(\P{Ll}\p{Ll})",
                    "$1 $2"),
                @"(\p{Ll})(\P{Ll})",
                "$1 $2");
        }

        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // A null source gives a null comparison, which evaluates to false.
            return source?.IndexOf(toCheck, comp) >= 0;
        }

        public static bool IsEmpty(this string value)
        {
            // True for null, empty or whitespace-only text.
            return string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value);
        }

        public static bool IsNotEmpty(this string value)
        {
            // Works on a null string, because an extension method runs with a null receiver; null
            // gives false.
            return !value.IsEmpty();
        }

        public static string GetFileNameWithoutExtension(this string value)
        {
            if (value.IsEmpty())
                return string.Empty;


            // Splitting on backslash also drops Windows-style folders where backslash is not a
            // path separator, so "C:\docs\a.txt" gives "a".
            return System.IO.Path.GetFileNameWithoutExtension(value).Split('\\').LastOrDefault();
        }

        /// <summary>
        /// A CountryCode string extension by matching ISO country names to ISO (2 character) country codes
        /// https://en.wikipedia.org/wiki/ISO_3166-1_alpha-2#cite_note-Final_Table_1-7
        /// </summary>
        /// <param name="country">Country</param>
        /// <returns>ISO country code</returns>
        public static string ParseToCountryCode(this string country)
        {
            string countryCode = string.Empty;

            if (!string.IsNullOrEmpty(country))
            {
                CountrySettings setting = null;

                // Matches are exact and case sensitive; any other value gives an empty string.
                if (country == "AU" || country == "AUS" || country == "Australia")
                    setting = new CountrySettingsAustralia();

                if (country == "NZ" || country == "New Zealand")
                    setting = new CountrySettingsNewZealand();

                if (country == "GB" || country == "UK" || country == "England" || country == "Scotland" || country == "Wales" || country == "United Kingdom")
                    setting = new CountrySettingsScotland();

                countryCode = setting == null ? string.Empty : setting.CountryCode;
            }
            return countryCode;
        }

        /// <summary>
        /// A Guid string extension by parsing a string value.
        /// </summary>
        /// <param name="value">String value</param>
        /// <returns>New Guid</returns>
        public static Guid ParseToGuid(this string value)
        {
            Guid id;
            // A failed parse, including on null, leaves Guid.Empty.
            Guid.TryParse(value, out id);
            return id;
        }

        /// <summary>
        /// A strikethrough string extension by converting value.
        /// </summary>
        /// <param name="value">String value</param>
        /// <returns>New strikethrough string</returns>
        public static string ConvertToStrikethrough(this string value)
        {
            string convertedStrikethrough = "";
            string originalString = value;

            for (int i = 0; i < originalString.Length; i++)
            {
                char c = originalString[i];
                // Appends a combining stroke character after each character so the text renders
                // struck through. A null value throws when Length is read.
                convertedStrikethrough += string.Format("{0}̶", c);
            }

            return convertedStrikethrough;
        }
    }
}
