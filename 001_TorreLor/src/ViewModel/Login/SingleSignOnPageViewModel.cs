/*
 * Drives the single sign-on web page for either login or registration. The page opens
 * SingleSignOnUrl. When the provider redirects back, ExecuteLoginCallback reads the "data" query
 * value and hands it to UserService for login. Then OnLogged moves on to the next page, or
 * OnFailed logs the failure, shows an alert and goes back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Login
{
    public class SingleSignOnPageViewModel : BaseNavigationPageViewModel
    {
        public SingleSignOnPageViewModel(BindableObject page, bool isLogin) : base(page)
        {
            IsLogin = isLogin;
            // Starts as true, so the page begins in its navigating state until the flag is
            // changed.
            IsNavigating = true;
        }

        /// <summary>
        /// The path segment is Login or Register depending on IsLogin, and the client ID is carried
        /// in the query string.
        /// </summary>
        public string SingleSignOnUrl => $"https://login.sso-provider.example/{(IsLogin ? "Login" : "Register")}?ClientID={Globals.ClientID}";

        public bool IsLogin { get; }

        public bool IsNavigating { get => GetValue<bool>(); set => SetValue(value); }

        public async Task ExecuteLoginCallback(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                // Reads only the "data" parameter; if it is absent, Get returns null and that null
                // is passed on to the request. A malformed url throws, and the catch tracks it.
                var encryptedData = HttpUtility.ParseQueryString(uri.Query).Get("data");
                var loginRequest = new TenantAppLoginRequest(encryptedData);
                if (await UserService.Instance.Login(loginRequest))
                {
                    await OnLogged();
                    return;
                }
                await OnFailed(url, loginRequest);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task OnLogged()
        {
            try
            {
                LoggerService.TrackEvent("SingleSignOnSuccessed");
                // A validated user goes to the property list with biometrics turned on. Otherwise
                // the sign-on page is popped and the preferences page opens with false.
                if (App.User.IsUserValidated())
                {
                    AppLinkService.Instance.IsLoginPath = false;
                    PreferencesService.UseBiometrics = true;
                    LoggerService.TrackEventUseBiometrics();
                    await NavigationService.NavigateToPropertyListPage();
                }
                else
                {
                    await NavigationService.NavigateBack();
                    await NavigationService.NavigateToPreferencesPage(false);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task OnFailed(string url, TenantAppLoginRequest loginRequest)
        {
            try
            {
                var data = new Dictionary<string, string>()
                {
                    { "url", new Uri(url).GetLeftPart(UriPartial.Path) },
                    { "SingleSignOnUrl", SingleSignOnUrl }
                };
                LoggerService.TrackError(new Exception("Single Sign On Failed"), data);
                await DialogService.DisplayAlert("Single Sign On", "Single Sign On failed!", "Ok");
                await NavigationService.NavigateBack(true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
