/*
 * Hosts the single sign-on web page in a web view and binds it to its view model, which is built
 * with this page and the login flag and gets this page's back handler as its back command. Back
 * requests, whether from that command or the hardware back button, first step back through the web
 * view's history and leave the page only once no history is left. The view model's IsNavigating
 * flag makes overlapping back requests return early, and each finished web navigation clears it.
 * Any navigation whose URL contains "LoginCallback" is passed to the view model.
 */
using System;
using TorreLor.ViewModel.Login;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using TorreLor.Services;

namespace TorreLor.View.Login
{
    public partial class SingleSignOnPage : ContentPage
    {
        SingleSignOnPageViewModel vm;

        public SingleSignOnPage(bool isLogin)
        {
            InitializeComponent();

            BindingContext = vm = new SingleSignOnPageViewModel(this, isLogin);

            vm.BackCommand = new Command(ExecuteBackCommand);
        }

        private async void ExecuteBackCommand()
        {
            // A back request that arrives while the flag is set does nothing.
            if (vm.IsNavigating)
                return;

            vm.IsNavigating = true;

            try
            {
                if (webView.CanGoBack)
                {
                    webView.GoBack();
                }
                else
                {
                    await NavigationService.NavigateBack();
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                vm.IsNavigating = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The handler is async void, so this returns at once; returning true marks the
                // press as handled, leaving the decision to leave the page to the handler.
                ExecuteBackCommand();

                return true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return base.OnBackButtonPressed();
        }

        private async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // A plain substring test on the whole URL, so the marker may appear anywhere in it.
            if (e.Url.Contains("LoginCallback"))
            {
                await vm.ExecuteLoginCallback(e.Url);
            }
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            vm.IsNavigating = false;
        }
    }
}
