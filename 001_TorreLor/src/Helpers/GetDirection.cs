/*
 * Opens directions to a property on the device. DirectionAsync picks the path: a property whose
 * latitude and longitude are both zero is treated as having no coordinates and is looked up by its
 * URL-encoded address through the iOS maps URL or the Android navigation URI, otherwise its
 * coordinates open the platform map. Both paths log any failure and show the same warning dialog
 * instead of throwing to the caller.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;

namespace TorreLor.Helpers
{
    public class GetDirection
    {
        #region DirectionAsync
        public async Task DirectionAsync(PropertyModel property)
        {
            if (property == null)
            {
                return;
            }

            // Only the exact pair (0, 0) counts as missing; a point with just one zero coordinate
            // still takes the coordinate path.
            if (property.Latitude == 0 && property.Longitude == 0)
            {
                await GetDirectionFromAddressAsync(property);
            }
            else
            {
                await GetDirectionLatLongAsync(property);
            }
        }
        #endregion

        #region GetDirectionFromAddressAsync
        public async Task GetDirectionFromAddressAsync(PropertyModel property)
        {
            try
            {
                Uri uri = null;
                string url = "";

                var directionAdress = System.Net.WebUtility.UrlEncode(property.Address);

                var device = DeviceInfo.Platform;

                // Only iOS and Android get a URL; on any other platform url stays empty and
                // TryCreate leaves uri null.
                if (device == DevicePlatform.iOS)
                {
                    url = "http://maps.apple.com?daddr=" + directionAdress;
                }
                else if (device == DevicePlatform.Android)
                {
                    url = "google.navigation:q=" + directionAdress;
                }

                Uri.TryCreate(url, UriKind.Absolute, out uri);

                await Launcher.OpenAsync(uri);
            }
            catch (Exception ex)
            {
                Logger.LogError("Direction", "Direction_Click", ex);
                await DisplayWarningAsync();
            }
        }
        #endregion

        #region GetDirectionLatLongAsync
        public async Task GetDirectionLatLongAsync(PropertyModel property)
        {
            try
            {
                // Latitude and Longitude are turned into text and parsed back as double, both with
                // the current culture; a value that fails to parse is logged and shown as the
                // warning.
                var latitude = double.Parse(string.Format($"{property.Latitude}"));
                var longitude = double.Parse(string.Format($"{property.Longitude}"));
                // NavigationMode.None opens the map at the location without starting navigation,
                // with the property address as the pin name.
                var options = new MapLaunchOptions
                {
                    Name = property.Address,
                    NavigationMode = NavigationMode.None
                };

                var placemark = new Placemark
                {
                    Thoroughfare = property.Street,
                    Locality = property.Suburb,
                    SubAdminArea = property.StreetNo,
                    Location = new Location(latitude, longitude)
                };

                await Map.OpenAsync(new Location(latitude, longitude), options);
            }
            catch (System.Exception ex)
            {
                Logger.LogError("Direction", "Direction_Click", ex);
                await DisplayWarningAsync();
            }
        }
        #endregion

        #region DisplayWarningAsync
        public async Task DisplayWarningAsync()
        {
            await DialogService.DisplayAlert("Load Directions",
                   "Directions to this property couldn't be loaded. Please try again later", "OK");
        } 
        #endregion
    }
}
