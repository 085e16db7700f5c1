// Stand-in for the Xamarin.Auth package (not served here): only the members the app calls.
// The app only declares a field of this type and never signs in through it, so the type has no members.
namespace Xamarin.Auth
{
    public class OAuth2Authenticator
    {
    }
}
