// Stand-in for the Plugin.FacebookClient package (not served here): only the members the app calls.
// No Facebook sign-in can happen here: a login request is reported as one line ("facebook login <permissions>")
// through MessagingCenter and answered as cancelled by the person, and a user-data request is answered
// as unauthorized with no data.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.FacebookClient
{
    public static class CrossFacebookClient
    {
        public static FacebookClientImplementation Current { get; } = new FacebookClientImplementation();
    }

    public sealed class FacebookClientImplementation
    {
        internal FacebookClientImplementation()
        {
        }

        public Task<FacebookResponse<bool>> LoginAsync(string[] permissions, FacebookPermissionType permissionType)
        {
            MessagingCenter.Send<object, string>(this, "StandIn", "facebook login " + string.Join(",", permissions ?? new string[0]));
            return Task.FromResult(new FacebookResponse<bool>(FacebookActionStatus.Canceled, false, "Facebook sign-in was cancelled."));
        }

        public Task<FacebookResponse<string>> RequestUserDataAsync(string[] fields) =>
            Task.FromResult(new FacebookResponse<string>(FacebookActionStatus.Unauthorized, null, "Not signed in to Facebook."));
    }

    public class FacebookResponse<T>
    {
        public FacebookResponse(FacebookActionStatus status, T data, string message)
        {
            Status = status;
            Data = data;
            Message = message;
        }

        public FacebookActionStatus Status { get; }

        public T Data { get; }

        public string Message { get; }
    }

    public enum FacebookActionStatus
    {
        Canceled,
        Unauthorized,
        Completed,
        Error
    }

    public enum FacebookPermissionType
    {
        Read
    }
}

namespace Plugin.FacebookClient.Abstractions
{
    // Keeps the imported namespace present; the app uses nothing from it.
    internal static class NamespaceMarker
    {
    }
}
