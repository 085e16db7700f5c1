using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TorreLor.DependencyServices
{
    /// <summary>
    /// Handling app tracking transparency authorization using the AppTrackingTransparency framework with iOS 14
    /// https://developer.apple.com/documentation/apptrackingtransparency/
    /// </summary>
    public interface IAppTrackingTransparencyService
    {
        /// <summary>
        /// Use this method to see whether your app is authorized to access app-related data that can be used for tracking the user or the device.
        /// https://developer.apple.com/documentation/apptrackingtransparency/attrackingmanager/3547037-trackingauthorizationstatus
        /// </summary>
        Task<PermissionStatus> CheckStatusAsync();

        /// <summary>
        /// Present a dialog that requests authorization to track data that is collected about your app, such as user and device identifiers and usage data, from other companies’ apps and websites.
        /// </summary>
        Task RequestAsync(System.Action<PermissionStatus> completionAction);
    }
}
