/*
 * Hands a ride request for a destination to one of two taxi apps, or offers the store page when
 * the app cannot be opened. The constructor escapes the address once for both deep links; each
 * Open method checks its URL scheme with the launcher, opens the app's deep link if it can, and
 * otherwise asks the user to install the app. All errors are logged and swallowed.
 */
using TorreLor.Extensions;
using TorreLor.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TorreLor.Helpers
{
    public class GetRide
    {
        private string Address;
        private double Latitude;
        private double Longitude;

        public GetRide(string address, double latitude, double longitude)
        {
            // EscapeDataString keeps spaces and commas safe in the query, e.g. "1 Main St" becomes
            // "1%20Main%20St"; a null address throws here.
            Address = Uri.EscapeDataString(address);
            Latitude = latitude;
            Longitude = longitude;
        }

        private async Task InstallTaxiAppAsync(string service)
        {
            try
            {
                var urlStore = string.Empty;

                // The title is the service name in upper case, e.g. "uber" gives "UBER App is not
                // installed"; answering No ends the method without opening anything.
                var response = await DialogService.DisplayConfirm(service.ToUpper() + " App is not installed", "Do you want to download it from the store?", "Yes", "No");

                if (response)
                {
                    if (DeviceInfoService.IsIOS)
                    {
                        if (service.Equals("uber"))
                        {
                            urlStore = "https://apps.apple.com/us/app/uber/id368677368";
                        }

                        if (service.Equals("ola"))
                        {
                            urlStore = "https://apps.apple.com/in/app/ola-cabs/id539179365";
                        }
                    }

                    if (DeviceInfoService.IsAndroid)
                    {
                        if (service.Equals("uber"))
                        {
                            urlStore = "https://play.google.com/store/apps/details?id=com.ubercab";
                        }

                        if (service.Equals("ola"))
                        {
                            urlStore = "https://play.google.com/store/apps/details?id=com.olacabs.customer";
                        }
                    }

                    // Store pages are picked by exact, case-sensitive match on the lower-case
                    // names passed by the two Open methods.
                    await Xamarin.Essentials.Launcher.OpenAsync(urlStore);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("GetRide", "InstallTaxiAppAsync", ex);
            }
        }

        public async Task OpenUberAsync()
        {
            try
            {
                if (await Xamarin.Essentials.Launcher.CanOpenAsync("uber://"))
                {
                    // Coordinates use the invariant culture so the decimal separator is always a
                    // dot, e.g. -33.9 stays "-33.9" even where a comma is the local separator.
                    await Xamarin.Essentials.Launcher.OpenAsync($"uber://?action=setPickup&pickup=my_location&dropoff[formatted_address]={Address}&dropoff[latitude]={Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}&dropoff[longitude]={Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                }
                else
                {
                    await InstallTaxiAppAsync("uber");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("GetRide", "OpenUberAsync", ex);
            }
        }

        public async Task OpenOlaAsync()
        {
            try
            {
                if (await Xamarin.Essentials.Launcher.CanOpenAsync("olacabs://app/launch?"))
                {
                    // Unlike OpenUberAsync, only the escaped address is sent as the drop name; the
                    // stored coordinates are not used.
                    await Xamarin.Essentials.Launcher.OpenAsync($"olacabs://app/launch?drop_name=" + Address);
                }
                else
                {
                    await InstallTaxiAppAsync("ola");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("GetRide", "OpenOlaAsync", ex);
            }
        }
    }
}
