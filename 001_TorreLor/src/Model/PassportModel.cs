/*
 * Holds the fields read from a passport scan and reports progress. Raw strings for birth date,
 * expiry and gender are set as they are found. Computed properties parse them, flag which fields
 * are present, build a multi-line status message, and say when the scan is complete. Dates are
 * parsed only when Country is Australia; for any other country the date properties are null.
 */
using System;
using System.Globalization;
using TorreLor.Extensions;

namespace TorreLor.Model
{
    public class PassportModel
    {
        public string Country { get; set; }

        public string PassportNumber { get; set; }
        public string RawDob { get; set; }

        public DateTime? DateOfBirth
        {
            get
            {
                try
                {
                    // A parse is attempted only when Country equals "Australia" exactly, case
                    // included; any other country, null included, yields null.
                    DateTime retVal = DateTime.Now;
                    if (Country == "Australia")
                    {
                        // The raw text must match the pattern exactly: a two-digit day, a
                        // three-letter English month and a four-digit year. If parsing fails,
                        // TryParseExact sets retVal to DateTime.MinValue, and that value is
                        // returned, not null.
                        DateTime.TryParseExact(RawDob, "dd MMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out retVal);
                    }
                    else
                        return null;

                    return retVal;
                }
                catch (Exception ex)
                {
                    Logger.LogError("PassportModel", "ConvertDOB", ex);
                }
                return null;
            }
        }

        public string RawExpiry { get; set; }

        public DateTime? ExpiryDate
        {
            get
            {
                try
                {
                    DateTime retVal = DateTime.Now;
                    if (Country == "Australia")
                    {
                        // The same parsing rules as DateOfBirth apply to the expiry text.
                        DateTime.TryParseExact(RawExpiry, "dd MMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out retVal);
                    }
                    else
                        return null;

                    return retVal;
                }
                catch (Exception ex)
                {
                    Logger.LogError("LicenseModel", "ConvertDate", ex);
                }
                return null;
            }
        }

        public string RawGender { get; set; }

        public Gender Gender
        {
            get
            {
                // Only the exact uppercase codes are mapped. "X", lowercase letters, null or
                // anything else all give Unspecified.
                switch (RawGender)
                {
                    case "F":
                        return TorreLor.Gender.Female;
                    case "M":
                        return TorreLor.Gender.Male;
                    case "X":
                        return TorreLor.Gender.Unspecified;
                    default:
                        return TorreLor.Gender.Unspecified;
                }
            }
        }

        public string Name { get; set; }

        public int NumberCheckCounter { get; set; }
        public int NameCheckCounter { get; set; }

        public bool CountryFound
        {
            get
            {
                if (!string.IsNullOrEmpty(Country))
                    return true;

                return false;
            }
        }

        public bool PassportNumberFound { get; set; }

        public bool DobFound
        {
            get
            {
                if (!string.IsNullOrEmpty(RawDob))
                    return true;

                return false;
            }
        }

        public bool ExpiryFound 
        { 
            get 
            {
                if (!string.IsNullOrEmpty(RawExpiry))
                    return true;

                return false;
            }
        }
        public bool NameFound { get; set; }
        public bool GenderFound { get; set; }

        /// <summary>
        /// True once both raw date strings are present, whether or not they parse; values assigned
        /// to it are ignored.
        /// </summary>
        public bool DatesDone 
        { 
            get
            {
                if (ExpiryFound && DobFound)
                    return true;

                return false;
            }
            set { } 
        }

        public string PassportStatusMessage
        {
            get
            {
                // Each part after the country starts with a newline, so if Country is missing the
                // message begins with a line break. The message is empty when nothing has been
                // found.
                var message = "";
                if (CountryFound)
                    message += $"Country: {Country}";

                if (PassportNumberFound)
                    message += $"\nNumber: {PassportNumber}";

                // DobFound checks only the raw string, so for a non-Australian country DateOfBirth
                // is null and the raw string is shown instead.
                if (DobFound)
                    message += $"\nDOB: {DateOfBirth?.ToString("dd MMM yyyy") ?? RawDob}";

                if (ExpiryFound)
                    message += $"\nExpiry: {ExpiryDate?.ToString("dd MMM yyyy") ?? RawExpiry}";

                if (NameFound)
                    message += $"\nName: {Name}";

                if (GenderFound)
                    message += $"\nGender: {Gender.ToString()}";

                return message;
            }
        }

        public bool PassportScanComplete 
        { 
            get
            {
                // A complete scan needs number, expiry, birth date and country; name and gender
                // are not required. Expiry and birth date count as found from their raw text
                // alone.
                if(PassportNumberFound && ExpiryFound && DobFound && CountryFound)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
