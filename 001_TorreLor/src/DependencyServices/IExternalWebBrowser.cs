/*
 * Platform contract that opens the given URL in the native browser.
 */
namespace TorreLor.DependencyServices
{
    public interface IExternalWebBrowser
    {
        void LaunchNativeBrowser(string url);
    }
}
