/*
 * Fills CountrySettings for Scotland: pounds per month, "Viewing" wording, country code GB with a
 * .co.uk domain, and miles as the distance unit. Parking options are hidden, and Applications is
 * empty as in the New Zealand settings.
 */
namespace TorreLor.Model
{
	public class CountrySettingsScotland : CountrySettings
	{
	    public CountrySettingsScotland()
	    {
		    CurrencySymbol = "£";
		    PriceFrequency = "pcm";
		    PriceFrequencyLong = "per month";
		    CountryCode = "GB";
		    Inspections = "Viewings";
		    Inspection = "Viewing";
		    RequestInspection = "Request Viewing";
		    Inspected = "Viewed";
		    Inspect = "View";
		    BookInspection = "Book Viewing";
		    Applications = "";
		    CountryDomain = ".co.uk";
		    MoveMeIn = "Move In";
		    Radius = "mi";
		    ShowParking = false;
			ApplicationName = "TenantApp";
			PackageName = "com.example.tenantapp";
			AppleID = "YOUR_APPLE_APP_ID";
	    }
	}
}
