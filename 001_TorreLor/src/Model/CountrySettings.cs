/*
 * Base set of per-country values: currency symbol, price frequency wording, country code and
 * domain, the labels for inspections and applications, the distance unit, whether parking is
 * shown, and app store identifiers. The Australian, New Zealand and Scottish subclasses each set
 * all of them in their constructors.
 */
namespace TorreLor.Model
{
    public class CountrySettings
    {
		public string CurrencySymbol { get; set; }

		public string PriceFrequency { get; set; }

		public string PriceFrequencyLong { get; set; }

		public string CountryCode { get; set; }

		public string Inspections { get; set; }

		public string Inspection { get; set; }

	    public string RequestInspection { get; set; }

		public string Inspected { get; set; }

		public string Inspect { get; set; }

		public string BookInspection { get; set; }

		public string Applications { get; set; }

		public string CountryDomain { get; set; }

		public string MoveMeIn { get; set; }

		public string Radius { get; set; }

		public bool ShowParking { get; set; }

		public string ApplicationName { get; set; }
		public string PackageName { get; set; }
		public string AppleID { get; set; }
	}

}
