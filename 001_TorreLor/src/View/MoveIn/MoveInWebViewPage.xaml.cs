/*
 * Hosts a move-in web flow in a WebView and tracks where in that flow the user is, so the page
 * knows when a navigation has finished and when to show the second grid row and hide the close
 * button. The constructor wires the close and back commands into the view model, forces https and
 * loads the start address. wb_Navigating sets isNavigating and records the expected target in
 * navigatingTo, handing addresses outside the base address to the browser, while wb_Navigated
 * clears the flag once a matching or known address loads. OnAppearing also clears the flag, and
 * btnDone_Clicked moves on with the stored property ID.
 */
using TorreLor.Services;
using TorreLor.ViewModel;
using TorreLor.ViewModel.MoveIn;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInWebViewPage : ContentPage
    {
        MoveInWebViewPageViewModel vm;

        /// <summary>
        /// Address or fragment expected to load next; wb_Navigated matches loaded URLs against it
        /// with Contains, so a prefix such as the AdditionalServices one matches any request ID.
        /// </summary>
        string navigatingTo = "";
        /// <summary>
        /// Address containing "&amp;source=tenantapp" seen while a navigation was pending; cleared
        /// once a page loads at it.
        /// </summary>
        string redirectTo = "";
        bool isCompleted;
        int propertyID;
        /// <summary>
        /// While true, wb_Navigating only watches for redirects and does not set a new target.
        /// </summary>
        bool isNavigating = false;
        public MoveInWebViewPage(string title, Uri uri, int propertyID = 0, bool isCompleted = false)
        {
            NavigationPage.SetHasBackButton(this, false);

            Title = title;

            vm = new MoveInWebViewPageViewModel(this);
            vm.IsLoading = true;
            vm.IsBackVisible = false;
            vm.IsRightButtonVisible = true;
            vm.RightButtonImage = "close_icon_white.png";
            // A completed flow closes straight to the root; otherwise the user must confirm
            // leaving first.
            vm.RightButtonCommand = new Command(async () =>
            {
                if (isCompleted)
                {
                    await NavigationService.NavigateToRoot();
                }
                else
                {
                    var result = await DisplayAlert("Exit", "Are you sure you don't want to connect your utilities now?", "Exit", "Cancel");
                    if (result)
                        await NavigationService.NavigateToRoot();
                }
            });

            // Steps back through the web history when possible, and leaves to the root from the
            // first page.
            vm.BackCommand = new Command(async () =>
            {
                if (wbMain.CanGoBack)
                    wbMain.GoBack();
                else
                {
                    await NavigationService.NavigateToRoot();
                    return;
                }
            });
            // Set before InitializeComponent so the XAML bindings resolve against vm from the
            // start.
            BindingContext = vm;
            InitializeComponent();

            this.isCompleted = isCompleted;
            this.propertyID = propertyID;
            // Row stays collapsed until the AdditionalServices page loads in wb_Navigated.
            gridMainView.RowDefinitions[1].Height = 0;

            var completeUrl = uri.ToString();
            if (completeUrl.Contains("http:"))
            {
                uri = new Uri(completeUrl.Replace("http:", "https:"));
            }

            // Seeding the target with the start address lets the first Navigated event match it.
            navigatingTo = uri.ToString();
            wbMain.Source = uri;
        }

        protected override void OnAppearing()
        {
            // Returning to the page releases any pending navigation so the next one is examined
            // again.
            isNavigating = false;
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // The dialog runs later on the main thread and true is returned at once to stop the
            // default back action; once the close button is hidden no confirmation is asked.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (vm.IsRightButtonVisible == false || isCompleted == true)
                {
                    await NavigationService.NavigateToRoot();
                }
                else
                {
                    var result = await DialogService.DisplayConfirm("Exit", "Are you sure you don't want to connect your utilities now?", "Exit", "Cancel");

                    if (result)
                        await NavigationService.NavigateToRoot();
                }
            });

            return true;
        }

        private void wb_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (!isNavigating)
            {
                var baseAddress = App.MoveInPlanService.GetMMIBaseAddress();

                // Blank pages and addresses containing facebook or content.googleapis stay in the
                // WebView without changing any state.
                if (e.Url.ToLower().Equals("about:blank") || e.Url.ToLower().Contains("facebook") || e.Url.ToLower().Contains("content.googleapis"))
                {
                    return;
                }
                else if (!e.Url.StartsWith(baseAddress, StringComparison.OrdinalIgnoreCase))
                {
                    // Anything not under the base address goes to App.WebViewOpenLinkInBrowser
                    // instead of becoming a target.
                    App.WebViewOpenLinkInBrowser(e);
                    return;
                }
                else if (!e.Url.ToLower().Contains("#step"))
                {
                    // After a ReviewSubmission target, the AdditionalServices prefix is expected
                    // instead, so that page counts as arrival for any request ID.
                    if (navigatingTo.Contains("Home/ReviewSubmission/?requestGuid="))
                    {
                        navigatingTo = "Home/AdditionalServices?requestID=";
                    }
                    else
                    {
                        navigatingTo = e.Url;
                    }

                    isNavigating = true;
                }
                else if (e.Url.ToLower().Contains("#step") && e.Url.Contains("Home/AdditionalServices?requestID="))
                {
                    if (navigatingTo.Contains("Home/ReviewSubmission/?requestGuid="))
                    {
                        navigatingTo = "Home/AdditionalServices?requestID=";
                    }
                    else
                    {
                        navigatingTo = e.Url;
                    }

                    isNavigating = true;
                }
            }
            else
            {
                if (e.Url.Contains("&source=tenantapp"))
                {
                    redirectTo = e.Url;
                }
            }
        }

        private void wb_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // For example, target "Home/AdditionalServices?requestID=" matches
            // ".../Home/AdditionalServices?requestID=42".
            if (e.Url.Contains(navigatingTo))
            {
                if (e.Url.Contains("Home/AdditionalServices?requestID="))
                {
                    // Showing the 60-unit row and hiding the close button also removes the exit
                    // confirmation in OnBackButtonPressed.
                    gridMainView.RowDefinitions[1].Height = 60;
                    vm.IsRightButtonVisible = false;
                }

                isNavigating = false;
            }
            else
            {
                if (e.Url.Contains("Home/AdditionalServices?requestID="))
                {
                    // An unmatched AdditionalServices load still ends the navigation when the
                    // target held occupantID, or both requestID and Service.
                    if (navigatingTo.Contains("?occupantID=") || (navigatingTo.Contains("requestID=") && navigatingTo.Contains("Service=")))
                    {
                        isNavigating = false;

                        return;
                    }
                }

                // Connect/Index pages and lowercase "/?requestid=" addresses also end the pending
                // navigation.
                if (e.Url.Contains("Connect/Index") || e.Url.Contains("/?requestid="))
                {
                    isNavigating = false;
                    return;
                }

                // Otherwise only the recorded redirect loading releases the flag.
                if (redirectTo != "")
                {
                    if (e.Url.Contains(redirectTo))
                    {
                        redirectTo = "";
                        isNavigating = false;
                    }
                }
            }
        }

        async void btnDone_Clicked(object sender, EventArgs e)
        {
            // propertyID is 0 when the page was built without one.
            await NavigationService.NavigateTo(new MoveInUnsubPage(propertyID), true);
        }
    }
}
