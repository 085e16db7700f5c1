/*
 * Holds a scanned Medicare card: the card type, the number, and the raw expiry text that
 * ExpiryDate parses. The card colour is derived from the type. The scan counts as complete when
 * the caller has set the number flag and the expiry text is non-empty.
 */
using TorreLor.Extensions;
using System;
using System.Globalization;

namespace TorreLor.Model
{
    public class MedicareModel
    {
        public MedicareType MedicateType { get; set; }
        /// <summary>
        /// Standard maps to Green, Interim to Blue and Reciprocal to Yellow; any other value falls
        /// back to Green.
        /// </summary>
        public MedicareCardColour MedicareColor
        {
            get
            {
                switch (MedicateType)
                {
                    case MedicareType.Standard:
                        return MedicareCardColour.Green;
                    case MedicareType.Interim:
                        return MedicareCardColour.Blue;
                    case MedicareType.Reciprocal:
                        return MedicareCardColour.Yellow;
                    default:
                        return MedicareCardColour.Green;
                }
            }

        }
        public string MedicareNumber { get; set; }
        public string RawExpiryDate { get; set; }
        /// <summary>
        /// Standard cards use month and four-digit year, which parses to the first day of that
        /// month; other types use day, month and two-digit year. A mismatch yields
        /// DateTime.MinValue from TryParseExact. Only a caught exception returns the current time,
        /// after logging the raw text.
        /// </summary>
        public DateTime ExpiryDate
        {
            get
            {
                try
                {
                    DateTime convDate = DateTime.Now;

                    if (MedicateType == MedicareType.Standard)
                    {
                        DateTime.TryParseExact(RawExpiryDate, @"MM/yyyy",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out convDate);
                    }
                    else
                    {
                        DateTime.TryParseExact(RawExpiryDate, @"dd/MM/yy",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out convDate);
                    }

                    return convDate;
                }
                catch (Exception ex)
                {
                    Logger.LogError("MedicareModel", "ExpiryDate", ex + " RawDate: " + RawExpiryDate);

                    return DateTime.Now;
                }
            }
        }
        public bool MedicareNumberFound { get; set; }
        /// <summary>
        /// True for any non-empty text, whether or not it parses.
        /// </summary>
        public bool ExpiryDateFound { get { if (!string.IsNullOrEmpty(RawExpiryDate)) return true; return false; } }
        public bool MedicareScanComplete { get { if (MedicareNumberFound && ExpiryDateFound) return true; return false; } }

        public int NumberCheckCounter { get; internal set; }
    }
}
