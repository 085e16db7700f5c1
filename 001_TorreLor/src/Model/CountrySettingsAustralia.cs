/*
 * Fills CountrySettings with Australian values: dollars per week, "Inspection" wording, a .com.au
 * domain, kilometres, and parking shown. Culture falls back to these settings for any country
 * other than Scotland and New Zealand.
 */
namespace TorreLor.Model
{
	public class CountrySettingsAustralia : CountrySettings
	{
	    public CountrySettingsAustralia()
	    {
		    CurrencySymbol = "$";
		    PriceFrequency = "pw";
		    PriceFrequencyLong = "per week";
		    CountryCode = "AU";
		    Inspections = "Inspections";
		    Inspection = "Inspection";
		    RequestInspection = "Request Inspection";
		    Inspected = "Inspected";
		    Inspect = "Inspect";
		    BookInspection = "Book Inspection";
		    Applications = "Applications";
		    CountryDomain = ".com.au";
		    MoveMeIn = "Move Me In";
		    Radius = "km";
		    ShowParking = true;
			ApplicationName = "TenantApp";
			PackageName = "com.example.tenantapp";
			AppleID = "YOUR_APPLE_APP_ID";
	    }
	}
}
