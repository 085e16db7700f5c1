// Stands in for the Android head's own part of the app: MainActivity's LoadApplication(new App()), its
// [assembly: Dependency] implementations of the app's platform interfaces (TorreLor.DependencyServices.*,
// NativeDeviceInformation, ImageResizer), and the popup and push plugins' platform sides. Each stand-in gives
// the plain device answer and posts a ">>" line for what a person would see (share sheet, dialer, document).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Services;
using TorreLor.CustomRenderers;
using TorreLor.DependencyServices;
using TorreLor.Model;
using Xamarin.Forms;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace TorreLor.Host
{
    /// <summary>What the host knows of this app: how to make it, where its back end is, its popups and pushes.</summary>
    static class AppWiring
    {
        public static void Configure(string apiBaseUrl)
        {
            Globals.APIBaseURL = apiBaseUrl;
            Globals.MapsAPIBaseURL = apiBaseUrl;                                   // places and geocoding
            Environment.SetEnvironmentVariable("TORRELOR_PLACES_URL", apiBaseUrl); // the places search bar
            DependencyService.Register<IStatusBar, StatusBarStandIn>();
            DependencyService.Register<IPhoneService, PhoneStandIn>();
            DependencyService.Register<IPlatformIntegrityService, IntegrityStandIn>();
            DependencyService.Register<IPermissionsService, PermissionsStandIn>();
            DependencyService.Register<IShare, ShareStandIn>();
            DependencyService.Register<IFileService, FileStandIn>();
            DependencyService.Register<IContacts, ContactsStandIn>();
            DependencyService.Register<IDismissKeyboardService, KeyboardStandIn>();
            DependencyService.Register<IFacebookAnalytics, FacebookAnalyticsStandIn>();
            DependencyService.Register<IRequestAppReview, AppReviewStandIn>();
            DependencyService.Register<IStreetViewService, StreetViewStandIn>();
            DependencyService.Register<IAppleSignInService, AppleSignInStandIn>();
            DependencyService.Register<NativeDeviceInformation, DeviceInformationStandIn>();
            DependencyService.Register<ImageResizer, ImageResizerStandIn>();
        }

        public static Application CreateApp() => new App();

        public static IReadOnlyList<Page> Popups() => PopupNavigation.Instance.PopupStack;

        /// <summary>The map renderer's OnMapReady: the app's map hears that its native view has loaded.</summary>
        public static void MapReady(Xamarin.Forms.Maps.Map map) => (map as CustomRenderers.Maps.SuburbMap)?.OnNativeMapLoaded?.Invoke();

        /// <summary>The circles the renderer draws on the app's map (the one being edited, the suburbs'), and its pins.</summary>
        public static string MapText(Xamarin.Forms.Maps.Map map) =>
            ((map as CustomRenderers.Maps.SuburbMap)?.CurrentSuburbCircle is CustomRenderers.Maps.SuburbCircle c ? FormattableString.Invariant($"; circle {c.Radius:0} m") : "")
            + ((map as CustomRenderers.Maps.SuburbMap)?.PreviousSuburbCircles?.Count is int n && n > 0 ? $"; {n} suburb circle{(n == 1 ? "" : "s")}" : "")
            + (map.Pins.Count > 0 ? "; pins: " + string.Join(" | ", map.Pins.Select(p => p.Label)) : "")
            + (map.MapType != Xamarin.Forms.Maps.MapType.Street ? $"; {map.MapType.ToString().ToLowerInvariant()} view" : "");

        public static void ClosePopup() => _ = PopupNavigation.Instance.PopAsync();

        /// <summary>A person taps a push notification carrying this data.</summary>
        public static void Push(IDictionary<string, object> data) => CrossFirebasePushNotification.Current.RaiseNotificationOpened(data);
    }

    sealed class StatusBarStandIn : IStatusBar
    {
        public void SetStatusBarColor(bool darkStatusBarTint) { }
    }

    /// <summary>The SIM's country: TORRELOR_ICC, else "au".</summary>
    sealed class PhoneStandIn : IPhoneService
    {
        public string ICC => Environment.GetEnvironmentVariable("TORRELOR_ICC") ?? "au";
    }

    /// <summary>The platform's integrity token for a challenge: derived from the challenge, as the back end stand-in checks it.</summary>
    sealed class IntegrityStandIn : IPlatformIntegrityService
    {
        public Task<string> GetPlatformIntegrityToken(string challenge) => Task.FromResult("integrity:" + challenge);
    }

    /// <summary>Notification permission: the person allows it.</summary>
    sealed class PermissionsStandIn : IPermissionsService
    {
        public Task<PermissionStatus> CheckPostNotificationsPermissions() => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPostNotificationsPermissions()
        {
            StandIn.Say("permission notifications: allowed");
            return Task.FromResult(PermissionStatus.Granted);
        }
    }

    sealed class ShareStandIn : IShare
    {
        public Task ShareText(string title, string message) { StandIn.Say($"share sheet \"{title}\": {message}"); return Task.CompletedTask; }

        public Task ShareImage(string title, string message, byte[] imageData)
        {
            StandIn.Say($"share sheet \"{title}\": {message} (image, {imageData?.Length ?? 0} bytes)");
            return Task.CompletedTask;
        }

        public Task Invite() { StandIn.Say("share sheet: invite a friend to the app"); return Task.CompletedTask; }
    }

    /// <summary>Device paths are under the data folder's TorreLor/files; opening a document shows it in a viewer.</summary>
    sealed class FileStandIn : IFileService
    {
        static string Root => HostFolders.App("files");

        public string GetDevicePath(string path) => Path.Combine(Root, path ?? "");

        public void OpenDoc(string path)
        {
            var full = Path.IsPathRooted(path) ? path : Path.Combine(Root, path ?? "");
            StandIn.Say(File.Exists(full) ? $"document opened {full} ({new FileInfo(full).Length} bytes)" : $"document not found {full}");
        }
    }

    /// <summary>The phone's contacts: TorreLor/contacts.json in the data folder ([{"DisplayName":..,"ContactNumber":..}]), else none.</summary>
    sealed class ContactsStandIn : IContacts
    {
        public Task<List<ContactLists>> GetDeviceContactsAsync()
        {
            var file = Path.Combine(HostFolders.App(""), "contacts.json");
            var contacts = File.Exists(file)
                ? JsonSerializer.Deserialize<List<ContactLists>>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                : new List<ContactLists>();
            return Task.FromResult(contacts ?? new List<ContactLists>());
        }
    }

    sealed class KeyboardStandIn : IDismissKeyboardService
    {
        public void DismissKeyboard() { }
    }

    /// <summary>Analytics events go nowhere a person sees.</summary>
    sealed class FacebookAnalyticsStandIn : IFacebookAnalytics
    {
        public void LogEvent(string eventName) { }
        public void LogEvent(string eventName, double valueToSum, string key, string value) { }
        public void SetUserID(string userID) { }
        public void SetUserID(string userID, string key, string value) { }
        public void ClearUserID() { }
    }

    sealed class AppReviewStandIn : IRequestAppReview
    {
        public void RequestReview() => StandIn.Say("store review prompt");
    }

    sealed class StreetViewStandIn : IStreetViewService
    {
        public void openStreetView(double latitude, double longitude) => StandIn.Say($"street view at {latitude},{longitude}");
    }

    /// <summary>Apple sign-in: not on this phone; a sign-in attempt comes back cancelled (null).</summary>
    sealed class AppleSignInStandIn : IAppleSignInService
    {
        public bool IsAvailable => false;
        public bool Callback(string url) => false;
        public Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId) => Task.FromResult(AppleSignInCredentialState.NotFound);

        public Task<IdentityProviderUserModel> SignInAsync()
        {
            StandIn.Say("Apple sign-in: cancelled");
            return Task.FromResult<IdentityProviderUserModel>(null);
        }

        public void CloseBrowser() { }
    }

    /// <summary>The app's version name and a bottom navigation bar, as on a phone.</summary>
    sealed class DeviceInformationStandIn : NativeDeviceInformation
    {
        public string GetDeviceVersion() => typeof(App).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";

        public NavigationBarMetrics GetNavigationBarMetrics() =>
            new NavigationBarMetrics { Position = NavigationBarPostion.Bottom, Width = Device.Info.ScaledScreenSize.Width, Height = 48 };
    }

    /// <summary>No image library is on this machine: the image comes back as it was given.</summary>
    sealed class ImageResizerStandIn : ImageResizer
    {
        public Task<byte[]> ResizeImage(byte[] imageData, float width, float height) => Task.FromResult(imageData);
    }
}
