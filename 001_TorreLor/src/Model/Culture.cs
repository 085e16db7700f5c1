namespace TorreLor.Model
{
    using Services;

    /// <summary>
    /// Country culture specific settings.
    /// </summary>
    public static class Culture
	{
		/// <summary>
		/// Country the cached settings were built for, compared on each access to detect a change.
		/// </summary>
		static Country country;

		static CountrySettings countrySettings;

		/// <summary>
		/// Every shortcut below reads through this getter, so each read reflects the current
		/// preference rather than a value fixed at startup.
		/// </summary>
		public static CountrySettings CountrySettings
		{
			get
			{
				return GetCountrySettings();
			}
		}


	    static CountrySettings GetCountrySettings()
	    {
		    // Rebuilt only when nothing is cached or PreferencesService.Country has changed;
		    // otherwise the same instance is returned.
		    if (countrySettings == null || country != PreferencesService.Country)
		    {
			    // A change creates a fresh instance, and references held to the old one keep the
			    // previous country's values.
			    country = PreferencesService.Country;

			    switch (country)
			    {
				    case Country.Scotland:
					    countrySettings = new CountrySettingsScotland();
					    break;

				    case Country.NewZealand:
					    countrySettings = new CountrySettingsNewZealand();
					    break;

				    // Every country other than Scotland and New Zealand gets the Australian settings.
				    default:
					    countrySettings = new CountrySettingsAustralia();
					    break;
			    }
		    }

		    return countrySettings;
	    }

		/// <summary>
		/// Gets the currency symbol.
		/// </summary>
		/// <value>The currency symbol.</value>
		public static string CurrencySymbol => CountrySettings.CurrencySymbol;

	    /// <summary>
	    /// Gets the country code.
	    /// </summary>
		public static string CountryCode => CountrySettings.CountryCode;

		/// <summary>
		/// Gets the country domain.
		/// </summary>
		public static string CountryDomain => CountrySettings.CountryDomain;


		/// <summary>
		/// Gets the price frequency suffix used for displaying weekly and monthly prices depending on the country.
		/// </summary>
		public static string PriceFrequency => CountrySettings.PriceFrequency;

	    /// <summary>
	    /// Gets the price frequency suffix used for displaying weekly and monthly prices with the long version depending on the country.
	    /// </summary>
	    public static string PriceFrequencyLong => CountrySettings.PriceFrequencyLong;

		// Capitalized labels.

		/// <summary>
		/// Gets the "Inspections" label.
		/// </summary>
		public static string Inspections => CountrySettings.Inspections;

	    /// <summary>
	    /// Gets the "Inspection" label.
	    /// </summary>
	    public static string Inspection => CountrySettings.Inspection;

		/// <summary>
		/// Gets the "Inspected" label.
		/// </summary>
		public static string Inspected => CountrySettings.Inspected;

		/// <summary>
		/// Gets the "Inspect" label.
		/// </summary>
		public static string Inspect => CountrySettings.Inspect;

	    /// <summary>
	    /// Gets the "Book Inspection" label.
	    /// </summary>
	    public static string BookInspection => CountrySettings.BookInspection;

		/// <summary>
		/// Gets the "Applications" label depending on the country/product.
		/// </summary>
		public static string Applications => CountrySettings.Applications;

		/// <summary>
		/// Gets the "Move Me In" label depending on the country/product.
		/// </summary>
		public static string MoveMeIn => CountrySettings.MoveMeIn;

		/// <summary>
		/// Gets the distance unit label depending on the country.
		/// </summary>
		public static string Radius => CountrySettings.Radius;

		/// <summary>
		/// Gets a value indicating whether parking options are shown.
		/// </summary>
		public static bool ShowParking => CountrySettings.ShowParking;

	    /// <summary>
	    /// Gets the "Request Inspection" label depending on the country.
	    /// </summary>
	    public static string RequestInspection => CountrySettings.RequestInspection;

		/// <summary>
		/// Gets the Application name
		/// </summary>
		public static string ApplicationName => CountrySettings.ApplicationName;
		/// <summary>
		/// Like ApplicationName, these come from the current country's settings.
		/// </summary>
		public static string PackageName => CountrySettings.PackageName;
		public static string AppleID => CountrySettings.AppleID;
    }
}
