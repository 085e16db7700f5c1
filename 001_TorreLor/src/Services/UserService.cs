/*
 * Keeps the signed-in user held in App.User in step with local storage and the server. At start-up
 * InitialiseUser loads the stored user, refreshes the token and reloads from the server. Later
 * changes are posted to the server and the returned user is written back to the device. Mobile
 * verification runs in two calls: SendCodeToValidateMobile gets a server challenge, attaches a
 * platform integrity token and a signature, and asks for a code. CheckCodeToValidateMobile then
 * submits that code and, on success, replaces and saves App.User. Most methods log exceptions
 * instead of throwing, so callers see failure only through return values or unchanged state.
 */
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.View.Profile;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using TorreLor.ViewModel;
using Newtonsoft.Json;
using System.Net;

namespace TorreLor.Services
{
    public class UserService
    {
        #region - Variables -

        /// <summary>
        /// Local-storage key for the current user; the biometric-login copy is kept apart under the
        /// key below.
        /// </summary>
        const string keyUserModel = "UserModel";
        const string keyUserForLoginWithBiometrics = "UserForLoginWithBiometrics";
        static UserService instance = null;
        /// <summary>
        /// Built on first access; after DisposeObject clears the field, the next access creates a
        /// fresh instance.
        /// </summary>
        public static UserService Instance { get { return instance ?? (instance = new UserService()); } }

        #endregion

        #region - Constructors -
        UserService()
        {
        }

        ~UserService()
        {
            instance = null;
        }

        public static void DisposeObject()
        {
            instance = null;
        }
        #endregion

        #region - Public Methods - 
        /// <summary>
        /// The caller-info parameters are filled in by the compiler and are used only to tag the
        /// error log. When offline, the alert is shown and nothing is saved, not even to the
        /// device.
        /// </summary>
        public async Task SaveUser([CallerFilePath] string callerFilePath = null, [CallerMemberName] string callerMemberName = null, [CallerLineNumber] int? callerLineNumber = null)
        {
            try
            {
                if (ConnectivityService.IsOffline)
                {
                    await DialogService.DisplayAlert("Sorry", "No internet connection detected. Please check your internet connection.", "Ok");
                    return;
                }

                if(App.User.IsInvalid())
                {
                    LoggerService.TrackError(new Exception("SaveUser failed: User is invalid"), GetProperties(callerFilePath, callerMemberName, callerLineNumber));
                    return;
                }

                // The server save runs first because it can replace App.User with the server's
                // copy, which is then the one written to the device.
                await SaveToServerAsync();
                await SaveToDeviceAsync();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Guest users are never sent to the server. Before posting, the build number, time zone,
        /// platform and current push token are stamped onto App.User.
        /// </summary>
        async Task SaveToServerAsync()
        {
            try
            {
                if (App.User.IsGuestUser())
                    return;

                // A build string that is not an integer is sent as 0.
                App.User.BuildNumber = int.TryParse(VersionTracking.CurrentBuild, out var buildNumber) ? buildNumber : 0;
                App.User.TimeZone = TimeZoneInfo.Local.Id;
                App.User.DevicePlatform = Device.RuntimePlatform;
                App.User.PushToken = CrossFirebasePushNotification.Current.Token;
                UserModel user = await RemoteDataService.Instance.HttpPost<UserModel>("api/User/Save", App.User.ToJsonString());

                // On a null reply App.User keeps the fields stamped above, and SaveUser still
                // writes it to the device.
                if(user == null)
                {
                    LoggerService.TrackError(new Exception("SaveToServerAsync failed: user is null"), GetProperties());
                    return;
                }

                App.User = user;
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns ServerError when no challenge comes back or the post reports an error, and
        /// InvalidMobile when there is no response or the reply is anything but CodeSent.
        /// </summary>
        public async Task<RequestCodeStatus> SendCodeToValidateMobile(string mobile)
        {
            // Spaces and plus signs are removed before URL encoding, so "+12 345" becomes "12345".
            mobile = WebUtility.UrlEncode(mobile.Replace(" ", "").Replace("+", ""));
            string challenge = await GetChallenge(mobile);
            if (string.IsNullOrWhiteSpace(challenge))
            {
                var properties = new Dictionary<string, string> { { "mobile", mobile }, };
                LoggerService.TrackError(new Exception("SendCodeToValidateMobile failed: challenge"), properties);
                return RequestCodeStatus.ServerError;
            }

            var deviceIntegrityService = DependencyService.Get<IPlatformIntegrityService>();
            var requestCodeModel = new MobileCodeRequestModel() {

                   Mobile = mobile
            };

            // On any other platform, Platform keeps its default value.
            if (DeviceInfoService.IsIOS)
                requestCodeModel.Platform = TenantAppPlatform.iOS;
            else if (DeviceInfoService.IsAndroid)
                requestCodeModel.Platform = TenantAppPlatform.Android;


            // The same challenge feeds both the integrity token and the request signature.
            requestCodeModel.Token = await deviceIntegrityService.GetPlatformIntegrityToken(challenge);
            requestCodeModel.Signature = requestCodeModel.GenerateSignature(challenge);

            HttpResponse response = await RemoteDataService.Instance.HttpPost("api/Account/RequestCode", JsonConvert.SerializeObject(requestCodeModel));
            if (response == null) 
            {
                var properties = new Dictionary<string, string> { { "mobile", mobile }, };
                LoggerService.TrackError(new Exception("SendCodeToValidateMobile failed: response"), properties);

                return RequestCodeStatus.InvalidMobile;
            }

            if(response.Error)
            {
                var properties = new Dictionary<string, string> { { "mobile", mobile }, };
                LoggerService.TrackError(new Exception("SendCodeToValidateMobile failed: Error"), properties);
                return RequestCodeStatus.ServerError;
            }

            var codeStatus = RequestCodeStatus.InvalidMobile;
            // If the reply does not parse, codeRequestResponse keeps its default value, and that
            // default is what gets logged below.
            if (Enum.TryParse(response.Value, out MobileCodeRequestResponse codeRequestResponse))
            {
                if (codeRequestResponse == MobileCodeRequestResponse.CodeSent)
                    codeStatus = RequestCodeStatus.Valid;
            }

            if (codeStatus != RequestCodeStatus.Valid)
            {
                var properties = new Dictionary<string, string> { { "mobile", mobile }, { "codeRequestResponse", codeRequestResponse.ToString() }, { "codeStatus", codeStatus.ToString() } };
                LoggerService.TrackError(new Exception("SendCodeToValidateMobile failed: codeStatus"), properties);
            }

            return codeStatus;
        }

        /// <summary>
        /// Returns an empty string on a null model or an exception, which the caller's whitespace
        /// check treats as failure.
        /// </summary>
        async Task<string> GetChallenge(string encodedMobile)
        {
            try
            {
                var apiUrl = $"api/Account/Challenge?mobile={encodedMobile}";
                ChallengeModel challengeModel = await RemoteDataService.Instance.HttpGet<ChallengeModel>(apiUrl, true);

                if (challengeModel != null)
                    return challengeModel.Challenge;

                var properties = new Dictionary<string, string> { { "apiUrl", apiUrl }, };
                LoggerService.TrackError(new ArgumentNullException("challenge"), properties);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// The server reports outcomes through the returned user. The sentinel strings in Mobile
        /// mean the number is in use or pending for a group, and an empty UserID means the code was
        /// wrong. Only a real user is accepted.
        /// </summary>
        public async Task<RequestCodeStatus> CheckCodeToValidateMobile(string apiURL, bool addAuthKey, string mobile, string code, bool checkExisting = false)
        {
            var queryString = "?mobile=" + WebUtility.UrlEncode(mobile.Replace(" ", "").Replace("+", "")) + "&code=" + code;
            if(checkExisting)
                queryString += "&checkExisting=true";

            UserModel user = await RemoteDataService.Instance.HttpGet<UserModel>($"{apiURL}{queryString}", addAuthKey);
            RequestCodeStatus codeStatus;
            if (user == null)
                codeStatus = RequestCodeStatus.ServerError;
            else if (user.Mobile == "MobileInUse")
                codeStatus = RequestCodeStatus.MobileInUse;
            else if(user.Mobile == "PendingGroupMobile")
                codeStatus = RequestCodeStatus.PendingGroupMobile;
            else if (user.UserID == Guid.Empty)
                codeStatus = RequestCodeStatus.InvalidCode;
            else
            {
                // The parameterless SaveUser is used here, so the connectivity and validity
                // checks, the server post and the device write all apply to the new user.
                App.User = user;
                await SaveUser();
                codeStatus = RequestCodeStatus.Valid;
            }

            if(codeStatus != RequestCodeStatus.Valid)
            {
                var properties = new Dictionary<string, string> { { "apiURL", apiURL }, { "addAuthKey", addAuthKey.ToString() }, { "mobile", mobile }, { "code", code }, { "checkExisting", checkExisting.ToString() } , { "codeStatus", codeStatus.ToString() } };
                if(user != null)
                {
                    properties.Add("User.UserID", user.UserID.ToString());
                    properties.Add("User.Mobile", user.Mobile?.ToString());
                }

                LoggerService.TrackError(new Exception("CheckCodeToValidateMobile failed"), properties);
            }

            return codeStatus;
        }

        /// <summary>
        /// The provider type is sent as its integer value. On success the user is written to the
        /// device only, not posted to the server.
        /// </summary>
        public async Task<bool> GetUserFromIdentityProvider(IdentityProviderType providerType, string providerUserID, string email)
        {
            try
            {
                string apiUrl = $"api/Account/ValidateIdentityProvider?providerType={(int)providerType}&providerUserId={WebUtility.UrlEncode(providerUserID)}&email={WebUtility.UrlEncode(email)}";

                var user = await RemoteDataService.Instance.HttpGet<UserModel>(apiUrl, true);

                if (user == null)
                    return false;

                App.User = user;
                await SaveToDeviceAsync();
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return false;
        }

        public async Task RefreshAppEnabled()
        {
            try
            {
                bool isAppEnabled = await RemoteDataService.Instance.HttpGet<bool>("api/User/GetAppEnabledStatus");

                // The device write happens only when the enabled flag actually changes.
                if (App.User.AppEnabled == isAppEnabled)
                    return;
                
                App.User.AppEnabled = isAppEnabled;
                await SaveToDeviceAsync();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task CheckExistingGlobalProspects()
        {
            try
            {
                string apiUrl = "api/User/CheckGlobalProspects";

                // The response is discarded; only a thrown exception is noticed, and it is logged.
                await RemoteDataService.Instance.HttpGet<object>(apiUrl, false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Sends a PUT with an empty body and returns the server's JSON boolean. A null, error or
        /// empty response, or an exception, gives false.
        /// </summary>
        public async Task<bool> EnableTAApplications(Guid userID)
        {
            try
            {
                var response = await RemoteDataService.Instance.HttpPut("api/User/EnableTAApplications/" + userID, "");
                if(response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                    return JsonConvert.DeserializeObject<bool>(response.Value);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Skipped for invalid and guest users. The server copy replaces App.User only if it passes
        /// the validity check.
        /// </summary>
        public async Task ReloadUser()
        {
            try
            {
                if (App.User.IsInvalid() || App.User.IsGuestUser())
                    return;

                var user = await RemoteDataService.Instance.HttpGet<UserModel>("api/User/LoadPreferences?reloadPreferences=false");
                if (user.IsInvalid())
                    return;

                App.User = user;
                await SaveToDeviceAsync();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Writes App.User under the current-user key, but only if it exists, has a UserID or
        /// ProviderUserID, and has Preferences. Each refusal is logged with the caller's location.
        /// </summary>
        public async Task SaveToDeviceAsync([CallerFilePath] string parentCallerFilePath = null, [CallerMemberName] string parentCallerMemberName = null, [CallerLineNumber] int? parentCallerLineNumber = null)
        {
            try
            {
                if (App.User == null)
                {
                    LoggerService.TrackError(new Exception("SaveToDeviceAsync failed: User is null"), GetProperties(parentCallerFilePath, parentCallerMemberName, parentCallerLineNumber));
                    return;
                }

                if (App.User.UserID.IsEmpty() && App.User.ProviderUserID.IsEmpty())
                {
                    LoggerService.TrackError(new Exception("SaveToDeviceAsync failed: UserID and ProviderUserID is empty"), GetProperties(parentCallerFilePath, parentCallerMemberName, parentCallerLineNumber));
                    return;
                }

                if (App.User.Preferences == null)
                {
                    LoggerService.TrackError(new Exception("SaveToDeviceAsync failed: Preferences is null"), GetProperties(parentCallerFilePath, parentCallerMemberName, parentCallerLineNumber));
                    return;
                }

                // The stored copy always carries the device's current push token.
                if(App.User.PushToken != CrossFirebasePushNotification.Current.Token)
                {
                    App.User.PushToken = CrossFirebasePushNotification.Current.Token;
                }
                
                // This overload takes a UserModel and writes locally; it is not the server-saving
                // SaveUser.
                await SaveUser(App.User);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task Logout(bool saveUserForLoginWithBiometrics = false)
        {
            try
            {
                // Biometric handling must come before ResetUserData, because that step replaces
                // App.User with an empty model and the biometric copy would then save a blank
                // user.
                await ProcessUserForLoginWithBiometrics(saveUserForLoginWithBiometrics);
                await ResetUserData();

				// After logout, the update-version page takes priority over the login page.
				if (await SettingService.Instance.GetUpdateVersion())
					await NavigationService.NavigateToUpdateVersionPage();
				else
					await NavigationService.NavigateToLoginPage();
			}
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        async Task ProcessUserForLoginWithBiometrics(bool saveUserForLoginWithBiometrics)
        {
            try
            {
                // Keeping the biometric copy lets a later login read it through
                // GetUserForLoginWithBiometrics. Otherwise biometrics is switched off and the
                // stored copy is removed.
                if (saveUserForLoginWithBiometrics)
                {
                    await SaveUserForLoginWithBiometrics(App.User);
                }
                else
                {
                    PreferencesService.UseBiometrics = false;
                    LoggerService.TrackEventUseBiometrics();
                    await DeleteUserForLoginWithBiometrics();
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Clears the stored user, drops the activity and suburb singletons, and resets sort, order
        /// and calendar preferences. It then leaves App.User as a new empty model rather than null.
        /// </summary>
        async Task ResetUserData()
        {
            try
            {
                await DeleteUser();
                ActivityService.DisposeObject();
                SuburbService.DisposeObject();
                ResetPreferences();
                App.User = new UserModel();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        void ResetPreferences()
		{
            try
            {
                PreferencesService.AddToCalendar = TriState.NotAnswered;
                PreferencesService.SortBy = PropertySortBy.DateListed;
                PreferencesService.OrderBy = OrderBy.Descending;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

		/// <summary>
		/// Builds the property bag attached to error logs. Empty caller values are skipped, but a
		/// "User" entry is always added, with a null value when there is no user.
		/// </summary>
		static IDictionary<string, string> GetProperties(string parentCallerFilePath = null, string parentCallerMemberName = null, int? parentCallerLineNumber = null)
        {
            IDictionary<string, string> properties = new Dictionary<string, string>();

            if(parentCallerFilePath.IsNotEmpty())
                properties.TryAdd("parentCallerFilePath", parentCallerFilePath);

            if (parentCallerMemberName.IsNotEmpty())
                properties.TryAdd("parentCallerMemberName", parentCallerMemberName);

            if (parentCallerLineNumber.HasValue)
                properties.TryAdd("parentCallerLineNumber", parentCallerLineNumber.Value.ToString());

            properties.TryAdd("User", App.User?.ToString());

            if (App.User != null)
            {
                properties.TryAdd("Mobile", App.User.Mobile?.ToString());
                properties.TryAdd("UserID", App.User.UserID.ToString());
                properties.TryAdd("ProviderUserID", App.User.ProviderUserID?.ToString());
            }

            return properties;
        }

        /// <summary>
        /// Returns true only when the server sends back a user. That user becomes App.User and goes
        /// through the full SaveUser path. A null reply logs the request, its JSON and the elapsed
        /// time, then returns false.
        /// </summary>
        public async Task<bool> Login(TenantAppLoginRequest loginRequest)
        {
            var result = false;

            try
            {
                var duration = DurationLoggerService.StartNew(nameof(Login));
                string data = JsonConvert.SerializeObject(loginRequest);
                UserModel user = await RemoteDataService.Instance.HttpPost<UserModel>
                    ("api/Account/Login", data);

                duration.Stop();
                if (user == null)
                {
                    var properties = new Dictionary<string, string>
                    {
                        { nameof(loginRequest), loginRequest.ToString() },
                        { nameof(data), data },
                        { nameof(duration), duration.GetDuration() }
                    };

                    LoggerService.TrackError(new ArgumentNullException(nameof(user)), properties);
                    return result;
                }

                App.User = user;
                await SaveUser();
                result = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }


            return result;
        }

        /// <summary>
        /// Does nothing if the user declines the prompt or the single sign-on setting is unknown
        /// (null). Enabled sign-on leads to the login page; otherwise the profile page opens.
        /// </summary>
        public async Task CreateAccount(bool confirm = true)
        {
            try
            {
                if (confirm && 
                    !await DialogService.DisplayConfirm("Create account",
                "Please create your account to unlock this feature.", "Create account", "Cancel"))
                    return;

				bool? isSingleSignOnEnabled = await SettingService.Instance.GetIsSingleSignOnEnabled();

				if (isSingleSignOnEnabled == null) return;

				if ((bool)isSingleSignOnEnabled)
				{
					await NavigationService.NavigateToLoginPage();
					return;
                }

                await NavigationService.NavigateTo(new ProfilePage());
			}
			catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task InitialiseUser()
        {
            try
            {
                // Loads the stored user before refreshing the token; an invalid stored user clears
                // all user data instead of reloading from the server.
                App.User = await GetUser();
                await RemoteDataService.Instance.RefreshToken();

                if(App.User.IsInvalid())
                {
                    await ResetUserData();
                    return;
                }

                await ReloadUser();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// The public and private wrappers below differ only in the key, which selects the
        /// current-user slot or the biometric-login slot.
        /// </summary>
        public Task<UserModel> GetUser()
        {
            return GetUser(keyUserModel);
        }

        public Task<UserModel> GetUserForLoginWithBiometrics()
        {
            return GetUser(keyUserForLoginWithBiometrics);
        }

        Task SaveUser(UserModel user)
        {
            return SaveUser(keyUserModel, user);
        }

        Task SaveUserForLoginWithBiometrics(UserModel user)
        {
            return SaveUser(keyUserForLoginWithBiometrics, user);
        }

        Task DeleteUser()
        {
            return DeleteUser(keyUserModel);
        }

        public Task DeleteUserForLoginWithBiometrics()
        {
            return DeleteUser(keyUserForLoginWithBiometrics);
        }

        #endregion

        #region - Private Methods -

        /// <summary>
        /// Each read also sets the logger's user id from what was loaded. An exception gives null.
        /// </summary>
        async Task<UserModel> GetUser(string key)
        {
            try
            { 
                var user = await LocalDataService.Instance.Get<UserModel>(key);
                LoggerService.SetUserId(user);
                return user; 
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            
            return null;
        }

        /// <summary>
        /// Each write also updates the logger's user id; failures are logged and not rethrown.
        /// </summary>
        async Task SaveUser(string key, UserModel user)
        {
            try
            {
                await LocalDataService.Instance.Save(key, user);
                LoggerService.SetUserId(user);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Removes only the entry under the given key; the other slot is left untouched.
        /// </summary>
        async Task DeleteUser(string key)
        {
            try
            {
                await LocalDataService.Instance.Remove<UserModel>(key);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        #endregion
    }
}
