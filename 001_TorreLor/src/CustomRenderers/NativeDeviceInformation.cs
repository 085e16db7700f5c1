/*
 * Platform contract reporting the device version string and navigation bar metrics.
 */
namespace TorreLor.CustomRenderers
{
    public interface NativeDeviceInformation
    {
        string GetDeviceVersion();
        NavigationBarMetrics GetNavigationBarMetrics();
    }
}
