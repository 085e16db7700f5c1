/*
 * Turns deep linking on or off for a given ISO country code.
 */
namespace TorreLor.DependencyServices
{
    public interface IDeepLinking
    {
        void EnableDeepLinking(string isoCountryCode);

        void DisableDeepLinking(string isoCountryCode);
    }
}
