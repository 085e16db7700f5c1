/*
 * Collects the disconnection address for a move-in. The constructor hands the move-in data, chosen
 * plans and submission to the view model, then wires the address control so each edit copies its
 * fields into the view model. On Next, the service checks the address before the submission is
 * built and the services page is opened. Otherwise an alert is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.ContentViews;
using TorreLor.ViewModel.MoveIn;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInDisconnectAddrPage : ContentPage
    {
        MoveInDisconnectAddrPageViewModel vm;
        MMIRequestRetrieval requestRetrieval;

        bool isNavigating;

        public MoveInDisconnectAddrPage(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, List<MMIDefaultPlan> selectedPlans, MMIRequestSubmission submitData)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // The view model is bound before InitializeComponent, so XAML bindings resolve against
            // it from the start.
            vm = new MoveInDisconnectAddrPageViewModel(this);
            BindingContext = vm;
            vm.moveInData = moveInData;
            vm.selectedPlans = selectedPlans;
            vm.submitData = submitData;
            this.requestRetrieval = requestRetrieval;

            // Must run before any DisconnectionAddress call, because that named control is created
            // here.
            InitializeComponent();

            // Seeds the mandatory-field flag so it is correct before the user edits anything.
            vm.DisconnectMandatoryFields = DisconnectionAddress.HasMandatoryFields();

            // Fires on every address change, so the view model's copies of the fields never lag
            // behind the control.
            DisconnectionAddress.SetOnAddressInformationChange(() =>
            {
                vm.DisconnectMandatoryFields = DisconnectionAddress.HasMandatoryFields();
                vm.DisconnectionStreetNumber = DisconnectionAddress.GetStreetNumber();
                vm.DisconnectionStreetName = DisconnectionAddress.GetStreetName();
                vm.DisconnectionSuburb = DisconnectionAddress.GetSuburb();
                vm.DisconnectionPostcode = DisconnectionAddress.GetPostcode();
                vm.DisconnectionState = DisconnectionAddress.GetState();
            });
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        async void btnNext_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;
            // The short pause gives the loading indicator a chance to render before the service
            // call.
            await Task.Delay(50);

            // Validation reads the values straight from the control rather than from the view
            // model's copies.
            if (await App.MoveInPlanService.IsAddressValid(DisconnectionAddress.GetStreetNumber(),
                                                   DisconnectionAddress.GetStreetName(),
                                                   DisconnectionAddress.GetSuburb(),
                                                   DisconnectionAddress.GetPostcode(),
                                                   DisconnectionAddress.GetState()))

            {
                var data = vm.SetSubmitData();

                // The retrieval request is passed through unchanged; only the submission is
                // rebuilt.
                await NavigationService.NavigateTo(new MoveInDisconnectServicesPage(
                vm.moveInData, requestRetrieval, vm.selectedPlans, data), true);
            }
            else
            {
                await DialogService.DisplayAlert("Invalid", "Sorry the address is invalid, please try again", "OK");
            }

            // Runs after either branch, clearing the indicator once navigation or the alert
            // completes.
            vm.IsLoading = false;
        }
    }
}
