using TorreLor.Extensions;
using Xamarin.Essentials;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace TorreLor.Services
{
    public static class TwoApplyService
    {
        /// <summary>
        /// Attempt to launch the TwoApply link for a specific property
        /// </summary>
        /// <param name="propertyID">The ID of the property to retrieve a TwoApply link for</param>
        public static async Task OpenTwoApplyCustomLink(int propertyID)
        {
            try
            {
                // attempt to retrieve the twoApply link for this property
                string url = await App.ApplicationService.GetTwoApplyCustomLink(propertyID);
                // An empty link is logged with the property ID, and the default link is used
                // instead so the user still reaches an application page.
                if (url.IsEmpty())
                {
                    // fallback
                    var parameters = new Dictionary<string, string>()
                    {
                        [nameof(propertyID)] = propertyID.ToString()
                    };
                    LoggerService.TrackError(new ArgumentNullException(nameof(url)), parameters);

                    url = "https://apply.tenancy.example";
                }

                // External hands the link to the system browser rather than an in-app view.
                await Browser.OpenAsync(url, BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets no signal that nothing
                // opened.
                LoggerService.TrackError(ex);
            }
        }
    }
}
