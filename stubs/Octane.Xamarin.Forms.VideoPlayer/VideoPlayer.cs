// Stand-in for the Octane.Xamarin.Forms.VideoPlayer package (not served here): only the members the app calls.
// The app plays its video tour in a WebView; from this package it names only an event-args type in a
// handler that nothing raises, and imports two namespaces without using them.
namespace Octane.Xamarin.Forms.VideoPlayer
{
    // Keeps the imported namespace (and the XAML xmlns that names it) present.
    internal static class NamespaceMarker
    {
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Events
{
    public class VideoPlayerEventArgs : System.EventArgs
    {
    }
}

namespace Octane.Xamarin.Forms.VideoPlayerPlugin
{
    // Keeps the imported namespace present.
    internal static class NamespaceMarker
    {
    }
}
