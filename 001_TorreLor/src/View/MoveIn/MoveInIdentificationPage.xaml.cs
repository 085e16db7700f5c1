/*
 * Shows the identification step of a move-in flow. The constructor hands the move-in data, chosen
 * plans and submission object to a view model, then fills an embedded identity view from the
 * primary occupant. A change callback keeps the view model's mandatory-field flag in sync with
 * that view. On Next, the view's values are written into the submission through the view model,
 * and a MoveInExtraInfoPage is pushed with the same objects.
 */
using TorreLor.Model;
using TorreLor.ViewModel.MoveIn;
using MvvmHelpers.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Services;
using TorreLor.View.ContentViews;
using Newtonsoft.Json;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInIdentificationPage : ContentPage
    {
        MoveInIdentificationPageViewModel vm;
        private MMIRequestRetrieval requestRetrieval;
        private bool isNavigating = false;
        public MoveInIdentificationPage(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, List<MMIDefaultPlan> selectedPlans, MMIRequestSubmission submitData)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            vm = new MoveInIdentificationPageViewModel(this);
            BindingContext = vm;
            vm.moveInData = moveInData;
            vm.selectedPlans = selectedPlans;
            vm.submitData = submitData;
            this.requestRetrieval = requestRetrieval;
            InitializeComponent();

            // Must run after InitializeComponent, because it uses the named controls created
            // there, and after submitData is set above.
            PopulateIdentification();
            vm.HasMandatoryFields = ConfirmIdentityView.HasMandatoryFields();
            // The flag is computed once here, and the callback then recomputes it on every edit in
            // the identity view.
            ConfirmIdentityView.SetOnInformationChange(() =>
            {
                vm.HasMandatoryFields = ConfirmIdentityView.HasMandatoryFields();
            });
        }

        public void PopulateIdentification()
        {
            var identification = vm.submitData.PrimaryOccupant;
            lblIdentification.Text = "ID for " + identification.FirstName + " " + identification.LastName;

            // A null or empty Identifications list falls to the name-only overload, so only the
            // names are prefilled.
            if (identification.Identifications != null && identification.Identifications.Count > 0)
            {
                ConfirmIdentityView.PopulateIdentification(identification);
            } else
            {
                ConfirmIdentityView.PopulateIdentification(identification.FirstName, identification.LastName);
            }
            
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        private void ResetForm()
        {
            ConfirmIdentityView.ResetForm();
        }

        async void btnNext_Clicked(object sender, System.EventArgs e)
        {
            vm.IsLoading = true;
            // Yields for 50 ms so the loading state can be shown before the work below.
            await Task.Delay(50);

            vm.SetSubmitData(ConfirmIdentityView.GetIdTypeIndex(), ConfirmIdentityView.GetIdNumber(), ConfirmIdentityView.GetIssuedInIndex(), ConfirmIdentityView.GetIssuedList(), ConfirmIdentityView.GetExpiry(), ConfirmIdentityView.GetFirstName(), ConfirmIdentityView.GetMiddleName(), ConfirmIdentityView.GetLastName(), ConfirmIdentityView.GetRefNumber(), ConfirmIdentityView.GetMedicareCardColour());

            // The same submitData instance goes to the next page, so it carries the values just
            // set.
            await NavigationService.NavigateTo(new MoveInExtraInfoPage(vm.moveInData, requestRetrieval, vm.selectedPlans, vm.submitData), true);

            vm.IsLoading = false;

        }
    }
}
