/*
 * Checks whether a named service app is installed; requests a taxi to an address and coordinates.
 */
namespace TorreLor.DependencyServices
{
    public interface ICallingTaxi
    {
        bool IsAppInstall(string service);

        void GetTaxi(string address, double latitude, double longitude);
    }
}
