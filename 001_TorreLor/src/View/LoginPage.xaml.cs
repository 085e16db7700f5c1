/*
 * Code-behind for a login page that signs a user in either with a mobile number and a
 * four-character SMS verification code, or through Facebook or Sign in with Apple. Button and
 * entry handlers check input, call UserService, and move the view model between the EnterMobile
 * and EnterCode tabs. Provider sign-ins push a LoadingPage first, so each of their exits either
 * pops it or hands off to the view model's successful-login navigation. ResetForm is the shared
 * recovery step: it re-enables the controls of whichever tab is active. The view model can also
 * call ResetForm, since it receives it in its constructor.
 */
using TorreLor.CustomRenderers;
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel;
using Plugin.FacebookClient;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    public partial class LoginPage : ContentPage
    {
        private readonly LoginPageViewModel vm;
        private bool isNavigating = false;
        /// <summary>
        /// Holds the details returned by a Facebook or Apple sign-in. They stay here after that
        /// sign-in sends the user back to enter a mobile number, so a later code validation can
        /// pass them to the view model.
        /// </summary>
        private IdentityProviderUserModel userDetailsFromIdentityProvider; 

        public LoginPage()
        {
            InitializeComponent();

            // ResetForm is handed to the view model so that it can restore the form itself.
            BindingContext = vm = new LoginPageViewModel(ResetForm);
        }

        protected override async void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();

            // The status bar tint is only set after the view model has finished initializing.
            await vm.InitializeAsync();

            // A dark tint is applied while this page is shown and removed again in OnDisappearing.
            SetStatusBarColor(true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            SetStatusBarColor(false);
        }

        private void SetStatusBarColor(bool darkStatusBarTint)
        {
            DependencyService.Get<IStatusBar>().SetStatusBarColor(darkStatusBarTint);
        }

        private async void btnRequestCode_Clicked(object sender, EventArgs e)
        {
            // Rejects null text, text shorter than 4 characters, or a number the view model
            // doesn't accept; for example "041" fails on length before IsValidNumber is called.
            if (eMobile.Text == null || eMobile.Text.Length < 4 || !vm.IsValidNumber(eMobile.Text))
            {
                await DisplayAlert("Error", "Please enter your mobile number", "OK");
                return;
            }

            // When an app update is required, the user goes to the update page and no code is
            // sent.
            if (await SettingService.Instance.GetUpdateVersion())
            {
                await NavigationService.NavigateToUpdateVersionPage();
                return;
            }

            try
            {
                // The mobile entry and the request button are disabled before the await, so a
                // second request can't start while this one is in flight.
                vm.RequestingCode = true;

                eMobile.IsEnabled = false;

                if (DeviceInfoService.IsAndroid)
                {
                    // Greys the calling-code label on Android to match the disabled entry;
                    // ResetForm sets it back to DarkGrey.
                    lblCallingCode.TextColor = Colors.LightMediumGrey;
                }

                vm.IsRequestCodeEnabled = false;

                var codeStatus = await UserService.Instance.SendCodeToValidateMobile(vm.FormatE164());

                switch (codeStatus)
                {
                    case RequestCodeStatus.Valid:
                        vm.ActiveTab = LoginTab.EnterCode;                        
                        
                        // The label and focus are changed on the main thread, after the tab switch
                        // has made the code entry the active one.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lblNumber.Text = "been sent to " + eMobile.Text;
                            eVerificationCode.Focus();                         
                        });

                        break;
                    case RequestCodeStatus.InvalidMobile:
                        await DisplayAlert("Error", "Please enter a valid mobile number", "OK");
                        // ActiveTab is still EnterMobile here, so ResetForm re-enables the mobile
                        // entry and re-checks the number.
                        ResetForm();
                        break;
                    case RequestCodeStatus.ServerError:
                        await DisplayAlert("Error", "There was an issue contacting the server, please try again", "OK");
                        ResetForm();
                        break;
                    default:
                        await DisplayAlert("Sorry", "Something went wrong, please try again", "OK");
                        ResetForm();
                        break;
                }
            }
            catch (FeatureNotSupportedException featEx)
            {
                await DisplayAlert("Sorry", $"We're unable to continue with logging in.\n{featEx.Message}", "OK");
                ResetForm();
            }
            catch (Exception ex)
            {
                // An unexpected failure is logged and the form is reset so the user can try again.
                Logger.LogError("LoginPage", "btnRequestCode_Clicked - " + eMobile.Text, ex);
                ResetForm();
            }

            // Runs after success and after either catch, because every exception in the try block
            // is caught above.
            vm.RequestingCode = false;
        }

        private async void btnValidateCode_Clicked(object sender, EventArgs e)
        {
            // The code must be exactly 4 characters long; shorter or longer input never reaches
            // the server.
            if (eVerificationCode.Text == null || eVerificationCode.Text.Length != 4)
            {
                await DisplayAlert("Error", "Please enter your verification code", "OK");
                return;
            }

            // The code entry, validate button and resend button are all disabled while the check
            // runs. ResetForm turns them back on if the check fails.
            vm.ValidatingCode = true;
            vm.IsVerificationCodeEnabled = false;
            vm.IsValidateCodeEnabled = false;
            vm.IsResendCodeEnabled = false;

            try
            {
                var codeStatus = await UserService.Instance.CheckCodeToValidateMobile(
                    "api/Account/ValidateCode", true, vm.FormatE164(), eVerificationCode.Text, false);

                // Runs for every status, not only Valid, when an earlier Facebook or Apple sign-in
                // left its details in the field.
                if (userDetailsFromIdentityProvider != null)
                {
                    await vm.AssignIdentityUserDetails(userDetailsFromIdentityProvider);
                }

                switch (codeStatus)
                {
                    case RequestCodeStatus.Valid:
                        {
                            await vm.OnValidCode();
                            break;
                        }
                    case RequestCodeStatus.InvalidCode:
                        await DisplayAlert("Invalid Code", "Sorry that code is incorrect, please try again", "OK");
                        // On the EnterCode tab, ResetForm clears the entered code and re-enables
                        // code entry and resend. The validate button stays disabled.
                        ResetForm();
                        break;
                    default:
                        await DisplayAlert("Sorry", "Something went wrong, please try again", "OK");
                        ResetForm();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("LoginPage", "btnValidateCode_Clicked - " + eMobile.Text, ex);
                ResetForm();
            }
        }

        private void Mobile_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns when the old and new text match once spaces are removed. This stops the
            // formatted text assigned below, which raises this event again, from being handled a
            // second time.
            if (e.OldTextValue?.Replace(" ", "") == e.NewTextValue?.Replace(" ", ""))
                return;

            try
            {
                if (vm.IsValidNumber(e.NewTextValue))
                {
                    // Replaces the typed text with the view model's formatted number, and enables
                    // the request button only for a valid number.
                    eMobile.Text = vm.FormatMobile();
                    vm.IsRequestCodeEnabled = true;
                }
                else
                    vm.IsRequestCodeEnabled = false;
            }
            catch (Exception ex)
            {
                Logger.LogError("LoginPage", "Mobile_TextChanged - " + eMobile.Text, ex);
            }
        }

        private void Mobile_Completed(object sender, EventArgs e)
        {
            if (eMobile.Text == null)
                return;

            if (!vm.IsValidNumber(eMobile.Text))
            {
                DisplayAlert("Error", "Please enter a valid mobile number", "OK");
                ResetForm();

                return;
            }
            // A valid number submitted from the keyboard follows the same path as tapping the
            // request button, including its update check and length test.
            btnRequestCode_Clicked(sender, e);
        }

        private async void btnSignUpFacebook_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Asks Facebook for read permission on the user's email. Any status other than
                // Completed, Unauthorized or Error is ignored without a message.
                var fbLogin = await CrossFacebookClient.Current.LoginAsync(new string[] { "email" }, FacebookPermissionType.Read);
                switch (fbLogin.Status)
                {
                    case FacebookActionStatus.Completed:
                        await Facebook_Complete();
                        break;
                    case FacebookActionStatus.Unauthorized:
                        await DialogService.DisplayAlert("Unauthorized", fbLogin.Message, "Ok");
                        break;
                    case FacebookActionStatus.Error:
                        await DialogService.DisplayAlert("Error", fbLogin.Message, "Ok");
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("LoginPage", "btnSignUpFacebook_Clicked", ex);
                // No LoadingPage has been pushed yet at this point, so the error path must not
                // navigate back.
                await Facebook_Error(false);
            }
        }

        /// <summary>
        /// popPage should be true only when a LoadingPage has been pushed. The alert is posted to
        /// the main thread and not awaited, so this method returns before the user dismisses it.
        /// </summary>
        private async System.Threading.Tasks.Task Facebook_Error(bool popPage = true)
        {
            ResetForm();

            if (popPage)
                await NavigationService.NavigateBack(true);

            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Sorry", "We weren't able to log you in using Facebook, please try again", "OK");
            });
        }

        private async System.Threading.Tasks.Task Facebook_Complete()
        {
            try
            {
                // The LoadingPage pushed here covers the login page. The error path and the
                // missing-mobile path both pop it, and a successful login navigates on through the
                // view model.
                await NavigationService.NavigateTo(new LoadingPage(), true);

                userDetailsFromIdentityProvider = await vm.GetUserDataFromFacebook();
                // When Facebook returns no user data, control skips past this block to the final
                // error call, which pops the LoadingPage.
                if (userDetailsFromIdentityProvider != null)
                {
                    if (!await UserService.Instance.GetUserFromIdentityProvider(
                        IdentityProviderType.Facebook, userDetailsFromIdentityProvider.ID, userDetailsFromIdentityProvider.Email))
                    {
                        await Facebook_Error(true);
                        return;
                    }

                    // the user needs to sign in using mobile
                    if (string.IsNullOrEmpty(App.User.Mobile))
                    {
                        // The tab is switched before ResetForm so that it prepares the mobile
                        // entry. The provider details stay in the field so that a later code
                        // validation can pass them on.
                        vm.ActiveTab = LoginTab.EnterMobile;
                        ResetForm();
                        await NavigationService.NavigateBack(true);
                        return;
                    }

                    // successful login
                    await vm.AssignIdentityUserDetails(userDetailsFromIdentityProvider);
                    await vm.NavigateForSuccessfulLogin();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("LoginPage", "Facebook_Complete", ex);
            }

            await Facebook_Error(true);
        }

        private async void btnSignUpApple_Clicked(object sender, EventArgs e)
        {
            try
            {
                userDetailsFromIdentityProvider = await vm.AppleSignInService.SignInAsync();
                if (userDetailsFromIdentityProvider != null)
                {
                    await AppleSignIn_Complete();
                    return;
                }

                // A null result from the Apple sign-in service is treated as a failure. Nothing
                // has been pushed yet, so the page is not popped.
                await AppleSignIn_Error(false);
            }
            catch (Exception ex)
            {
                Logger.LogError("LoginPage", "btnSignUpApple_Clicked", ex);
                await AppleSignIn_Error(false);
            }
        }

        private async System.Threading.Tasks.Task AppleSignIn_Error(bool popPage = true)
        {
            ResetForm();

            if (popPage)
                await NavigationService.NavigateBack(true);

            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Sorry", "We weren't able to log you in using Sign in with Apple, please try again", "OK");
            });
        }

        /// <summary>
        /// Works like Facebook_Complete but needs no null check, because btnSignUpApple_Clicked
        /// only calls it after receiving non-null details.
        /// </summary>
        private async System.Threading.Tasks.Task AppleSignIn_Complete()
        {
            try
            {
                await NavigationService.NavigateTo(new LoadingPage(), true);

                if (!await UserService.Instance.GetUserFromIdentityProvider(
                        IdentityProviderType.Apple, userDetailsFromIdentityProvider.ID, userDetailsFromIdentityProvider.Email))
                {
                    await AppleSignIn_Error(true);
                    return;
                }

                // the user needs to sign in using mobile
                if (string.IsNullOrEmpty(App.User.Mobile))
                {
                    vm.ActiveTab = LoginTab.EnterMobile;
                    ResetForm();
                    await NavigationService.NavigateBack(true);
                    return;
                }

                // successful login 
                await vm.AssignIdentityUserDetails(userDetailsFromIdentityProvider);
                await vm.NavigateForSuccessfulLogin();
                return;
            }
            catch (Exception ex)
            {
                Logger.LogError("LoginPage", "AppleSignIn_Complete", ex);
            }

            // Reached only after an exception; it pops the LoadingPage and shows the Apple error
            // message.
            await AppleSignIn_Error(true);
        }

        private void ResetForm()
        {
            // The reset depends on the active tab: EnterMobile re-enables the number entry,
            // EnterCode clears and re-enables code entry. Any other tab is left unchanged.
            switch (vm.ActiveTab)
            {
                case LoginTab.EnterMobile:
                    eMobile.Focus();
                    eMobile.IsEnabled = true;
                    lblCallingCode.TextColor = Colors.DarkGrey;
                    // The request button is enabled only if the text still in the entry is a valid
                    // number.
                    vm.IsRequestCodeEnabled = vm.IsValidNumber(eMobile.Text); 
                    break;
                case LoginTab.EnterCode:
                    vm.ValidatingCode = false;
                    vm.VerificationCode = "";
                    eVerificationCode.Focus();
                    vm.IsVerificationCodeEnabled = true;
                    vm.IsValidateCodeEnabled = false;
                    vm.IsResendCodeEnabled = true;
                    break;
                default:
                    break;
            }
        }

        private void bpCountryList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // The view model updates the flag and the mobile data for the newly chosen
                // country.
                vm.UpdateFlagAndMobile();

                if (vm.ActiveTab == LoginTab.EnterMobile)
                {
                    // On the mobile tab the entry is cleared, since a number typed for the
                    // previous country may not suit the new one. Clearing it raises
                    // Mobile_TextChanged, which re-checks whether the request button should be
                    // enabled.
                    eMobile.Text = string.Empty;
                    eMobile.Focus();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("LoginPage", "bpCountryList_SelectedIndexChanged", ex);
            }
        }
    }
}
