/*
 * Code-behind for a move-in step where the main applicant's details are entered. The constructor
 * builds the view model, hands it the move-in data and the plan list, and keeps the retrieval
 * request, connection type and bottled gas count for later steps. Tapping frames focuses the title
 * picker or opens the date picker, or toggles the second applicant flag. Next asks the view model
 * for a submission object, then opens the second applicant page or the identification page
 * depending on that flag. Leaving by either back path first removes plans of this page's
 * connection type from the plan list.
 */
using TorreLor.Behaviors;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInMainApplicantPage : ContentPage
    {
        MoveInMainApplicantPageViewModel vm;
        MMIRequestRetrieval requestRetrieval;
        MMIConnectionType connectionType;
        int noOfBottledGas;
        /// <summary>
        /// Stops repeated back taps from starting more than one navigation; OnAppearing resets it
        /// so the page can go back again once it is shown anew.
        /// </summary>
        bool isNavigating;
        public MoveInMainApplicantPage(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, List<MMIDefaultPlan> selectedPlans, MMIConnectionType connectionType, int noOfBottledGas)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            vm = new MoveInMainApplicantPageViewModel(this, selectedPlans, connectionType);
            vm.Page_OnBackClicked = new Command(async () =>
            {
                if (isNavigating)
                {
                    return;
                }

                isNavigating = true;

                if ((vm.selectedPlans?.Count ?? 0) > 0)
                {
                    // The list is the same object the caller passed in, so removing the plans for
                    // this connection type also removes them from the caller's copy.
                    vm.selectedPlans.RemoveAll(plan => plan.ConnectionType == connectionType);
                }

                await TorreLor.Services.NavigationService.NavigateBack(true);
            });
            BindingContext = vm;
            vm.moveInData = moveInData;
            vm.selectedPlans = selectedPlans;
            this.requestRetrieval = requestRetrieval;
            this.connectionType = connectionType;
            this.noOfBottledGas = noOfBottledGas;

            // Must run before AddGestures, because the frames and pickers it touches are created
            // here.
            InitializeComponent();

            AddGestures();
        }

        public bool PopulateOccupant()
        {
            // Returns the view model's result of loading occupant data from the retrieval request.
            return vm.GetOccupant(requestRetrieval);
        }

        #region Overrides
        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }
        protected override bool OnBackButtonPressed()
        {
            // The hardware back button strips plans in the same way as the on-screen back command,
            // but without the isNavigating guard, and then leaves the pop to the base class.
            if ((vm.selectedPlans?.Count ?? 0) > 0)
            {
                vm.selectedPlans.RemoveAll(plan => plan.ConnectionType == connectionType);
            }

            return base.OnBackButtonPressed();
        }
        #endregion

        #region Methods
        void AddGestures()
        {
            frMainTitle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bpMainTitle.Focus();
                    });
                })
            });

            frMainApplicantDOB.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // To open the date picker
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Seeds the picker with today's date minus twenty years, with the time
                        // part removed by Date.
                        dpMainApplicantDOB.NullableDate = DateTime.Now.AddYears(-20).Date;
                        dpMainApplicantDOB.IsVisible = true;
                        dpMainApplicantDOB.Focus();
                    });
                })
            });

            frSecondApplicant.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.SecondApplicant = !vm.SecondApplicant;
                })
            });
        }
        #endregion

        #region Events
        private async void btnNext_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;
            // A short pause lets the loading indicator show before the view model work starts.
            await Task.Delay(50);

            // To pre-save the details and pass to the next page
            MMIRequestSubmission mmiRequestSubmission = await vm.SetSubmitData(requestRetrieval, noOfBottledGas);

            if (vm.SecondApplicant)
            {
                await NavigationService.NavigateTo(new MoveInSecondApplicantPage(vm.moveInData, requestRetrieval, vm.selectedPlans, mmiRequestSubmission), true);
            }
            else
            {
                await NavigationService.NavigateTo(new MoveInIdentificationPage(vm.moveInData, requestRetrieval, vm.selectedPlans, mmiRequestSubmission), true);
            }

            // Loading is cleared only after the navigation await returns.
            vm.IsLoading = false;
        }

        void dpMainApplicantDOB_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Copies the picked Date into NullableDate when the picker loses focus, so the chosen
            // value replaces the seeded one.
            dpMainApplicantDOB.NullableDate = ((CustomDatePicker)sender).Date;
        }
        #endregion
    }
}
