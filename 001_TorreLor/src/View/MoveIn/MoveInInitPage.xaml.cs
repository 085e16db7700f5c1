/*
 * Works out in the background which move-in route fits the user, then acts on that result when
 * they tap yes. InitData starts a task when the page is built and again each time it appears. The
 * task fills the shared fields moveInData, requestReady, applicationList and appData and returns a
 * category. btnYes_Clicked awaits that task and navigates by its category, while a tap on lblNo
 * asks for confirmation before leaving for the unsubscribe page. The isNavigating flag stops
 * either handler from starting again while one is still awaiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using Octane.Xamarin.Forms.VideoPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInInitPage : ContentPage
    {
        private MoveInInitPageViewModel vm;

        /// <summary>
        /// Set while a handler awaits a dialog or navigation, so a second tap in that time returns
        /// at once instead of opening a second alert or page.
        /// </summary>
        private bool isNavigating;

        /// <summary>
        /// Replaced on every InitData call; the fields the task writes are read only after
        /// btnYes_Clicked has awaited it.
        /// </summary>
        private Task<MoveInAppApprovedForMmiType> appApprovedType;

        private List<ApplicationData> applicationList;

        private ApplicationData appData;

        private MoveInData moveInData;

        private MMIRequestReady requestReady;

        public MoveInInitPage()
        {
            vm = new MoveInInitPageViewModel(this);
            vm.ActiveFooterMenu = FooterMenuOption.MoveMeIn;
            BindingContext = vm;

            // The height scales with the main page width, e.g. a width of 382 gives about 100.
            vm.MmiDominosHeight = ((Page)Application.Current.MainPage).Width * 0.2617801047120419;

            InitializeComponent();
            InitData();

            AddGestures();
        }

        protected override void OnAppearing()
        {
            // The task started by the constructor may still be running and writing the shared
            // fields when this one replaces it.
            appApprovedType = null;
            InitData();

            base.OnAppearing();
        }

        private void InitData()
        {
            // Runs on a thread pool thread, so the results reach the page only through the fields
            // and the returned category.
            appApprovedType = Task.Run(async delegate
            {
                // Existing move-in data counts as Started; requestReady is fetched only when
                // IsMMIOn is true, otherwise it keeps whatever value it already had.
                moveInData = await App.MoveInPlanService.GetMoveInData();
                if (moveInData != null)
                {
                    if (await App.MoveInPlanService.IsMMIOn())
                    {
                        requestReady = await App.MoveInPlanService.GetMMIRequestReady(moveInData.SecretToken, moveInData.ProspectID);
                    }

                    return MoveInAppApprovedForMmiType.Started;
                }

                List<ApplicationData> appListRes = await App.ApplicationService.GetApplications(false);
                // Keeps applications with detail data, an MMI token and a non-empty agent token;
                // this whole filtered list, not only the Paid ones, is what the confirmation page
                // receives.
                applicationList = appListRes.Where((ApplicationData a) => a != null && a.AppDetail != null && a.PropDetail.MMIToken != null && a.PropDetail.MMIToken.AgentToken != Guid.Empty).ToList();

                List<ApplicationData> approvedMmiList = applicationList.Where((ApplicationData a) => a.AppDetail.StatusGroup == AppStatusGroup.Paid).ToList();

                if (approvedMmiList.Count == 0)
                {
                    // No application with "Paid"
                    return MoveInAppApprovedForMmiType.None;
                }

                if (approvedMmiList.Count == 1)
                {
                    // One application with "Paid"
                    appData = approvedMmiList[0];
                    // Checked before ConnectorLogID, so an excluded agent gives ExcludedAgent even
                    // when the log ID is 0.
                    if (appData.PropDetail.MMIToken.MMIExcludedAgent)
                    {
                        return MoveInAppApprovedForMmiType.ExcludedAgent;
                    }

                    // A log ID of 0 sends the user to the connect page with appData rather than
                    // building move-in data.
                    if (appData.PropDetail.MMIToken.ConnectorLogID == 0)
                    {
                        return MoveInAppApprovedForMmiType.OneWithoutMmiObj;
                    }

                    moveInData = await App.MoveInPlanService.PopulateMoveInData(appData);
                    // When populating fails, None sends the user to the confirmation list instead.
                    if (moveInData == null)
                    {
                        return MoveInAppApprovedForMmiType.None;
                    }

                    if (await App.MoveInPlanService.IsMMIOn())
                    {
                        requestReady = await App.MoveInPlanService.GetMMIRequestReady(moveInData.SecretToken, moveInData.ProspectID);
                    }

                    return MoveInAppApprovedForMmiType.One;
                }

                // 2 or more applications with "Paid"
                return MoveInAppApprovedForMmiType.Multiple;
            });
        }

        private void AddGestures()
        {
            lblNo.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (isNavigating)
                    {
                        return;
                    }

                    isNavigating = true;

                    bool continueToLeave = await DisplayAlert("Are you sure?", "You're only 3 mins away from connecting to the best deals in the state and qualifying for FREE PIZZA!\n\nAre you sure you want to leave?", "Yes", "No");
                    if (continueToLeave)
                    {
                        // With moveInData null the comparison is false, so DisableLog only runs
                        // for a positive ApplicationID.
                        if (moveInData?.ApplicationID > 0)
                        {
                            await App.MoveInPlanService.DisableLog(moveInData.ApplicationID);
                        }

                        // Uses property ID 0 here, whereas the excluded-agent case passes the
                        // application's property ID.
                        await NavigationService.NavigateTo(new MoveInUnsubPage(0), shouldCloseCurrent: true);
                    }

                    // Reset whether the user answered Yes or No, so the label can be tapped again.
                    isNavigating = false;
                })
            });
        }

        private async void btnYes_Clicked(object sender, EventArgs e)
        {
            if (isNavigating)
            {
                return;
            }

            isNavigating = true;
            vm.IsLoading = true;

            // Process tasks
            if (appApprovedType != null)
            {
                await appApprovedType;
                // Reading Result cannot block here because the task has already been awaited.
                switch (appApprovedType.Result)
                {
                    // No navigation happens, so the user stays on this page.
                    case MoveInAppApprovedForMmiType.Started:
                        {
                            // Already started.
                            break;
                        }

                    // More than one Applications, or can not find Paid applications,
                    // go to the list
                    case MoveInAppApprovedForMmiType.None:
                    case MoveInAppApprovedForMmiType.Multiple:
                        {
                            await NavigationService.NavigateTo(new MoveInConfirmationPage(applicationList), shouldCloseCurrent: true);
                            break;
                        }

                    // One Paid application: open its request, or the connect page when it has none yet.
                    case MoveInAppApprovedForMmiType.One:
                        {
                            await App.MoveInPlanService.NavigateToMMIFlow(moveInData, string.Empty, requestReady);
                            break;
                        }
                    case MoveInAppApprovedForMmiType.OneWithoutMmiObj:
                        {
                            await App.MoveInPlanService.NavigateToMMIConnectPage(appData, string.Empty);
                            break;
                        }

                    // Show Unsubscribed page.
                    case MoveInAppApprovedForMmiType.ExcludedAgent:
                        {
                            await DisplayAlert("Sorry", "Can not connect utility services, please contact your agent.", "OK");
                            await NavigationService.NavigateTo(new MoveInUnsubPage(appData.AppDetail.PropertyID), shouldCloseCurrent: true);
                            break;
                        }
                }
            }

            // Also reached when appApprovedType is null, in which case the tap only toggles the
            // loading state.
            vm.IsLoading = false;
            isNavigating = false;
        }
    }
}
