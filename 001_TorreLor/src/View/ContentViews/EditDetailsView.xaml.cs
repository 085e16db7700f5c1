/*
 * Code-behind for a profile-editing view. It lets the user set a profile photo and verify a mobile
 * number in steps. The bound view model `vm` holds the state, and its `ActiveTab` picks the
 * current step (`EnterMobile`, `EnterCode` or `ConfirmDetails`). `ResetForm` re-enables the
 * controls for whichever tab is active. A photo goes through an action sheet to capture or pick,
 * is copied to the cache directory, downsampled to a 200-pixel-wide PNG, saved through
 * `vm.SaveProfileImage` and shown through `vm.SetProfileImageAsync`. A mobile number is validated
 * as typed, a code is sent to its E.164 form, and the four-character code is checked against an
 * endpoint chosen by whether the user is a guest or new.
 */
using FFImageLoading;
using TorreLor.CustomRenderers;
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.ContentViews;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Xamarin.Forms;

namespace TorreLor.View.ContentViews
{
    public partial class EditDetailsView
    {
        /// <summary>
        /// Created at field initialization so it exists before the constructor binds it; the public
        /// getters and setters below all forward to this instance.
        /// </summary>
        EditDetailsViewViewModel vm = new EditDetailsViewViewModel();
        public event EventHandler DetailsSaved;


        public EditDetailsView()
        {
            // Setting the context before `InitializeComponent` means the bindings that
            // `InitializeComponent` creates attach to `vm` straight away.
            BindingContext = vm;
            InitializeComponent();
            // Named elements such as `eFirstName` exist only after `InitializeComponent`, so
            // keyboard setup has to come after it.
            eFirstName.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);
            eLastName.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence);

            AddGestures();
            // Preselects the country picker. The method catches and logs its own exceptions, so a
            // failure here does not stop the view from being built.
            GetIsoCountryCode();
        }

        CancellationTokenSource tokenSource = new CancellationTokenSource();

        public void UpdateUserDetails() => vm.UpdateUserDetails();
        public void SetOnUserInformationChange(Action onUserInformationChange) => vm.OnUserInformationChange = onUserInformationChange;
        public void SetOnEditDetailsTabChange(Action onEditDetailsTabChange) => vm.OnEditDetailsTabChange = onEditDetailsTabChange;
        public bool HasMandatoryFields() => vm.HasMandatoryFields;
        public string GetFirstName() => vm.FirstName;
        public EditDetailsTab GetActiveTab() => vm.ActiveTab;
        
        private void AddGestures()
        {
            // Each tap target gets its own `Command` from `ChooseProfilePicture`, but all three
            // open the same action sheet.
            alEditPicture.GestureRecognizers.Add(new TapGestureRecognizer { Command = ChooseProfilePicture() });
            imgCamera.GestureRecognizers.Add(new TapGestureRecognizer { Command = ChooseProfilePicture() });
            imgProfile.GestureRecognizers.Add(new TapGestureRecognizer { Command = ChooseProfilePicture() });

            // `ResetForm` switches on `vm.ActiveTab`, so the tab must be set first for the mobile
            // entry controls to be re-enabled and focused.
            frEditMobile.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => 
                {
                    vm.ActiveTab = EditDetailsTab.EnterMobile;
                    ResetForm();
                })
            });

            frBlankMobile.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.ActiveTab = EditDetailsTab.EnterMobile;
                    ResetForm();
                })
            });

            lblResendCode.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => lblResendCodeClicked())
            });

            // Returns to the confirmation step without calling `ResetForm`, so the mobile and code
            // controls are left as they were.
            slCancelEdit.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.ActiveTab = EditDetailsTab.ConfirmDetails;
                })
            });
        }

        private Command ChooseProfilePicture()
        {
            return new Command(async () =>
            {
                // Only the two labels offered here and the "Not supported" override below match a
                // case; any other result of the sheet falls through the switch and does nothing.
                var action = await DialogService.DisplayActionSheet("Add Profile Picture", new[] { "Take a picture", "Choose a picture" });

                // Runs after the sheet closes and before `TakePicture` or `ChoosePicture` read the
                // `CrossMedia.Current` capability flags.
                await CrossMedia.Current.Initialize();

                // When the permissions plugin is unsupported, the choice is overridden, so either
                // option ends at the not-supported alert.
                if (!CrossPermissions.IsSupported)
                {
                    action = "Not supported";
                }

                switch (action)
                {
                    case "Take a picture":
                        await TakePicture();
                        break;
                    case "Choose a picture":
                        await ChoosePicture();
                        break;
                    case "Not supported":
                        await ShowNotSupported();
                        break;
                }
            });
        }
        
        /// <summary>
        /// Handles a photo returned as raw bytes. It navigates back first, then clears
        /// `vm.IsLoading` and stops if there is no image or the result failed. Otherwise the bytes
        /// go through the same downsample-and-save path as the other photo methods.
        /// </summary>
        private async void CameraPage_OnPhotoResult(PhotoResultEventArgs result)
        {
            await NavigationService.NavigateBack(true);

            if (result?.Image == null || !result.Success)
            {
                vm.IsLoading = false;
                return;
            }

            // `LoadStream` takes a stream factory, so the byte array is wrapped in a
            // `MemoryStream` and `Task.FromResult`. `DownSample(200, 0, false)` targets 200 pixels
            // wide with proportional height and no upscaling.
            using var profileStream = await ImageService.Instance
                .LoadStream(async c => await Task.FromResult(new MemoryStream(result.Image)))
                .DownSample(200, 0, false)
                .AsPNGStreamAsync();

            using var memoryStream = new MemoryStream();
            // Copying into a `MemoryStream` turns the PNG stream into the byte array that
            // `SaveProfileImage` takes. The returned URI is handed to `SetProfileImageAsync`,
            // which is not awaited here.
            profileStream.CopyTo(memoryStream);
            var d = memoryStream.ToArray();
            var uri = await vm.SaveProfileImage(d);
            vm.SetProfileImageAsync(uri);
        }

        private async Task TakePicture()
        {
            // These `CrossMedia` flags are read after `Initialize` has run in
            // `ChooseProfilePicture`.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await ShowNotSupported();
                return;
            }

            try
            {
                string profileUrl = string.Empty;

                // iOS captures through `Plugin.Media` after an explicit camera permission check.
                // Other platforms capture through `Xamarin.Essentials` `MediaPicker` and copy the
                // result to the cache.
                if (DeviceInfoService.IsIOS)
                {
                    // `CheckPermission` already shows its own failure alert, so this returns
                    // silently unless the status is `Granted`.
                    if (await CheckPermission(Permission.Camera) != PermissionStatus.Granted)
                        return;

                    // The name carries a timestamp to the second (`yyyyMMddHHmmss`, 14 digits),
                    // and `PhotoSize.Small` shrinks the capture before the later downsample.
                    var mediaOptions = new StoreCameraMediaOptions
                    {
                        Directory = "TenantApp",
                        Name = "profile_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg",
                        PhotoSize = PhotoSize.Small
                    };

                    var profile = await CrossMedia.Current.TakePhotoAsync(mediaOptions);

                    // `TakePhotoAsync` gives null when the user cancels the camera, so nothing is
                    // saved.
                    if (profile == null)
                        return;

                    profileUrl = profile.Path;
                }
                else
                {
                    // `MediaPicker` returns null on cancel. The photo is copied to a path in
                    // `FileSystem.CacheDirectory` because the downsample step below loads from a
                    // file path.
                    var photo = await MediaPicker.CapturePhotoAsync();

                    if (photo == null)
                        return;

                    var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);

                    // The nested `using` blocks close both streams before the copied file is read
                    // by `LoadFile`.
                    using (var stream = await photo.OpenReadAsync())
                    using (var newStream = File.OpenWrite(newFile))
                        await stream.CopyToAsync(newStream);

                    profileUrl = newFile;
                }

                // With width 200 and height 0, the height scales with the aspect ratio, so a
                // 1000x800 photo becomes 200x160.
                var profileStream = await ImageService.Instance
                                            .LoadFile(profileUrl)
                                            .DownSample(200, 0)
                                            .AsPNGStreamAsync();

                using var memoryStream = new MemoryStream();
                profileStream.CopyTo(memoryStream);
                var d = memoryStream.ToArray();
                var uri = await vm.SaveProfileImage(d);
                vm.SetProfileImageAsync(uri);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Same copy-to-cache, downsample and save path as the non-iOS branch of `TakePicture`, but
        /// picking from the library with no permission check first.
        /// </summary>
        private async Task ChoosePicture()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await ShowNotSupported();
                return;
            }

            try
            {
                var file = await MediaPicker.PickPhotoAsync();

                if (file == null)
                    return;

                var newFile = Path.Combine(FileSystem.CacheDirectory, file.FileName);

                using (var stream = await file.OpenReadAsync())
                using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

                var profileStream = await ImageService.Instance
                 .LoadFile(newFile)
                 .DownSample(200, 0)
                 .AsPNGStreamAsync();

                using var memoryStream = new MemoryStream();
                profileStream.CopyTo(memoryStream);
                var d = memoryStream.ToArray();
                var uri = await vm.SaveProfileImage(d);
                vm.SetProfileImageAsync(uri);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task ShowNotSupported() => await DialogService.DisplayAlert("Sorry!", "Looks like this feature isn't supported yet for your device", "OK");

       /// <summary>
       /// Returns the final permission status. It checks first and, if not granted, may show an
       /// Android rationale alert, then requests. If the request result lacks the permission key,
       /// the earlier checked status is kept. Any status still not `Granted` ends with a failure
       /// alert before returning.
       /// </summary>
       [Obsolete]
        private async Task<PermissionStatus> CheckPermission(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                if (DeviceInfoService.IsAndroid)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission))
                    {
                        await DialogService.DisplayAlert("Need " + permission.ToString() + " Access", "TenantApp requires access to your " + permission.ToString() + " to proceed.You can enable this permission in your settings", "OK");
                    }
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);

                if (results.ContainsKey(permission))
                    status = results[permission];
            }

            if (status != PermissionStatus.Granted)
            {
                await DialogService.DisplayAlert(permission.ToString() + " Access Failed", "Can not continue without " + permission.ToString() + " access, please try again.", "OK");
            }

            return status;
        }

        /// <summary>
        /// Writing `Text` back raises this event again. Typing a fifth digit into "1234" gives
        /// "12345", which is cut to "1234" and written back. The repeat event then sees four
        /// characters, enables the button and returns the text unchanged.
        /// </summary>
        public void CodeTextChanged(object sender, TextChangedEventArgs e) => eVerificationCode.Text = FormatCode(eVerificationCode.Text);

        public string FormatCode(string code)
        {
            // Truncating does not touch the button state here; the repeat event raised by writing
            // the shortened text back handles that.
            if (code.Length > 4)
            {
                return code.Remove(4);
            }
            else if (code.Length == 4)
            {
                btnValidateCode.IsEnabled = true;
                btnValidateCode.BackgroundColor = Model.Colors.GetDynamicResource(Model.Colors.Orange, "SecondaryColor");
                eVerificationCode.TextColor = Model.Colors.DarkGrey;
            }
            else
            {
                btnValidateCode.IsEnabled = false;
                btnValidateCode.BackgroundColor = Model.Colors.Grey;
                eVerificationCode.TextColor = Color.Red;
            }

            return code;
        }


        public void MobileTextChanged(object sender, TextChangedEventArgs e)
        {

            // If the old and new text differ only in spaces, the handler returns early. This is
            // the case when the handler writes a spaced format back into `eMobile`, so that write
            // does not re-run validation.
            if (e.OldTextValue?.Replace(" ", "") == e.NewTextValue?.Replace(" ", ""))
                return;

            try
            {
                // Valid numbers are replaced by the view model's formatted text and the request
                // button is enabled in the secondary colour. Invalid ones disable the button and
                // turn the text red.
                if (vm.IsValidNumber(e.NewTextValue))
                {
                    eMobile.Text = vm.FormatMobile();
                    btnRequestCode.IsEnabled = true;
                    btnRequestCode.BackgroundColor = Model.Colors.GetDynamicResource(Model.Colors.Orange, "SecondaryColor");
                    eMobile.TextColor = Model.Colors.DarkGrey;
                }
                else
                {
                    btnRequestCode.IsEnabled = false;
                    btnRequestCode.BackgroundColor = Model.Colors.Grey;
                    eMobile.TextColor = Color.Red;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(EditDetailsView), "MobileTextChanged - " + eMobile.Text, ex);
            }

        }

        /// <summary>
        /// Pressing Return on the mobile entry runs the same checks as tapping the request button.
        /// </summary>
        public void MobileTextCompleted(object sender, EventArgs e) => btnRequestCodeClicked(sender, e);

        public void CodeTextCompleted(object sender, EventArgs e) => btnValidateCodeClicked(sender, e);


        
        /// <summary>
        /// Counts only non-space characters, so "0412 345" has 7 and returns false, while any 10 or
        /// more return true.
        /// </summary>
        private bool CanFormatMobile(string mobile)
        {
            if (mobile.Replace(" ", "").Length < 10)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The regex splits each run of ten digits into 4-3-3 groups, and the result is capped at
        /// 12 characters. "0412345678" becomes "0412 345 678". "04123456789" first becomes "0412
        /// 345 6789" (13 characters) and is cut to "0412 345 678".
        /// </summary>
        public string FormatMobile(string mobile)
        {
            mobile = Regex.Replace(mobile, @"(\d\d\d\d)(\d\d\d)(\d\d\d)", "$1 $2 $3");

            if (mobile.Length > 12)
            {
                mobile = mobile.Remove(12);
            }

            return mobile;
        }


        /// <summary>
        /// Strips spaces only; other separators stay.
        /// </summary>
        public string ParseMobile(string mobile)
        {
            mobile = mobile.Replace(" ", "");

            return mobile;
        }




        public async void btnRequestCodeClicked(object sender, System.EventArgs e)
        {
            // A minimal guard that counts spaces too; real validation happens server side through
            // the status returned below.
            if (eMobile.Text == null || eMobile.Text.Length < 4)
            {
                await ShowAlert("Mobile Required", "Please enter your mobile number");
                return;
            }

            // The version check runs before any request; if an update is required, the user is
            // sent to the update page and no code is sent.
            if (await SettingService.Instance.GetUpdateVersion())
            {
                await NavigationService.NavigateToUpdateVersionPage();
                return;
            }

            try
            {
                // Inputs are disabled while the request is in flight, so the number cannot change
                // and the button cannot be tapped twice.
                vm.RequestingCode = true;
                eMobile.IsEnabled = false;
                if (DeviceInfoService.IsAndroid)
                {
                    lblCallingCode.TextColor = Model.Colors.LightMediumGrey;
                }

                btnRequestCode.IsEnabled = false;

                // The number is sent in E.164 form built by the view model, not the spaced text
                // shown in `eMobile`.
                RequestCodeStatus resp = await UserService.Instance.SendCodeToValidateMobile(vm.FormatE164());
                
                switch (resp)
                {
                    case RequestCodeStatus.Valid:
                        vm.ActiveTab = EditDetailsTab.EnterCode;
#pragma warning disable CS0618 // Type or member is obsolete
                        // The label text and focus change are posted to the main thread after the
                        // tab switches to code entry.
                        Device.BeginInvokeOnMainThread(() =>
                       {
                           lblNumber.Text = "been sent to " + eMobile.Text;
                           eVerificationCode.Focus();
                       });
#pragma warning restore CS0618 // Type or member is obsolete
                        break;
                    // The tab is still `EnterMobile` on these paths, so `ResetForm` re-enables and
                    // refocuses the mobile entry.
                    case RequestCodeStatus.InvalidMobile:
                        {
                            await ShowAlert("Error", "Please enter a valid mobile number");
                            ResetForm();
                            break;
                        }
                    case RequestCodeStatus.ServerError:
                        {
                            await ShowAlert("Error", "There was an issue contacting the server, please try again");
                            ResetForm();
                            break;
                        }
                    default:
                        {
                            await ShowAlert("Sorry", "Something went wrong, please try again");
                            ResetForm();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(EditDetailsView), "btnRequestCodeClicked - " + eMobile.Text, ex);
            }

            // Placed after the `catch`, so the flag clears whether the request succeeded, failed
            // or threw. The early returns above never set it.
            vm.RequestingCode = false;
        }

        public async void btnValidateCodeClicked(object sender, System.EventArgs e)
        {
            if (eVerificationCode.Text == null || eVerificationCode.Text.Length != 4)
            {
                await ShowAlert("Code Required", "Please enter your verification code");
                return;
            }

            try
            {
                // Guest and new status, and a deep copy of the preferences, are taken before the
                // call. After a valid result, a guest user's preferences are set back to that
                // copy.
                bool isGuestUser = App.User.IsGuestUser();
                bool isNewUser = App.User.IsNewUser();
                UserPreferencesModel preferences = App.User.Preferences.DeepCopy() ?? new UserPreferencesModel();
                // Guests and new users validate through the account endpoint; everyone else goes
                // through the update-mobile endpoint. The last argument passes the same
                // guest-or-new flag.
                string endpoint = isGuestUser || isNewUser ?
                                      "api/Account/ValidateCode" : "api/User/UpdateMobile";
                RequestCodeStatus resp = await UserService.Instance.CheckCodeToValidateMobile(endpoint,
                 true, vm.FormatE164(), eVerificationCode.Text, isGuestUser || isNewUser);

                switch (resp)
                {
                    // On success the code is cleared, the view moves to confirmation, `vm.Mobile`
                    // is taken from `App.User`, and guests or new users also reload their details
                    // from the server.
                    case RequestCodeStatus.Valid:
                        eVerificationCode.Text = "";
                        vm.ActiveTab = EditDetailsTab.ConfirmDetails;
                        vm.Mobile = App.User.Mobile;
                        if (isGuestUser || isNewUser)
                        {
                            vm.UpdateViewDetailsFromServer();
                        }
                        if (isGuestUser)
                        {
                            App.User.Preferences = preferences;
                        }
                        break;
                    // The tab stays `EnterCode`, so `ResetForm` clears the code and re-enables
                    // code entry.
                    case RequestCodeStatus.InvalidCode:
                        await ShowAlert("Invalid Code", "Sorry that code is incorrect, please try again");
                        ResetForm();
                        break;
                    // The tab is switched back to `EnterMobile` before `ResetForm`, so that method
                    // re-enables the mobile entry rather than the code entry.
                    case RequestCodeStatus.MobileInUse:
                        await ShowAlert("Existing Account", "Sorry that mobile is already assigned to another account. Please try another number");
                        vm.ActiveTab = EditDetailsTab.EnterMobile;
                        ResetForm();
                        break;
                    case RequestCodeStatus.PendingGroupMobile:
                        await ShowAlert("Pending Account", "Sorry that mobile account is pending confirmation. Please try another number");
                        vm.ActiveTab = EditDetailsTab.EnterMobile;
                        ResetForm();
                        break;
                    default:
                        await ShowAlert("Sorry", "Something went wrong, please try again");
                        ResetForm();
                        break;
                }
            }
            catch (Exception ex)
            {
                // The log includes the mobile text, not the code entered.
                Logger.LogError(nameof(EditDetailsView), "btnValidateCodeClicked - " + eMobile.Text, ex);
            }
        }

        private Task ShowAlert(string title, string description) => DialogService.DisplayAlert(title, description, "Ok");

        /// <summary>
        /// Only the two entry tabs are handled; on `ConfirmDetails` nothing changes. Callers set
        /// `vm.ActiveTab` before calling this.
        /// </summary>
        private void ResetForm()
        {
            switch (vm.ActiveTab)
            {
                case EditDetailsTab.EnterMobile:
                    eMobile.Focus();
                    eMobile.IsEnabled = true;
                    lblCallingCode.TextColor = Model.Colors.DarkGrey;
                    btnRequestCode.IsEnabled = true;
                    break;
                case EditDetailsTab.EnterCode:
                    eVerificationCode.Text = "";
                    eVerificationCode.Focus();
                    eVerificationCode.IsEnabled = true;
                    btnValidateCode.IsEnabled = true;
                    lblResendCode.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Resend does not send a code itself; it returns to mobile entry so the user requests a
        /// new code with the request button.
        /// </summary>
        private void lblResendCodeClicked()
        {
            vm.ActiveTab = EditDetailsTab.EnterMobile;
            ResetForm();
        }

        void OnUserDetailUpdated(object sender, TextChangedEventArgs e)
        {
            // While the view model fills the fields from the server, text changes are ignored, so
            // the fill does not trigger an update back.
            if (vm.UpdatingDetailsFromServer)
            {
                return;
            }
            UpdateUserDetails();
        }

        /// <summary>
        /// Decides the country in order. Phones use `IPhoneService.ICC`, and iPads and Android
        /// tablets use `Culture.CountryCode`. Local and Premier API types are forced to "AU".
        /// Culture is the fallback when the value is null, empty or longer than two characters. The
        /// code is then upper-cased and reverse-looked up to a country name.
        /// </summary>
        private void GetIsoCountryCode()
        {
            try
            {
                string isoCountryCode = "";

                if (DeviceInfoService.IsIOS)
                {
                    // iPads are recognized by "iPad" in the device model string.
                    if (DeviceInfo.Model.ToString().Contains("iPad"))
                    {
                        isoCountryCode = Culture.CountryCode;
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
                        isoCountryCode = Culture.CountryCode;
                    }
                    else
                    {
                        isoCountryCode = DependencyService.Get<IPhoneService>().ICC;
                    }
                }
                if (Globals.APIType == APIType.Local || Globals.APIType == APIType.Premier)
                {
                    isoCountryCode = "AU";
                }

                if (isoCountryCode == null || string.IsNullOrEmpty(isoCountryCode) || isoCountryCode.Length > 2)
                {
                    isoCountryCode = Culture.CountryCode;
                }

                isoCountryCode = isoCountryCode.ToUpper();

                // Finds the entry whose `Value` equals the code and takes its `Key`. With no
                // match, `FirstOrDefault` yields a default pair, so the name is the key type's
                // default.
                var countryName = TorreLor.Model.Globals.IsoCountryCode.FirstOrDefault(c => c.Value == isoCountryCode).Key;

                vm.SelectedCountry = vm.CountryNameAndDetails(isoCountryCode, countryName);
                
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(EditDetailsView), "GetIsoCountryCode", ex);
            }
        }
        /// <summary>
        /// When the country changes, the view model updates the flag and mobile prefix, and the
        /// mobile entry is cleared and focused. Errors inside the `try` block are logged.
        /// </summary>
        private void bpCountryList_SelectedIndexChanged(object sender, EventArgs e)
        {
            vm.UpdateFlagAndMobile();
            eMobile.Text = string.Empty;
            eMobile.Focus();
            try
            {
                vm.UpdateFlagAndMobile();
                if (vm.ActiveTab == EditDetailsTab.EnterMobile)
                {
                    eMobile.Text = string.Empty;
                    eMobile.Focus();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(EditDetailsView), "bpCountryList_SelectedIndexChanged", ex);
            }
        }
    }
}
