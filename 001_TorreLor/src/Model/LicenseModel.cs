/*
 * Holds the fields read from a scanned driver licence and turns them into usable values. The raw
 * state text maps to a short code, and that code picks the format used to parse the raw expiry and
 * birth-date strings. Found flags come from the raw strings and from flags the caller sets, and
 * they decide whether the front page or the whole scan is complete. LicenseStatusMessage assembles
 * one line per found field. Every date parse and completeness check goes through State, so the
 * state text should be set before the dates are read. The file also holds plain models for
 * maintenance issues and a request that groups them.
 */
using TorreLor.Extensions;
using System;
using System.Globalization;

namespace TorreLor.Model
{
    public class LicenseModel
    {
        /// <summary>
        /// Raw state text exactly as set; the State getter never changes it and maps it to a code
        /// again on each read.
        /// </summary>
        private string state;
        public string Country { get; set; }
        /// <summary>
        /// Scans the raw text for a full state or territory name with case-sensitive Contains and
        /// returns the first match in the order written, so "Queensland, Australia" gives "QLD".
        /// Null stays null. Text that names no state gives an empty string, and so does an
        /// abbreviation such as "QLD" itself. StateFound and every switch on State treat that empty
        /// string as unknown.
        /// </summary>
        public string State
        {
            get
            {
                if (state == null)
                    return null;

                if (state.Contains("Queensland"))
                {
                    return "QLD";
                }
                else if (state.Contains("New South Wales"))
                {
                    return "NSW";
                }
                else if (state.Contains("Victoria"))
                {
                    return "VIC";
                }
                else if (state.Contains("Western Australia"))
                {
                    return "WA";
                }
                else if (state.Contains("South Australia"))
                {
                    return "SA";
                }
                else if (state.Contains("Tasmania"))
                {
                    return "TAS";
                }
                else if (state.Contains("Northern Territory"))
                {
                    return "NT";
                }
                else if (state.Contains("Australian Capital Territory"))
                {
                    return "ACT";
                }

                return "";
            }
            set => state = value;
        }

        public string LicenseNumber { get; set; }
        public string RawExpiry { get; set; }
        /// <summary>
        /// Parses RawExpiry with the format chosen by State. TryParseExact leaves DateTime.MinValue
        /// when the text does not match, so a failed parse returns MinValue, not null. An unknown
        /// or empty state returns the current time, and null comes back only when an exception is
        /// caught and logged.
        /// </summary>
        public DateTime? LicenseExpiryDate
        {
            get
            {
                try
                {
                    // Each parsing case overwrites this value through the out argument, so it
                    // survives only in no case that reaches the final return.
                    DateTime convDate = DateTime.Now;

                    switch (this.State)
                    {
                        // QLD expiry is read as dotted day, month and two-digit year; the century
                        // comes from the invariant calendar's two-digit-year rule.
                        case "QLD":
                            DateTime.TryParseExact(RawExpiry, @"dd.MM.yy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "NSW": //Given format "02 JUL 2017"
                            DateTime.TryParseExact(RawExpiry, @"dd MMM yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "WA": //Given format "02 JUL 2017"
                            DateTime.TryParseExact(RawExpiry, @"dd MMM yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "VIC":
                            DateTime.TryParseExact(RawExpiry, @"dd-MM-yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "TAS":
                            DateTime.TryParseExact(RawExpiry, @"dd MMM yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "ACT": //Given format "16Jun2016" = "ddMMMyyyy" or "24 JUN 2018" = "dd MMM yyyy"
                            DateTime.TryParseExact(RawExpiry, @"dd MMM yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);

                            // MinValue here means the spaced format failed, so the compact form
                            // with no spaces is tried next. A string that matches neither form
                            // still ends as MinValue.
                            if (convDate == DateTime.MinValue)
                            {
                                DateTime.TryParseExact(RawExpiry, @"ddMMMyyyy",
                                    CultureInfo.InvariantCulture,
                                    DateTimeStyles.None,
                                    out convDate);
                            }
                            break;
                        case "NT": //Given format "09/06/2023" = "dd/MM/yyyy"
                            DateTime.TryParseExact(RawExpiry, @"dd/MM/yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "SA": //Given format "05/07/2021" = "dd/MM/yyyy"
                            DateTime.TryParseExact(RawExpiry, @"dd/MM/yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        // Codes outside the eight handled ones, including the empty string, skip
                        // parsing and report the current moment.
                        default:
                            return DateTime.Now;
                    }

                    return convDate;
                }
                catch (Exception ex)
                {
                    Logger.LogError("LicenseModel", "ConvertDate", ex);

                    return null;
                }
            }
        }

        public string RawDob { get; set; }
        /// <summary>
        /// Uses the same state-driven parsing as LicenseExpiryDate, applied to RawDob, except that
        /// QLD reads a spaced month-name date instead of the dotted form. The result cannot be
        /// null: a failed parse gives MinValue, an unknown state gives the current time, and a
        /// caught exception gives default(DateTime), which also equals MinValue.
        /// </summary>
        public DateTime DateOfBirth
        {
            get
            {
                try
                {
                    DateTime convDate = DateTime.Now;

                    switch (this.State)
                    {
                        // Unlike the QLD expiry, the QLD birth date uses the month-name format.
                        case "QLD":
                            DateTime.TryParseExact(RawDob, @"dd MMM yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "NSW": //Given format "02 JUL 2017"
                            DateTime.TryParseExact(RawDob, @"dd MMM yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "WA": //Given format "02 JUL 2017"
                            DateTime.TryParseExact(RawDob, @"dd MMM yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "VIC":
                            DateTime.TryParseExact(RawDob, @"dd-MM-yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "TAS":
                            DateTime.TryParseExact(RawDob, @"dd MMM yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "ACT": //Given format "16Jun2016" = "ddMMMyyyy" or "24 JUN 2018" = "dd MMM yyyy"
                            DateTime.TryParseExact(RawDob, @"dd MMM yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);

                            // Falls back to the compact ddMMMyyyy form only when the spaced parse
                            // left MinValue.
                            if (convDate == DateTime.MinValue)
                            {
                                DateTime.TryParseExact(RawDob, @"ddMMMyyyy",
                                    CultureInfo.InvariantCulture,
                                    DateTimeStyles.None,
                                    out convDate);
                            }
                            break;
                        case "NT": //Given format "09/06/2023" = "dd/MM/yyyy"
                            DateTime.TryParseExact(RawDob, @"dd/MM/yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        case "SA": //Given format "05/07/2021" = "dd/MM/yyyy"
                            DateTime.TryParseExact(RawDob, @"dd/MM/yyyy",
                                CultureInfo.InvariantCulture,
                                DateTimeStyles.None,
                                out convDate);
                            break;
                        default:
                            return DateTime.Now;
                    }

                    return convDate;
                }
                catch (Exception ex)
                {
                    Logger.LogError("LicenseModel", "ConvertDate", ex);

                    return default(DateTime);
                }
            }
        }

        public int NumberCheckCounter { get; set; }
        public int AddressCheckCounter { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// True when the fields expected on the licence front are present. QLD needs number, expiry
        /// and birth date, and the other seven codes also need AddressFound. An empty, null or
        /// unknown state is never complete.
        /// </summary>
        public bool FrontPage
        {
            get
            {
                switch (State)
                {
                    case "QLD":
                        if (LicenseNumberFound && ExpiryDateFound && DobFound)
                            return true;
                        else return false;
                    case "NSW":
                    case "TAS":
                    case "ACT":
                    case "VIC":
                    case "WA":
                    case "SA":
                    case "NT":
                        if (LicenseNumberFound && ExpiryDateFound && DobFound && AddressFound)
                            return true;
                        else return false;
                    default:
                        return false;
                }
            }
        }

        public bool FrontPictureTaked { get; set; }
        public bool StateFound { get { if (!string.IsNullOrEmpty(State)) return true; return false; } }
        public bool LicenseNumberFound { get; set; }
        public bool CountryFound { get; set; }
        /// <summary>
        /// Checks only that raw text exists, not that it parses, so an expiry string in the wrong
        /// format still counts as found.
        /// </summary>
        public bool ExpiryDateFound { get { if (!string.IsNullOrEmpty(RawExpiry)) return true; return false; } }
        public bool DobFound { get { if (!string.IsNullOrEmpty(RawDob)) return true; return false; } }
        /// <summary>
        /// Derived from the raw date strings; the setter accepts a value and discards it, so
        /// assigning has no effect.
        /// </summary>
        public bool DatesFound { get { if (ExpiryDateFound && DobFound) return true; return false; } set { } }
        public bool AddressFound { get; set; }
        /// <summary>
        /// Builds one line per found field, starting with the state and putting a newline before
        /// each later line. If StateFound is false, the first shown field therefore starts with a
        /// newline. The birth date is shown as day, month name and year, and the expiry as
        /// two-digit day, month and year, both read through the parsing properties above.
        /// </summary>
        public string LicenseStatusMessage
        {
            get
            {
                string _message = "";

                if (StateFound)
                {
                    _message = "State: " + this.State;
                }

                if (LicenseNumberFound)
                {
                    _message += "\nNumber: " + this.LicenseNumber;
                }

                if (DobFound)
                {
                    _message += "\nDOB: " + this.DateOfBirth.ToString("dd MMM yyyy");
                }

                if (ExpiryDateFound)
                {
                    _message += "\nExpiry: " + this.LicenseExpiryDate.Value.ToString("dd MM yy");
                }

                if (AddressFound)
                {
                    _message += "\nAddress: " + this.Address;
                }

                return _message;
            }
        }

        /// <summary>
        /// Same test as FrontPage uses for the seven non-QLD codes, but it ignores State, so it
        /// always requires AddressFound.
        /// </summary>
        public bool LicenseScanComplete { get { if (LicenseNumberFound && ExpiryDateFound && DobFound && AddressFound) return true; return false; } }
    }

    /// <summary>
    /// Plain data for one maintenance issue: urgency as an integer plus its text form, descriptive
    /// text, optional picture bytes and an image source for display.
    /// </summary>
    public class MaintenanceIssueModel
    {
        public int Emergency { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Details { get; set; }
        public byte[] Picture { get; set; }
        public string EmergencyString { get; set; }
        public Xamarin.Forms.ImageSource Image { get; set; }
        public bool PreviousMaintenanceIssueHasPicure { get; set; }

    }

    public class MaintenanceRequestModel
    {
        public int LeaseID { get; set; }
        public int MaintenanceRequestID { get; set; }
        /// <summary>
        /// Starts as an empty list so issues can be added right after construction without a null
        /// check.
        /// </summary>
        public System.Collections.Generic.List<MaintenanceIssueModel> Issues { get; set; } = new System.Collections.Generic.List<MaintenanceIssueModel>();
    }
}
