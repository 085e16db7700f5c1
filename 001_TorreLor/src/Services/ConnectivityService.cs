/*
 * Reports the device as offline whenever network access is anything other than full Internet
 * access.
 */
using Xamarin.Essentials;

namespace TorreLor.Services
{
    public static class ConnectivityService
    {
        public static bool IsOffline
        {
            get
            {
                return Connectivity.NetworkAccess != NetworkAccess.Internet;
            }
        }
    }
}
