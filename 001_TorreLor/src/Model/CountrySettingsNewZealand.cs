/*
 * Fills CountrySettings for New Zealand: dollars per week, "Viewing" in place of "Inspection" in
 * every label, a .co.nz domain and kilometres. Unlike the Australian settings, Applications is an
 * empty string.
 */
namespace TorreLor.Model
{
	public class CountrySettingsNewZealand : CountrySettings
	{
	    public CountrySettingsNewZealand()
	    {
		    CurrencySymbol = "$";
		    PriceFrequency = "pw";
		    PriceFrequencyLong = "per week";
		    CountryCode = "NZ";
		    Inspections = "Viewings";
		    Inspection = "Viewing";
		    RequestInspection = "Request Viewing";
		    Inspected = "Viewed";
		    Inspect = "View";
		    BookInspection = "Book Viewing";
		    Applications = "";
		    CountryDomain = ".co.nz";
		    MoveMeIn = "Move In";
		    Radius = "km";
		    ShowParking = true;
			ApplicationName = "RentingNZ";
			PackageName = "com.example.RentNZ";
			AppleID = "YOUR_NZ_APPLE_APP_ID";
	    }
	}
}
