/*
 * Second step of a move-in request: the constructor passes the move-in data, chosen plans and
 * partly filled submission to a view model. The next button asks that view model for an updated
 * submission and pushes the identification page with it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using TorreLor.CustomRenderers;
using Xamanimation;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInSecondApplicantPage : ContentPage
    {
        MoveInSecondApplicantPageViewModel vm;
        MMIRequestRetrieval requestRetrieval;
        bool isNavigating;
        public MoveInSecondApplicantPage(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, List<MMIDefaultPlan> selectedPlans, MMIRequestSubmission submitData)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // The view model gets a reference to this page and becomes the binding context before
            // InitializeComponent, so the XAML bindings resolve against it.
            this.vm = new MoveInSecondApplicantPageViewModel(this);
            BindingContext = vm;
            vm.moveInData = moveInData;
            vm.selectedPlans = selectedPlans;
            vm.submitData = submitData;
            // requestRetrieval stays on the page and is only passed on to the next page.
            this.requestRetrieval = requestRetrieval;
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }
        private async void btnNext_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;
            // The short await yields so the loading state can show before SetSubmitData runs.
            await Task.Delay(50);
            MMIRequestSubmission submitDataSecond = vm.SetSubmitData();
            await Services.NavigationService.NavigateTo(new MoveInIdentificationPage(vm.moveInData, requestRetrieval, vm.selectedPlans, submitDataSecond), true);
            vm.IsLoading = false;
        }
    }
}
