using Xamarin.Forms;

namespace TorreLor.Extensions
{
    public static class OnPlatformExtension
    {
        /// <summary>
        /// The value an OnPlatform resource holds for the running platform, or its Default when no
        /// entry names the platform.
        /// </summary>
        public static T On<T>(OnPlatform<T> onPlatform)
        {
            return onPlatform;
        }
    }
}
