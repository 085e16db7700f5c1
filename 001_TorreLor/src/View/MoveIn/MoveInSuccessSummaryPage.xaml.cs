/*
 * Shows the screen after a successful move-in step and, when the user taps Done, sends them to the
 * move-in web link or to a status page. The constructor sets up the view model, sizes the artwork
 * from the main page width, shows the address if there is one and hooks up the "No" tap. The
 * fields requestReady and requestRetrieved are shared state. They are set by the constructor or by
 * the public RequestRetrieval, which this class never calls itself, and btnDone_Clicked reads
 * them. btnDone_Clicked checks in turn for another applicant, a Processing status and the
 * connection log before it navigates. btnOk_Clicked swaps the success panel for the move-in panel
 * with a fade.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInSuccessSummaryPage : ContentPage
    {
        /// <summary>
        /// Also the binding context; the loading flag and the server checks in btnDone_Clicked go
        /// through it.
        /// </summary>
        MoveInSuccessSummaryPageViewModel vm;

        MoveInData moveInData;

        /// <summary>
        /// Latest readiness result. It stays null when none is passed in and RequestRetrieval has
        /// not run.
        /// </summary>
        MMIRequestReady requestReady;

        /// <summary>
        /// Gates the web-link navigation in btnDone_Clicked.
        /// </summary>
        bool requestRetrieved;

        /// <summary>
        /// When true, btnDone_Clicked skips AddConnectionLog.
        /// </summary>
        bool bypassDetailPage;

        /// <summary>
        /// Set when a web link is opened, so later Done taps skip AddConnectionLog.
        /// </summary>
        bool backFromPlanListPage;

        /// <summary>
        /// Stops a second confirmation alert while one is open or while navigation is running.
        /// </summary>
        bool isNavigating;

        public MoveInSuccessSummaryPage(MoveInData data, bool bypassDetailPage = true, MMIRequestReady requestReady = null)
        {
            vm = new MoveInSuccessSummaryPageViewModel(this);
            vm.IsBackVisible = false;
            vm.ActiveFooterMenu = FooterMenuOption.MoveMeIn;
            BindingContext = vm;

            // Each height is a fixed fraction of the width; a width of 400 gives a logo height of
            // about 113.4.
            vm.MmiLogoHeight = Application.Current.MainPage.Width * 0.28341384863123991;
            vm.MmiProsIconsHeight = Application.Current.MainPage.Width * 0.55608365019011408;
            vm.MmiDominosHeight = Application.Current.MainPage.Width * 0.36553945249597425;

            InitializeComponent();

            moveInData = data;

            this.requestReady = requestReady;
            // A passed-in status counts as retrieved even when it is Fatal or Processing.
            // Processing is still caught in btnDone_Clicked.
            if (requestReady != null)
            {
                requestRetrieved = true;
            }

            this.bypassDetailPage = bypassDetailPage;

            // With a null or empty address, both labels keep the visibility set in the XAML.
            if (!string.IsNullOrEmpty(data.Address))
            {
                lblCongrat.IsVisible = true;
                lblAddress.IsVisible = true;
                lblAddress.Text = data.Address;
            }

            AddGestures();
        }

        public async Task RequestRetrieval()
        {
            // A Fatal status leaves requestRetrieved unchanged but still replaces requestReady,
            // so the Processing check in btnDone_Clicked sees the newest status.
            requestReady = await App.MoveInPlanService.GetMMIRequestReady(moveInData.SecretToken, moveInData.ProspectID);

            if (requestReady.RequestReadyStatus == MMIRequestReadyStatus.Fatal)
            {
                return;
            }

            requestRetrieved = true;
        }

        void AddGestures()
        {
            lblNo.GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(async () => { 

                    if (isNavigating)
                    {
                        return;
                    }

                    isNavigating = true;
                    var answer = await DisplayAlert("Are you sure?", "You're only 3 mins away from connecting to the best deals in the state and qualifying for FREE PIZZA!\n\nAre you sure you want to leave?", "Yes", "No");
                    if (answer)
                    {
                        // Logging is disabled only on "Yes", before returning to the root page.
                        await App.MoveInPlanService.DisableLog(moveInData.ApplicationID);
                        await NavigationService.NavigateToRoot();
                    }
                    isNavigating = false;
                })
            });
        }

        async void btnDone_Clicked(object sender, EventArgs e)
        {
            // Each return path below clears this flag again.
            vm.IsLoading = true;

            // Another applicant's work is checked first and takes precedence over the request's
            // own status.
            var isInProgress = await vm.IsInProgress(moveInData.ApplicationID);

            if (isInProgress)
            {
                await NavigationService.NavigateTo(new MoveInInProgressPage("In Progress", "Another applicant is working on this stuff."), true);
                vm.IsLoading = false;
                return;
            }

            if (requestReady != null && requestReady.RequestReadyStatus == MMIRequestReadyStatus.Processing)
            {
                await NavigationService.NavigateTo(new MoveInInProgressPage("Processing", "The application is in process. Please try again later."), true);
                vm.IsLoading = false;
                return;
            }

            // On a first tap with bypassDetailPage false, the AddConnectionLog result decides.
            // After a link has been opened, backFromPlanListPage skips the log.
            var success = bypassDetailPage || backFromPlanListPage;
            if (!success)
            {
                success = await vm.AddConnectionLog(moveInData.ApplicationID);
            }

            if (success)
            {
                // requestRetrieved is true only when a non-null requestReady was passed in or
                // RequestRetrieval got a non-fatal result, so requestReady is non-null here.
                if (requestRetrieved && !string.IsNullOrEmpty(requestReady.AppLink))
                {
                    // Set before navigating, so returning from the web page does not log again.
                    backFromPlanListPage = true;

                    // Production adds only the source parameter; every other API type also adds
                    // test=true.
                    if (Globals.APIType == APIType.Production)
                    {
                        await NavigationService.NavigateTo(new MoveInWebViewPage("Move Me In", new Uri(requestReady.AppLink + "&source=tenantapp")), true);
                    }
                    else
                    {
                        await NavigationService.NavigateTo(new MoveInWebViewPage("Move Me In", new Uri(requestReady.AppLink + "&source=tenantapp&test=true")), true);
                    }
                }
                else
                {
                    // Reached when no usable status was retrieved or AppLink is empty.
                    await NavigationService.NavigateTo(new MoveInInProgressPage("Sorry", "Can not retrieve information, please try again in a few minutes."), true);
                }
            }
            else
            {
                // Reached only when AddConnectionLog reports failure.
                await DialogService.DisplayAlert("Sorry", "Something went wrong, please try again", "OK");
            }

            vm.IsLoading = false;
        }

        void btnOk_Clicked (object sender, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Row 1 is collapsed during the swap and set back to 60 once the Done panel is
                // visible.
                gridMainView.RowDefinitions[1].Height = 0;
                slSuccess.IsVisible = false;

                // A zero-length fade sets opacity to 0 before the panel is shown, so it fades in
                // rather than appearing fully drawn.
                await slMMI.FadeTo(0, 0);

                slMMI.IsVisible = true;
                // WhenAll over a single task simply waits for the 1.5-second fade.
                await Task.WhenAll(slMMI.FadeTo(1, 1500, Easing.SinInOut));

                btnOk.IsVisible = false;
                slDone.IsVisible = true;

                gridMainView.RowDefinitions[1].Height = 60;
            });
        }
    }
}
