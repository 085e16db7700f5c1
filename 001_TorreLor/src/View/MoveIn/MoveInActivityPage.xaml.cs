/*
 * Shows a user's move-in activity as three collapsible lists (inspections, requests and
 * applications) and lets them confirm clearing it. The constructor prepares the view model and
 * bindings, wires a tap on each list's frame, starts a background load, and collapses every list.
 * The load fetches data off the UI thread, then fills list sources and count labels on the main
 * thread. Taps go through DisplayListView, which keeps at most one list open and sizes it from its
 * item count. The confirm button asks first, calls MoveInTenant, then picks a summary page from
 * the MMI request state.
 */
using System;
using TorreLor.ViewModel.MoveIn;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.Extensions;
using System.Threading.Tasks;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInActivityPage : ContentPage
    {

        #region Properties

        /// <summary>
        /// Fixed row height used to size an open list: four inspections give a HeightRequest of 4 *
        /// 70 = 280.
        /// </summary>
        static int listItemHeight = 70;

        #endregion

        #region Private
        /// <summary>
        /// Created in the constructor and used as the BindingContext, so the bindings and every
        /// method share this one instance.
        /// </summary>
        private MoveInActivityPageViewModel vm;
        #endregion

        #region Constructors

        public MoveInActivityPage(MoveInData moveInData)
        {
            vm = new MoveInActivityPageViewModel(this);
            vm.MoveInData = moveInData;
            // Starting at None means the DisplayListView(None) call below compares None with None
            // and keeps None, so all three lists start collapsed.
            vm.SelectedList = MoveInListView.None;
            BindingContext = vm;
            InitializeComponent();
            // Label text without a count until PopulateLists finishes and adds one.
            lblInspections.Text = Culture.Inspection + "s";
            AddGestures();
            // Returns at once; the lists fill later on the main thread.
            PopulateLists();
            // With nothing selected, every height ternary takes its zero branch, so no list's
            // Count is read before the data arrives.
            DisplayListView(MoveInListView.None);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Each tap passes its own list to DisplayListView, so tapping the open list's frame again
        /// closes it.
        /// </summary>
        private void AddGestures()
        {     
            frInspections.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command((object obj) =>
                {
                    DisplayListView(MoveInListView.Inspections);
                })
            });
            frRequests.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command((object obj) =>
                {
                    DisplayListView(MoveInListView.Requests);
                })
            });
            frApplications.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command((object obj) =>
                {
                    DisplayListView(MoveInListView.Applications);
                })
            });
        }

        private void PopulateLists()
        {
            // Zero heights keep the empty lists from taking space while loading.
            InspectionsListView.HeightRequest = 0;
            RequestsListView.HeightRequest = 0;
            ApplicationsListView.HeightRequest = 0;
            vm.IsLoading = true;
            // The load runs on a worker thread, so every view change afterwards is posted back
            // with BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                try
                {
                    await vm.PopulateUserActivity();
                }
                catch (Exception ex)
                {
                    Logger.LogError("MoveInActivityPage", "PopulateLists", ex);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        vm.IsLoading = false;
                        await DisplayAlert("Activity", "Unable to load your activity. Please try again.", "OK");
                    });
                    // Returning skips the block below, so the lists get no ItemsSource and the
                    // labels keep their text without counts.
                    return;
                }
                // Heights are not recomputed here; they change only when DisplayListView runs on
                // the next tap.
                Device.BeginInvokeOnMainThread(() =>
                {
                    InspectionsListView.ItemsSource = vm.InspectionList;
                    lblInspections.Text = Culture.Inspection + "s (" + vm.InspectionList.Count.ToString() + ")";
                    // The Show/Hide toggle appears only for a list that has items.
                    lblToggleInspections.IsVisible = vm.InspectionList.Count > 0;
                    RequestsListView.ItemsSource = vm.EnquiryList;
                    lblRequests.Text = "Requests (" + vm.EnquiryList.Count.ToString() + ")";
                    lblToggleRequests.IsVisible = vm.EnquiryList.Count > 0;
                    ApplicationsListView.ItemsSource = vm.ApplicationList;
                    lblApplications.Text = "Applications (" + vm.ApplicationList.Count.ToString() + ")";
                    lblToggleApplications.IsVisible = vm.ApplicationList.Count > 0;
                    // Cleared on the main thread only once the lists are shown.
                    vm.IsLoading = false;
                });
            });
        }

        private void DisplayListView(MoveInListView newSelectedList)
        {
            // Toggle rule: with Requests open, tapping Requests sets None and hides all lists,
            // while tapping Inspections opens only Inspections.
            if (vm.SelectedList == newSelectedList)
                vm.SelectedList = MoveInListView.None;
            else
                vm.SelectedList = newSelectedList;

            bool isInspectionVisible = vm.SelectedList == MoveInListView.Inspections;
            lblToggleInspections.Text = isInspectionVisible ? "Hide" : "Show";
            InspectionsListView.IsVisible = isInspectionVisible;
            // An open list gets exactly its rows' height, for example 3 * 70 = 210.
            InspectionsListView.HeightRequest = isInspectionVisible ? vm.InspectionList.Count * listItemHeight : 0;

            bool isRequestVisible = vm.SelectedList == MoveInListView.Requests;
            lblToggleRequests.Text = isRequestVisible ? "Hide" : "Show";
            RequestsListView.IsVisible = isRequestVisible;
            RequestsListView.HeightRequest = isRequestVisible ? vm.EnquiryList.Count * listItemHeight : 0;

            bool isApplicationVisible = vm.SelectedList == MoveInListView.Applications;
            lblToggleApplications.Text = isApplicationVisible ? "Hide" : "Show";
            ApplicationsListView.IsVisible = isApplicationVisible;
            ApplicationsListView.HeightRequest = isApplicationVisible ? vm.ApplicationList.Count * listItemHeight : 0;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The try covers the whole flow, so a failure in any await ends loading and shows an alert
        /// instead of escaping the handler.
        /// </summary>
        async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            try
            {
                bool result = await DisplayAlert("Clear Activity", "Are you sure you want to cancel all your activity?", "Yes", "No");
                if (result)
                {
                    vm.IsLoading = true;

                    // The MMI check is made before MoveInTenant, and MoveInTenant runs whatever it
                    // returns.
                    bool fMMIOn = await vm.IsMMIOn();
                    await vm.MoveInTenant();

                    if (fMMIOn)
                    {
                        MMIRequestReady loRequestReady = await vm.GetMMIRequestReady();

                        // Only Processing or Ready can lead to the success summary; Empty, Fatal
                        // and Completed go to the standard summary.
                        switch (loRequestReady.RequestReadyStatus)
                        {
                            case MMIRequestReadyStatus.Empty:
                            case MMIRequestReadyStatus.Fatal:
                                await NavigationService.NavigateTo(new MoveInStandardSummaryPage(vm.MoveInData.Address));
                                break;
                            case MMIRequestReadyStatus.Processing:
                            case MMIRequestReadyStatus.Ready:
                                // An ApplicationID of zero falls back to the standard summary.
                                if (vm.MoveInData.ApplicationID != 0)
                                    await NavigationService.NavigateTo(new MoveInSuccessSummaryPage(vm.MoveInData, false, loRequestReady));
                                else
                                    await NavigationService.NavigateTo(new MoveInStandardSummaryPage(vm.MoveInData.Address));
                                break;
                            case MMIRequestReadyStatus.Completed:
                                await NavigationService.NavigateTo(new MoveInStandardSummaryPage(vm.MoveInData.Address));
                                break;
                            // Any other status navigates nowhere, so the user stays here once
                            // loading is cleared.
                            default:
                                break;
                        }
                    }
                    else
                        await NavigationService.NavigateTo(new MoveInStandardSummaryPage(vm.MoveInData.Address));
                    // Not reached on an exception; the catch below ends the Processing indicator.
                    vm.IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInActivityPage", "btnConfirm_Clicked", ex);
                vm.IsLoading = false;
                await DisplayAlert("Clear Activity", "Something went wrong. Please try again.", "OK");
            }
        }

        #endregion
    }
}
