/*
 * Application entry point that builds the first page, registers for push notifications on start,
 * and turns app links and opened notifications into navigation. Link targets go through the shared
 * AppLinkService: a URI is stored in ApplinkUri and handed to AppLinkRequestReceived at once only
 * when the service is loaded and not on the login path; otherwise it stays stored. Opened
 * notifications are routed by title or messageType to inspection confirmation, the move-in flow,
 * an in-app web view or a web booking link. Static members expose the current user, service
 * singletons, Facebook analytics calls, a permission check and a web view link handler for use
 * across pages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View;
using Plugin.FirebasePushNotification;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace TorreLor
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// Current user, shared app-wide; read when handling app links and push token refreshes.
        /// </summary>
        public static UserModel User { get; set; }
        /// <summary>
        /// These accessors read each service's Instance on every access rather than caching it.
        /// </summary>
        public static UserService UserService => UserService.Instance;
        public static bool DialogBack { get; set; }
        public static BookingService BookingService { get => BookingService.Instance; }
        public static EnquiryService EnquiryService { get => EnquiryService.Instance; }
        public static InspectionService InspectionService { get => InspectionService.Instance; }
        public static PropertyService PropertyService { get => PropertyService.Instance; }
        public static SuburbService SuburbService { get => SuburbService.Instance; }
        public static ApplicationService ApplicationService { get => ApplicationService.Instance; }
        public static SettingService SettingService { get => SettingService.Instance; }
        public static TipService TipService { get => TipService.Instance; }
        public static CalendarService CalendarService { get => CalendarService.Instance; }
        public static MoveInPlanService MoveInPlanService { get => MoveInPlanService.Instance; }
        public static UserAppDetailService UserAppDetailService { get => UserAppDetailService.Instance; }
        public static SubscriptionService SubscriptionService { get => SubscriptionService.Instance; }
        /// <summary>
        /// Handles a link that opened or resumed the app; with the app shell enabled this method
        /// does nothing after base handling. Otherwise the URI is remembered, dispatched
        /// immediately only if AppLinkService is loaded and not on the login path, and in any other
        /// case left in ApplinkUri.
        /// </summary>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);

            try
            {
                if (NavigationService.IsAppShellEnabled)
                    return;

                // A user with an empty ID sets the login path, which makes the method return below
                // with the URI only stored.
                if (User?.UserID == Guid.Empty)
                {
                    AppLinkService.Instance.IsLoginPath = true;
                }

                if (!uri.OriginalString.StartsWith("fb"))
                {
                    // no need to store uri from facebook authentication page
                    AppLinkService.Instance.ApplinkUri = uri;
                }

                if (AppLinkService.Instance.IsLoginPath)
                    return;

                // After dispatch the stored URI and login flag are cleared so the same link is not
                // dispatched again; before the service is loaded the URI is only kept.
                if (AppLinkService.Instance.IsLoaded)
                {
                    AppLinkService.Instance.AppLinkRequestReceived(uri);
                    AppLinkService.Instance.ApplinkUri = null;
                    AppLinkService.Instance.IsLoginPath = false;
                }
                else
                {
                    AppLinkService.Instance.ApplinkUri = uri;
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Builds the first page: the shell path returns early, otherwise a navigation page rooted
        /// at LoadingPage is used. An exception is logged, and if it happens before MainPage is
        /// assigned, MainPage stays unset.
        /// </summary>
        public App()
        {
            InitializeComponent();

            try
            {
                VersionTracking.Track();

                // Threads with no culture of their own then format and parse numbers and dates
                // with the invariant culture instead of the device locale.
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

                if (NavigationService.IsAppShellEnabled)
                {
                    MainPage = new AppShell();
                    return;
                }

                MainPage = new NavigationPage(new LoadingPage())
                {
                    BarBackgroundColor = Colors.Maroon,
                    BarTextColor = Xamarin.Forms.Color.White
                };
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Routes an opened push notification. Title and messageType are read from the nested
        /// APNs-style aps.alert keys first and then from plain keys, defaulting to empty, and are
        /// compared case-insensitively through ToLower. Types that match no branch do nothing.
        /// </summary>
        void ProcessNotification(IDictionary<string, object> Data)
        {
            try
            {
                string messageTitle = "";
                if (Data.ContainsKey("aps.alert.title"))
                {
                    messageTitle = Data["aps.alert.title"].ToString();
                }
                else if (Data.ContainsKey("title"))
                {
                    messageTitle = Data["title"].ToString();
                }

                string msgType = "";
                if (Data.ContainsKey("aps.alert.messageType"))
                {
                    msgType = Data["aps.alert.messageType"].ToString();
                }
                else if (Data.ContainsKey("messageType"))
                {
                    msgType = Data["messageType"].ToString();
                }
                // Either the title or the messageType can trigger inspection confirmation; the
                // link is stored first, then dispatched only if AppLinkService is loaded and not
                // on the login path.
                if (messageTitle.ToLower() == "confirm inspections" || msgType.ToLower() == "confirm inspections")
                {
                    AppLinkService.Instance.ApplinkUri = new Uri("https://www.rentalhub.example/ConfirmBookedInspections");
                    if (!AppLinkService.Instance.IsLoginPath && AppLinkService.Instance.IsLoaded)
                    {
                        AppLinkService.Instance.AppLinkRequestReceived(AppLinkService.Instance.ApplinkUri);
                    }
                }
                else if (msgType.ToLower() == "movemein")
                {

                    // Runs on the main thread after a one-second delay. It tries saved move-in
                    // data first, then the application ID from the payload, and opens the move-in
                    // home page when neither route yields move-in data.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(1000);

                        MMIRequestReady mmiRequest = null;

                        // 1. Use Access Token to Deeplink MMI request ready for existing application
                        MoveInData moveInData = await MoveInPlanService.GetMoveInData();
                        // Only a request with a non-blank AppLink is navigated here; anything else
                        // moves on to the application ID route.
                        if (moveInData != null)
                        {
                            mmiRequest = await MoveInPlanService.GetMMIRequestReady(moveInData.SecretToken, moveInData.ProspectID);
                            if (mmiRequest != null && !string.IsNullOrWhiteSpace(mmiRequest.AppLink))
                            {
                                await MoveInPlanService.NavigateToMMIFlow(moveInData, string.Empty, mmiRequest, connectionLogAdded: true);
                                return;
                            }
                        }

                        // 2. Use Application ID to Deeplink MMI request ready
                        string applicationIDStr = "";
                        if (Data.ContainsKey("aps.alert.applicationID"))
                        {
                            applicationIDStr = Data["aps.alert.applicationID"].ToString();
                        }
                        else if (Data.ContainsKey("applicationID"))
                        {
                            applicationIDStr = Data["applicationID"].ToString();
                        }

                        // A missing or non-numeric ID leaves applicationID at 0; for example "abc"
                        // gives 0, which skips straight to the fallback page.
                        int.TryParse(applicationIDStr, out var applicationID);

                        if (applicationID > 0)
                        {
                            var app = await ApplicationService.GetApplicationData(applicationID);
                            moveInData = await MoveInPlanService.PopulateMoveInData(app);

                            // With populated data, a ready request opens the flow with
                            // connectionLogAdded false, otherwise the connect page opens; null
                            // data drops through to the fallback.
                            if (moveInData != null)
                            {
                                mmiRequest = await MoveInPlanService.GetMMIRequestReady(moveInData.SecretToken, moveInData.ProspectID);
                                if (mmiRequest != null && !string.IsNullOrWhiteSpace(mmiRequest.AppLink))
                                {
                                    await MoveInPlanService.NavigateToMMIFlow(moveInData, string.Empty, mmiRequest, connectionLogAdded: false);
                                }
                                else
                                {
                                    await MoveInPlanService.NavigateToMMIConnectPage(app, string.Empty);
                                }
                                return;
                            }
                        }

                        // Fallback, just go to MoveMeIn HomePage
                        await NavigationService.NavigateToMoveMeInPage();
                    });
                }
                else if (msgType.ToLower() == "open webview")
                {
                    // Needs a non-empty url entry; the Uri is built inside the main-thread
                    // callback and the notification title is passed to WebViewPage.
                    if (Data.ContainsKey("url"))
                    {
                        var redirectURL = Data["url"].ToString();

                        if (!string.IsNullOrEmpty(redirectURL))
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                Uri url = new Uri(redirectURL);
                                await NavigationService.NavigateTo(new WebViewPage(messageTitle, url, false), true);
                            });
                        }
                    }
                }
                else if (msgType.ToLower() == "ebas")
                {
                    // Reads the encrypted ID with the same aps.alert-first lookup; an empty ID
                    // leaves the notification unhandled.
                    var webBookingURLEncryptedId = "";
                    if (Data.ContainsKey("aps.alert.encryptedId"))
                    {
                        webBookingURLEncryptedId = Data["aps.alert.encryptedId"].ToString();
                    }
                    else if (Data.ContainsKey("encryptedId"))
                    {
                        webBookingURLEncryptedId = Data["encryptedId"].ToString();
                    }

                    if (!string.IsNullOrEmpty(webBookingURLEncryptedId))
                    {
                        // The host comes from Culture.ApplicationName lowercased plus
                        // Culture.CountryDomain, with the ID as the gid query value; dispatch
                        // follows the same loaded and login-path rule as inspection confirmation.
                        AppLinkService.Instance.ApplinkUri = new Uri($"https://www.{Culture.ApplicationName.ToLower()}{Culture.CountryDomain}/?gid={webBookingURLEncryptedId}");
                        if (!AppLinkService.Instance.IsLoginPath && AppLinkService.Instance.IsLoaded)
                        {
                            AppLinkService.Instance.AppLinkRequestReceived(AppLinkService.Instance.ApplinkUri);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Logs an analytics event through the platform IFacebookAnalytics service; any exception,
        /// including one from an unregistered service, is swallowed here.
        /// </summary>
        public static void FacebookLogEvent(string eventName)
        {
            try
            {
                DependencyService.Get<IFacebookAnalytics>().LogEvent(eventName);
            }
            catch
            {

            }

        }

        /// <summary>
        /// Unlike the single-argument overload, this overload and FacebookSetUserID let exceptions
        /// reach the caller.
        /// </summary>
        public static void FacebookLogEvent(string eventName, double valueToSum, string key, string value)
        {
            DependencyService.Get<IFacebookAnalytics>().LogEvent(eventName, valueToSum, key, value);
        }

        public static void FacebookSetUserID(string userID)
        {
            DependencyService.Get<IFacebookAnalytics>().SetUserID(userID);
        }

        /// <summary>
        /// Handler for a web view's Navigating event. Except on UWP, http, mailto and tel links are
        /// opened by the system and the in-view navigation is cancelled; links containing
        /// android_asset are cancelled without opening; all others load in the web view.
        /// </summary>
        public static void WebViewOpenLinkInBrowser(WebNavigatingEventArgs e)
        {
            if (!DeviceInfoService.IsUWP)
            {
                //Handle click on an intent link
                string eventUrl = e.Url;
                // Intent links are rewritten to https so they pass the scheme check below, which
                // ignores case.
                if (eventUrl.StartsWith("intent", StringComparison.OrdinalIgnoreCase))
                {
                    eventUrl = eventUrl.Replace("intent://", "https://");
                }
                if (eventUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) || eventUrl.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) || eventUrl.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        // A failure to open is ignored and the navigation is still cancelled.
                        Device.OpenUri(new Uri(eventUrl));
                    }
                    catch (Exception)
                    {
                    }
                    e.Cancel = true;
                }
                else
                {
                    if (eventUrl.Contains("android_asset"))
                    {
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Checks a permission and requests it when not granted, returning the final status. On
        /// Android a rationale alert comes first if the platform asks for one and showAlert is
        /// true. If the request result lacks the permission, the checked status is kept. A status
        /// still not granted shows a failure alert unless showAlert is false, leaving the caller
        /// only the returned status.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermission(Permission permission, bool showAlert = true)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                if (DeviceInfoService.IsAndroid)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission) && showAlert)
                    {
                        await DialogService.DisplayAlert($"{permission} Permission Required", $"TenantApp requires access to your {permission} to proceed.", "OK");
                    }
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                if (results.ContainsKey(permission))
                {
                    status = results[permission];
                }
            }

            if (status != PermissionStatus.Granted && showAlert)
            {
                await DialogService.DisplayAlert($"{permission} Access Failed",
                    $"Can not continue without {permission} permission. Please try again or grant {permission} permission to TenantApp in your phone's settings.", "OK");
            }

            return status;
        }

        /// <summary>
        /// Sets up App Center logging before push registration; as an async void override, errors
        /// from either step are caught and logged here.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            try
            {
                LoggerService.SetupAppCenter();

                await StartFirebasePushNotification();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Registers for push notifications, attaches the opened-notification and token-refresh
        /// handlers, and subscribes to the general topic. iOS first waits four seconds, and Android
        /// 13 and later first ensure the post-notifications permission.
        /// </summary>
        private async Task StartFirebasePushNotification()
        {
            try
            {
                #region Register for Push Notifications
                if (DeviceInfoService.IsIOS)
                {
                    await Task.Delay(4000);
                }
                else if (DeviceInfoService.IsAndroid13)
                {
                    // Android 13 (API level TIRAMISU = 33) and above requires POST_NOTIFICATIONS permission
                    await CheckPostNotificationsPermissions();
                }

                CrossFirebasePushNotification.Current.RegisterForPushNotifications();
                //Set the notification handler delegate in forms.  
                CrossFirebasePushNotification.Current.OnNotificationOpened += ProcessNotification;
                CrossFirebasePushNotification.Current.Subscribe("general");
                //Token will refresh every app uninstall/reinstall. 
                CrossFirebasePushNotification.Current.OnTokenRefresh += OnTokenRefresh;
                #endregion
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Requests the post-notifications permission only when the platform service reports it is
        /// not granted. A missing IPermissionsService throws, but the throw is caught and logged,
        /// so push registration goes on regardless.
        /// </summary>
        private async Task CheckPostNotificationsPermissions()
        {
            try
            {
                var permissionService = DependencyService.Get<IPermissionsService>() ?? throw new ArgumentNullException("permissionService");
                var checkPostNotificationsPermissions = await permissionService.CheckPostNotificationsPermissions();
                if (checkPostNotificationsPermissions != Xamarin.Essentials.PermissionStatus.Granted)
                {
                    await permissionService.RequestPostNotificationsPermissions();
                } 
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Adapts the plugin event to the dictionary overload by passing the payload Data.
        /// </summary>
        private void ProcessNotification(object source, FirebasePushNotificationResponseEventArgs e)
        {
            ProcessNotification(e.Data);
        }

        /// <summary>
        /// On a new push token, saves the user through UserService when User is valid; an invalid
        /// user skips the save.
        /// </summary>
        private async void OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            try
            {
                if (User.IsInvalid())
                {
                    return;
                }

                await UserService.SaveUser();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
