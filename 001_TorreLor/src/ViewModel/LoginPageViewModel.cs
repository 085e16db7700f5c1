/*
 * Drives the login screen. It picks which welcome panel to show from the stored country and the
 * biometric-login state, runs the login, sign-up, guest, country and legal-page commands, and
 * validates mobile numbers for the verification flow. InitializeAsync loads the biometric state
 * once, and LoginWithBiometrics and the stored country then feed ActiveWelcomeTab. The constructor
 * guesses the device region and fills SelectedCountry. UpdateFlagAndMobile parses that text back
 * into the region code that IsValidNumber uses, and IsValidNumber stores the parsed number that
 * FormatMobile and FormatE164 print, so those calls must run in that order.
 * AssignIdentityUserDetails merges identity-provider data, such as that read from Facebook, into
 * App.User and may also upload a profile picture.
 */
using FFImageLoading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View;
using TorreLor.View.Login;
using TorreLor.View.Profile;
using PhoneNumbers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using TorreLor.Helpers;
using static Plugin.FacebookClient.CrossFacebookClient;



namespace TorreLor.ViewModel
{
    public class LoginPageViewModel : BaseViewModel
    {

        #region Data Variables
        /// <summary>
        /// Callback from the page that clears the entry form; it is invoked after switching to the
        /// mobile-entry tab, both on login and on resend.
        /// </summary>
        private readonly Action resetForm;
        /// <summary>
        /// Shared libphonenumber instance used for example numbers, calling codes, parsing and
        /// formatting.
        /// </summary>
        private PhoneNumberUtil phoneNumberUtil = PhoneNumberUtil.GetInstance();
        /// <summary>
        /// Set only when a run of InitializeAsync completes without throwing, so a failed attempt
        /// is retried on the next call.
        /// </summary>
        bool initialized = false;
        public IAppleSignInService AppleSignInService;
        /// <summary>
        /// False when no Apple sign-in service is registered with the dependency service.
        /// </summary>
        public bool IsAppleSignInAvailable => AppleSignInService?.IsAvailable ?? false;
        public bool IsNewZealand => PreferencesService.Country == Country.NewZealand;

        bool validatingCode = false;
        public bool ValidatingCode
        {
            get => validatingCode;
            set
            {
                validatingCode = value;
                NotifyPropertyChanged(nameof(ValidatingCode));
            }
        }
        bool requestingCode = false;
        public bool RequestingCode
        {
            get => requestingCode;
            set
            {
                requestingCode = value;
                NotifyPropertyChanged(nameof(RequestingCode));
            }
        }
        /// <summary>
        /// Only Australia and Scotland count as selected; any other stored value, New Zealand
        /// included, makes ActiveWelcomeTab show the country picker.
        /// </summary>
        public bool CountrySelected => PreferencesService.Country == Country.Australia || PreferencesService.Country == Country.Scotland;
        public string SelectedCountry { get => GetValue<string>(); set => SetValue(value); }
        public LoginTab ActiveTab { get => GetValue<LoginTab>(); set => SetValue(value); }
        /// <summary>
        /// The checks run in order, so the country picker wins over everything else. Example: with
        /// Australia stored, a null LoginWithBiometrics gives None, true gives Biometrics and false
        /// gives SignUp.
        /// </summary>
        public LoginWelcomeTab ActiveWelcomeTab
        {
            get
            {
                if (!CountrySelected)
                    return LoginWelcomeTab.SelectCountry;

                if (!LoginWithBiometrics.HasValue)
                    return LoginWelcomeTab.None;

                return LoginWithBiometrics.Value ? LoginWelcomeTab.Biometrics : LoginWelcomeTab.SignUp;
            }
        }
        public string CountryName { get => GetCountryName(); }
        /// <summary>
        /// Text meant to follow a phrase in the UI; Scotland maps to "in UK", and any country
        /// without a case yields an empty string.
        /// </summary>
        string GetCountryName()
        {
            switch (PreferencesService.Country)
            {
                case Country.Australia:
                    return "in Australia";
                case Country.Scotland:
                    return "in UK";
                case Country.NewZealand:
                    return "in New Zealand";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Built anew on every read. Each dictionary entry is keyed by English name with the ISO
        /// region code as its value, and it becomes text made of a flag, the name and a calling
        /// code such as "(+61)".
        /// </summary>
        public List<string> CountryList => Globals.IsoCountryCode.Select(c => CountryNameAndDetails(c.Value, c.Key)).ToList();

        string emojiFlag;
        public string EmojiFlag
        {
            get => emojiFlag;
            set
            {
                emojiFlag = value;
                NotifyPropertyChanged(nameof(EmojiFlag));
            }
        }
        string exNumber = "";
        public string ExNumber
        {
            get => exNumber;
            set
            {
                exNumber = value;
                NotifyPropertyChanged(nameof(ExNumber));
            }
        }
        int callingCode;
        public int CallingCode
        {
            get => callingCode;
            set
            {
                callingCode = value;
                NotifyPropertyChanged(nameof(CallingCode));
            }
        }
        /// <summary>
        /// Example: version 2.1 with build 57 gives "2.1 (57)".
        /// </summary>
        public string VersionName => VersionTracking.CurrentVersion + " (" + VersionTracking.CurrentBuild + ")";

        /// <summary>
        /// Set as a side effect of IsValidNumber and read by FormatMobile and FormatE164.
        /// </summary>
        PhoneNumber phoneNumber;
        /// <summary>
        /// Two-letter region code cut from SelectedCountry by GetExampleNumber; IsValidNumber
        /// parses input against it, and UpdateFlagAndMobile derives the calling code and flag from
        /// it.
        /// </summary>
        string isoCountryCode;

        /// <summary>
        /// Stays null until LoadLoginWithBiometrics finishes, which keeps ActiveWelcomeTab at None
        /// in the meantime.
        /// </summary>
        bool? loginWithBiometrics = null;
        public bool? LoginWithBiometrics
        {
            get => loginWithBiometrics;
            private set
            {
                // Skips notifications when the value is unchanged; otherwise ActiveWelcomeTab is
                // raised as well, because it is computed from this value.
                if (loginWithBiometrics == value)
                    return;

                loginWithBiometrics = value;
                NotifyPropertyChanged(nameof(LoginWithBiometrics));
                NotifyPropertyChanged(nameof(ActiveWelcomeTab));
            }
        }
        /// <summary>
        /// The user's choice on enabling biometric login; OnValidCode writes it to
        /// PreferencesService when the login finishes with completed preferences.
        /// </summary>
        TriState useBiometrics = TriState.Yes;
        public TriState UseBiometrics
        {
            get => useBiometrics;
            set
            {
                useBiometrics = value;
                NotifyPropertyChanged(nameof(UseBiometrics));
            }
        }

        bool isBiometricsAvailable = false;
        public bool IsBiometricsAvailable
        {
            get => isBiometricsAvailable;
            set
            {
                isBiometricsAvailable = value;
                NotifyPropertyChanged(nameof(IsBiometricsAvailable));
            }
        }

        public bool IsNavigating { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsResendCodeEnabled { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsRequestCodeEnabled { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsValidateCodeEnabled { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsVerificationCodeEnabled { get => GetValue<bool>(); set => SetValue(value); }
        /// <summary>
        /// Every change re-evaluates IsValidateCodeEnabled through OnVerificationCodeChanged.
        /// </summary>
        public string VerificationCode { get => GetValue<string>(); set => SetValue(value, OnVerificationCodeChanged); }
        #endregion

        #region Command Properties
        public Command UseBiometricsCommand { get; }
        public Command LoginWithBiometricsCommand { get; }
        public Command ChangeLoginMethodCommand { get; }
        public Command ContinueWithoutLoginCommand { get; }
        public Command ChangeCountryCommand { get; }
        public Command LoginCommand { get; }
        public Command CreateAccountCommand { get; }
        public Command<TorreLor.Model.Country> SelectCountryCommand { get; }
        public Command TermsCommand { get; }
        public Command PrivacyCommand { get; }
        public Command ResendCodeCommand { get; }
        #endregion

        #region Constructor
        /// <summary>
        /// Turns the resend and code-entry flags on and registers the commands; GetIsoCountryCode
        /// runs last to choose the initial SelectedCountry.
        /// </summary>
        public LoginPageViewModel(Action resetForm)
        {
            IsResendCodeEnabled = true;
            IsVerificationCodeEnabled = true;
            this.resetForm = resetForm;
            AppleSignInService = DependencyService.Get<IAppleSignInService>();

            UseBiometricsCommand = new Command(ExecuteUseBiometricsCommand);
            LoginWithBiometricsCommand = new Command(ExecuteLoginWithBiometricsCommand);
            ChangeLoginMethodCommand = new Command(ExecuteChangeLoginMethodCommand);
            ContinueWithoutLoginCommand = new Command(ExecuteContinueWithoutLoginCommand);
            ChangeCountryCommand = new Command(ExecuteChangeCountryCommand);
            LoginCommand = new Command(ExecuteLoginCommand);
            CreateAccountCommand = new Command(ExecuteCreateAccountCommand);
            SelectCountryCommand = new Command<Country>(ExecuteSelectCountryCommand);
            TermsCommand = new Command(ExecuteTermsCommand);
            PrivacyCommand = new Command(ExecutePrivacyCommand);
            ResendCodeCommand = new Command(ExecuteResendCodeCommand);


            GetIsoCountryCode();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Once a run has succeeded, later calls return at once without repeating the availability
        /// check and the stored-user lookup.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (initialized)
                return;

            try
            {
                await LoadLoginWithBiometrics();
                initialized = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        #endregion

        #region Private Methods

        #region Commands

        #region UseBiometrics
        private void ExecuteUseBiometricsCommand()
        {
            try
            {
                // Anything other than Yes, including any third TriState value, becomes Yes.
                UseBiometrics = UseBiometrics == TriState.Yes ? TriState.No : TriState.Yes;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        #endregion UseBiometrics

        #region LoginWithBiometrics

        /// <summary>
        /// Biometric login is offered only when the preference is on, the sensor reports Available,
        /// the current user is not a guest, and a stored user for biometric login can be read. The
        /// stored-user read is skipped when any earlier check fails. Any exception leaves both
        /// flags false, so the sign-up panel shows.
        /// </summary>
        private async Task LoadLoginWithBiometrics()
        {
            try
            {
                
                IsBiometricsAvailable = (await CrossFingerprint.Current.GetAvailabilityAsync(false)) == FingerprintAvailability.Available;
                var loginWithBiometrics = PreferencesService.UseBiometrics && IsBiometricsAvailable && App.User.IsNotGuestUser();

                if (loginWithBiometrics)
                    loginWithBiometrics = await UserForLoginWithBiometricsExists();

                LoginWithBiometrics = loginWithBiometrics;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
                IsBiometricsAvailable = false;
                LoginWithBiometrics = false;
            }
        }

        private void ExecuteChangeCountryCommand()
        {
            try
            {
                // Storing Country.None makes CountrySelected false, so the welcome area goes back
                // to the country picker.
                SetSelectedCountry(Country.None);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// IsNavigating stops a second tap from starting another run while this async void handler
        /// is awaiting; finally clears it on every path, including the early returns.
        /// </summary>
        private async void ExecuteLoginCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                var enabled = await SettingService.Instance.GetIsSingleSignOnEnabled();
                // A null result means the setting could not be determined, and the command then
                // changes nothing visible.
                if (enabled == null)
                    return;

                // With single sign-on on, the sign-on page opens (true here, false from
                // CreateAccount) and the mobile-entry tab is not shown.
                if (enabled.Value)
                {
                    await NavigationService.NavigateTo(new SingleSignOnPage(true));
                    return;
                }

                ActiveTab = LoginTab.EnterMobile;

                resetForm.Invoke();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Uses the same guard and single sign-on check as login; without single sign-on it opens
        /// the profile page so an account can be created.
        /// </summary>
        private async void ExecuteCreateAccountCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                var enabled = await SettingService.Instance.GetIsSingleSignOnEnabled();
                if (enabled == null)
                    return;

                if (enabled.Value)
                {
                    await NavigationService.NavigateTo(new SingleSignOnPage(false));
                    return;
                }

                await NavigationService.NavigateTo(new ProfilePage());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        private async void ExecuteLoginWithBiometricsCommand()
        {
            try
            {
                var request = new AuthenticationRequestConfiguration("Login with Biometrics", "Login with Biometrics");

                var result = await CrossFingerprint.Current.AuthenticateAsync(request);
                // Only TooManyAttempts shows an alert; cancellations and other failures are logged
                // and end silently.
                if (!result.Authenticated)
                {
                    if (result.Status == FingerprintAuthenticationResultStatus.TooManyAttempts)
                    {
                        LoggerService.TrackEvent("Login with Biometrics too many attempts");
                        await DialogService.DisplayAlert("Error", "Login with Biometrics failed. Too many failed attempts.", "Ok");
                    }
                    else
                    {
                        LoggerService.TrackEvent("Login with Biometrics not authenticated");
                    }
                    return;
                }

                // The stored user becomes App.User and is saved before navigating, so the list
                // page opens with that session.
                var user = await App.UserService.GetUserForLoginWithBiometrics();
                if (user == null)
                {
                    LoggerService.TrackEvent("Login with Biometrics failed");
                    await DialogService.DisplayAlert("Error", "Login with Biometrics failed. Please change sign-in Options.", "Ok");
                    return;
                }

                LoggerService.TrackEvent("Login with Biometrics authenticated");

                App.User = user;

                await App.UserService.SaveUser();

                await NavigationService.NavigateToPropertyListPage();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private void ExecuteChangeLoginMethodCommand()
        {
            try
            {
                // Setting false makes ActiveWelcomeTab show SignUp when a country is selected; the
                // keyboard call is skipped when no dismiss service is registered.
                LoginWithBiometrics = false;
                ActiveTab = LoginTab.Welcome;
                DependencyService.Get<IDismissKeyboardService>()?.DismissKeyboard();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Json.NET serializes the byte array as a base64 JSON string, which is posted as the body.
        /// The reply is a JSON string. An empty body or the literal null returns null, and a value
        /// that is not an absolute URI returns null without touching the user. Only a valid URI is
        /// stored in App.User and saved. A missing or errored response also returns null.
        /// </summary>
        public async Task<Uri> SaveProfileImage(byte[] imageData)
        {
            var encodedImage = JsonConvert.SerializeObject(imageData);

            var result = await RemoteDataService.Instance.HttpPost("api/User/SaveProfileImage", encodedImage);
            if (result != null && !result.Error)
            {
                if (string.IsNullOrEmpty(result.Value) || result.Value == "null")
                    return null;

                var decodedString = JsonConvert.DeserializeObject<string>(result.Value);

                Uri.TryCreate(decodedString, UriKind.Absolute, out Uri imageURI);

                if (imageURI != null)
                {
                    App.User.ProfileImageURL = decodedString;
                    await App.UserService.SaveUser();
                }
                return imageURI;
            }
            return null;
        }
        #endregion LoginWithBiometrics

        #region VerifyMobile
        public void UpdateFlagAndMobile()
        {
            try
            {
                // GetExampleNumber runs first because it sets isoCountryCode, which the calling
                // code and flag below read.
                ExNumber = GetExampleNumber();
                if (isoCountryCode != null)
                {
                    CallingCode = phoneNumberUtil.GetCountryCodeForRegion(isoCountryCode);
                    EmojiFlag = ISORegionNameToFlagEmoji(isoCountryCode);
                }
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError(nameof(LoginPageViewModel), nameof(UpdateFlagAndMobile), ex);
            }
        }

        /// <summary>
        /// Cuts the English name out of SelectedCountry, taking the text between the first space
        /// and the last "(". Example: for a flag, a space and "Australia (+61)", the flag takes
        /// four UTF-16 units, so left is 5. The "(" sits at index 15, so length is 15 - 1 - 5 = 9,
        /// which gives "Australia" and maps to "AU". The method returns that region's example
        /// mobile number in national format.
        /// </summary>
        public string GetExampleNumber()
        {
            var left = SelectedCountry.IndexOf(' ') + 1;
            var length = SelectedCountry.LastIndexOf('(') - 1 - left;
            string country = SelectedCountry.Substring(left, length);
            isoCountryCode = Globals.IsoCountryCode[country];
            var np = phoneNumberUtil.GetExampleNumberForType(isoCountryCode, PhoneNumberType.MOBILE);
            return phoneNumberUtil.Format(np, PhoneNumberFormat.NATIONAL);
        }
        /// <summary>
        /// Shifts each letter into the Unicode regional indicator range. 'A' (0x41) plus 0x1F1A5 is
        /// 0x1F1E6, so "AU" becomes two regional indicator symbols, which platforms draw as a flag.
        /// The input must be in upper case, which GetIsoCountryCode ensures.
        /// </summary>
        public string ISORegionNameToFlagEmoji(string regionCode)
        {
            return string.Concat(regionCode.Select(c => char.ConvertFromUtf32(c + 0x1F1A5)));
        }
        /// <summary>
        /// Produces the list text that GetExampleNumber later parses, so changing this layout (the
        /// space after the flag, the " (+" before the code) breaks that parsing.
        /// </summary>
        public string CountryNameAndDetails(string regionCode, string englishName)
        {
            var symbol = ISORegionNameToFlagEmoji(regionCode);
            int countryCode = phoneNumberUtil.GetCountryCodeForRegion(regionCode);
            return symbol + " " + englishName + " (+" + countryCode.ToString() + ")";
        }
        /// <summary>
        /// Meaningful only after IsValidNumber has parsed a number; before that, phoneNumber is
        /// null or holds an earlier input.
        /// </summary>
        public string FormatMobile()
        {
            return phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.NATIONAL);
        }
        public string FormatE164()
        {
            return phoneNumberUtil.Format(phoneNumber, PhoneNumberFormat.E164);
        }
        /// <summary>
        /// Parses with isoCountryCode as the default region, so numbers without a leading + are
        /// read as local to the selected country. The parse is kept in phoneNumber even when the
        /// result is false; parse failures from mistyped input simply return false.
        /// </summary>
        public bool IsValidNumber(string number)
        {
            try
            {
                phoneNumber = phoneNumberUtil.Parse(number, isoCountryCode);
                var numberType = phoneNumberUtil.GetNumberType(phoneNumber);
                var isValidType = numberType == PhoneNumberType.MOBILE || numberType == PhoneNumberType.FIXED_LINE_OR_MOBILE;

                // For Australia, a number whose type cannot be determined is still accepted when
                // its length is possible for a mobile. Other regions need a mobile or
                // fixed-line-or-mobile type that also passes full validation.
                if (isoCountryCode == "AU")
                {
                    if (isValidType)
                        return phoneNumberUtil.IsValidNumber(phoneNumber);

                    if (numberType == PhoneNumberType.UNKNOWN)
                        return phoneNumberUtil.IsPossibleNumberForType(phoneNumber, PhoneNumberType.MOBILE);

                    return false;
                }

                return isValidType && phoneNumberUtil.IsValidNumber(phoneNumber);
            }
            catch (NumberParseException)
            {
                //Too many users where typing a wrong number and causing crashes in live app.
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError(nameof(LoginPageViewModel), nameof(IsValidNumber), ex);
            }
            return false;
        }
        #endregion VerifyMobile

        #region TryLoginResult
        /// <summary>
        /// Any exception counts as no stored user, so biometric login is then not offered.
        /// </summary>
        private async Task<bool> UserForLoginWithBiometricsExists()
        {
            try
            {
                var user = await App.UserService.GetUserForLoginWithBiometrics();

                return user != null;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Turns off biometric login and deletes its stored user, then replaces App.User with a new
        /// guest, saves it and opens preferences.
        /// </summary>
        private async void ExecuteContinueWithoutLoginCommand()
        {
            try
            {
                await DisableLoginWithBiometrics();

                App.User = CreateGuestUser();

                await App.UserService.SaveUser();

                await NavigationService.NavigateToPreferencesPage(false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, so continuing as a guest goes on even if the stored
        /// user cannot be deleted.
        /// </summary>
        private async Task DisableLoginWithBiometrics()
        {
            try
            {
                PreferencesService.UseBiometrics = false;
                LoggerService.TrackEventUseBiometrics();

                await App.UserService.DeleteUserForLoginWithBiometrics();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// A local user with ID 0, fresh random user and token GUIDs, and a token expiry three
        /// months after the current UTC time.
        /// </summary>
        private UserModel CreateGuestUser()
        {
            return new UserModel
            {
                ID = 0,
                UserID = Guid.NewGuid(),
                Token = Guid.NewGuid(),
                TokenExpiryUTC = DateTime.UtcNow.AddMonths(3),
            };
        }
        #endregion TryLoginResult

        #region SelectCountry
        /// <summary>
        /// Values other than Australia and Scotland are ignored, which matches what CountrySelected
        /// accepts.
        /// </summary>
        private void ExecuteSelectCountryCommand(Country country)
        {
            if (IsNavigating)
                return;

            IsNavigating = true;

            try
            {
                if (country != Country.Australia && country != Country.Scotland)
                    return;

                SetSelectedCountry(country);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// The country is stored first. DisposeObject is then called on the tip, setting and
        /// property services, and CountryName and ActiveWelcomeTab are raised, so anything reading
        /// them afterwards sees the new country.
        /// </summary>
        private void SetSelectedCountry(Country country)
        {
            PreferencesService.Country = country;
            TipService.DisposeObject();
            SettingService.DisposeObject();
            PropertyService.DisposeObject();
            NotifyPropertyChanged(nameof(CountryName));
            NotifyPropertyChanged(nameof(ActiveWelcomeTab));
        }

        /// <summary>
        /// The local variable here shadows the field, so the field is set later by GetExampleNumber
        /// from SelectedCountry.
        /// </summary>
        private void GetIsoCountryCode()
        {
            try
            {
                string isoCountryCode = "";
                // iPads and Android tablets get "US"; phones take the code from the phone service.
                if (DeviceInfoService.IsIOS)
                {
                    if (DeviceInfo.Model.ToString().Contains("iPad"))
                    {
                        isoCountryCode = "US";
                    }
                    else
                    {
                        isoCountryCode = DependencyService.Get<IPhoneService>().ICC;
                    }
                }
                else if (DeviceInfoService.IsAndroid)
                {
                    if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                    {
                        isoCountryCode = "US";
                    }
                    else
                    {
                        isoCountryCode = DependencyService.Get<IPhoneService>().ICC;
                    }
                }
				// Local and Test API builds always use "AU", overriding the device value.
				if (Globals.APIType == APIType.Local || Globals.APIType == APIType.Test)
				{
					isoCountryCode = "AU";
				}

                // An empty or null value, or one longer than two characters, falls back to the
                // culture's country code, and to "US" when that is empty too.
                if (isoCountryCode == null || string.IsNullOrEmpty(isoCountryCode) || isoCountryCode.Length > 2)
                {
                    if (!string.IsNullOrEmpty(Culture.CountryCode))
                    {
                        isoCountryCode = Culture.CountryCode;
                    }
                    else
                    {
                        isoCountryCode = "US";
                    }
                }
                
                isoCountryCode = isoCountryCode.ToUpper();

                // Reverse lookup from ISO code to English name; an unknown code gives a null name,
                // which string concatenation treats as empty.
                var country = Globals.IsoCountryCode.FirstOrDefault(c => c.Value == isoCountryCode).Key;
                SelectedCountry = CountryNameAndDetails(isoCountryCode, country);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Only a user with completed preferences and at least one suburb has the biometric choice
        /// saved and goes through NavigateForSuccessfulLogin; anyone else is sent to the
        /// preferences page.
        /// </summary>
        public async Task OnValidCode()
        {
            try
            {
                if (App.User.Preferences.Initialized == InitializedState.Completed && !App.User.Preferences.Suburbs.IsEmpty())
                {
                    PreferencesService.UseBiometrics = UseBiometrics == TriState.Yes;
                    LoggerService.TrackEventUseBiometrics();
                    // Opens the list and replays a link that arrived before login.
                    await NavigateForSuccessfulLogin();
                }
                else
                {
                    await NavigationService.NavigateToPreferencesPage(false);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// The stored link is replayed after navigation and then cleared, so a later login does not
        /// replay it; IsLoginPath is reset on every call.
        /// </summary>
        public async Task NavigateForSuccessfulLogin()
        {
            if (App.User.Preferences.Initialized == InitializedState.Completed)
                await NavigationService.NavigateToPropertyListPage();
            else
                await NavigationService.NavigateToPreferencesPage(false);

            if (AppLinkService.Instance.ApplinkUri != null)
            {
                AppLinkService.Instance.AppLinkRequestReceived(AppLinkService.Instance.ApplinkUri);
                AppLinkService.Instance.ApplinkUri = null;
            }
            AppLinkService.Instance.IsLoginPath = false;
        }

        /// <summary>
        /// Fields already set on App.User are kept, and only a blank first name, last name or email
        /// is filled from the provider. If the provider's first or last name is null, Trim throws,
        /// the remaining assignments are skipped and the error is logged.
        /// </summary>
        public async Task AssignIdentityUserDetails(IdentityProviderUserModel identityUser)
        {
            try
            {
                App.User.IdentityProviderType = identityUser.ProviderType;
				App.User.ProviderUserID = identityUser.ID;
                if (string.IsNullOrWhiteSpace(App.User.FirstName))
                {
                    App.User.FirstName = identityUser.FirstName.Trim();
                }

                if (string.IsNullOrWhiteSpace(App.User.LastName))
                {
                    App.User.LastName = identityUser.LastName.Trim();
                }

                if (string.IsNullOrWhiteSpace(App.User.Email))
                {
                    App.User.Email = identityUser.Email;
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            // The picture is fetched only while the user still has the default "user_profile.png".
            // The image cache is cleared before SaveProfileImage uploads the bytes. Download or
            // upload failures are logged, and the user is saved either way.
            if (App.User.ProfileImageURL == "user_profile.png" && identityUser.Picture != null)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        using (Stream stream = await client.GetStreamAsync(identityUser.Picture.ToString()))
                        {
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                stream.CopyTo(memoryStream);
                                var imageData = memoryStream.ToArray();

                                await ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.All);

                                await SaveProfileImage(imageData);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.TrackError(ex);
                }
            }

            await UserService.Instance.SaveUser();
        }

        /// <summary>
        /// Requests the listed profile fields through the Facebook client. Returns null when no
        /// data came back; a missing "id" makes ToString throw, which is logged and also ends with
        /// null. The other fields are optional, and the picture URL is read from the nested
        /// picture, data and url objects.
        /// </summary>
        public async Task<IdentityProviderUserModel> GetUserDataFromFacebook()
        {
            IdentityProviderUserModel user = null;

            try
            {
                var r = await Current.RequestUserDataAsync(new string[]
                {
                    "id",
                    "email",
                    "name",
                    "first_name",
                    "last_name",
                    "picture"
                });

                if (r.Data == null)
                    return user;

                JObject userData = JObject.Parse(r.Data);

                user = new IdentityProviderUserModel
                {
                    ID = userData["id"].ToString(),
                    ProviderType = IdentityProviderType.Facebook,
                };
                if (userData.ContainsKey("email"))
                {
                    user.Email = userData["email"].ToString();
                }

                if (userData.ContainsKey("name"))
                {
                    user.Name = userData["name"].ToString();
                }

                if (userData.ContainsKey("first_name"))
                {
                    user.FirstName = userData["first_name"].ToString();
                }

                if (userData.ContainsKey("last_name"))
                {
                    user.LastName = userData["last_name"].ToString();
                }

                if (userData.ContainsKey("picture"))
                {
                    JObject preData = JObject.Parse(userData["picture"].ToString());
                    if (preData.ContainsKey("data"))
                    {
                        JObject data = JObject.Parse(preData["data"].ToString());
                        if (data.ContainsKey("url"))
                        {
                            user.Picture = data["url"].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return user;
        }

        /// <summary>
        /// Uses the same IsNavigating guard as the other page commands, so a double tap opens only
        /// one legal page.
        /// </summary>
        private async void ExecuteTermsCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await NavigationService.NavigateTo(new LegalPage(LegalType.Terms));
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        private async void ExecutePrivacyCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                await NavigationService.NavigateTo(new LegalPage(LegalType.Privacy));
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }

        /// <summary>
        /// Does not request a code itself; it goes back to the mobile-entry tab and clears the form
        /// so the user submits the number again.
        /// </summary>
        private void ExecuteResendCodeCommand()
        {
            if (IsNavigating)
                return;

            IsNavigating = true;
            try
            {
                ActiveTab = LoginTab.EnterMobile;
                resetForm.Invoke();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsNavigating = false;
            }
        }
        #endregion
        #endregion
        #endregion SelectCountry

        #region Methods
        /// <summary>
        /// Validation is enabled only when the code has exactly four characters.
        /// </summary>
        private void OnVerificationCodeChanged() => IsValidateCodeEnabled = VerificationCode.Length == 4;
        #endregion
    }
}
