/*
 * Platform contract that opens a street view at the given latitude and longitude.
 */
namespace TorreLor.DependencyServices
{
    public interface IStreetViewService
    {
        void openStreetView(double latitude, double longitude);
    }
}
