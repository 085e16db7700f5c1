/*
 * Hosts a web view with its own back handling: the back command and the hardware back button both
 * step back through web history first, and they leave the page only when there is no history.
 * Navigation events filter links. Ad and captcha requests pass untouched, while PDFs, mail, phone
 * and map links open in the native browser. The loading flag and the last seen URL decide how
 * navigations that arrive during a load are treated.
 */
using TorreLor.Extensions;
using TorreLor.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        #region Variables
        private ViewModel.WebViewPageViewModel vm;
        public bool AllowHttp { get; set; }
        /// <summary>
        /// URL of the most recently accepted navigation; it is compared against new requests that
        /// arrive while a load is in progress.
        /// </summary>
        private string lastUrl;
        #endregion

        #region Initialization
        public WebViewPage(string title, Uri uri, bool allowHttp = false)
        {
            try
            {
                NavigationPage.SetHasBackButton(this, false);
                Title = title;
                vm = new ViewModel.WebViewPageViewModel(this);
                vm.BackCommand = new Command(async () =>
                {
                    if (webView.CanGoBack)
                    {
                        webView.GoBack();
                    }
                    else
                    {
                        await NavigationService.NavigateBack(true);
                    }
                });
                BindingContext = vm;
                InitializeComponent();
                var url = uri.ToString();
                if (!allowHttp && url.Contains("http:"))
                {
                    uri = new Uri(url.Replace("http:", "https:"));
                }
                webView.Source = uri;
            }
            catch (Exception ex)
            {
                Logger.LogError("WebViewPage", "WebViewPage", ex);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Returning true consumes the press and keeps the page open. Otherwise the base
                // handling runs, which also happens after a logged exception.
                if (webView.CanGoBack)
                {
                    webView.GoBack();
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("WebViewPage", "OnBackButtonPressed", ex);
            }
            return base.OnBackButtonPressed();
        }

        #endregion

        #region UI Events
        private async void wb_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                // When no load is running, a navigation starts a new load unless one of the checks
                // below filters it out.
                if (vm.IsLoading == false)
                {
                    // These requests return before the loading flag is set, so they never show the
                    // loading state.
                    if (e.Url.ToLower().Equals("about:blank") || e.Url.ToLower().Contains("googlesyndication") || e.Url.ToLower().Contains("recaptcha") || e.Url.ToLower().Contains("googleads"))
                    {
                        return;
                    }
                    if (e.Url.ToLower().Contains("/pdf") || e.Url.ToLower().Contains(".pdf") || e.Url.ToLower().Contains("mailto:") || e.Url.ToLower().Contains("tel:") || e.Url.ToLower().Contains("www.google.com/maps")) // open phone,email, PDF and maps in native browser
                    {
                        App.WebViewOpenLinkInBrowser(e);
                        return;
                    }
                    vm.IsLoading = true;
                    lastUrl = e.Url;
                }
                else
                {
                    // During a load, a second request for the same URL, or any maps link, goes to
                    // the native browser and the loading flag is reset.
                    if (lastUrl.Equals(e.Url) || e.Url.ToLower().Contains("www.google.com/maps"))
                    {
                        vm.IsLoading = false;
                        App.WebViewOpenLinkInBrowser(e);
                        return;
                    }
                    else if (e.Url.ToLower().Contains("rentalportal.example/registeronline")) // open registration in native browser
                    {
                        // After handing the registration page to the native browser, this page is
                        // also closed.
                        vm.IsLoading = false;
                        App.WebViewOpenLinkInBrowser(e);
                        await NavigationService.NavigateBack(true);
                        return;
                    }
                    lastUrl = e.Url;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("WebViewPage", "wb_Navigating", ex);
            }
        }
        private void wb_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Any finished navigation ends the loading state, which sends the next request through
            // the idle branch of wb_Navigating.
            vm.IsLoading = false;
        }
        #endregion
    }
}
