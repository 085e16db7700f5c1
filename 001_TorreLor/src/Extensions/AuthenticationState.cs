using Xamarin.Auth;

namespace TorreLor.Extensions
{
    /// <summary>
    /// Static and shared, so a new assignment replaces the authenticator for every reader.
    /// </summary>
    public class AuthenticationState
    {
        // Hold a reference to the authenticator for use from everywhere.
        public static OAuth2Authenticator Authenticator;
    }
}
