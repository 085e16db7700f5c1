/*
 * Static flags for the current platform and OS major version, read from Xamarin.Essentials.
 */
using Xamarin.Essentials;

namespace TorreLor.Services
{
	public static class DeviceInfoService
	{
        public static bool IsIOS
		{
			get
			{
				return DeviceInfo.Platform == DevicePlatform.iOS;
			}
		}

		public static bool IsAndroid
		{
			get
			{
				return DeviceInfo.Platform == DevicePlatform.Android;
			}
        }


        public static bool IsUWP
        {
            get
            {
                return DeviceInfo.Platform == DevicePlatform.UWP;
            }
        }

        /// <summary>
        /// Version flags mean "this major version or later": IsIOS13 is also true on iOS 14, and
        /// IsAndroid10 is also true on Android 13.
        /// </summary>
        public static bool IsIOS13
        {
            get
            {
                return IsIOS && DeviceInfo.Version.Major >= 13;
            }
        }

        public static bool IsAndroid10
        {
            get
            {
                return IsAndroid && DeviceInfo.Version.Major >= 10;
            }
        }

        public static bool IsAndroid13
        {
            get
            {
                return IsAndroid && DeviceInfo.Version.Major >= 13;
            }
        }
    }
}
