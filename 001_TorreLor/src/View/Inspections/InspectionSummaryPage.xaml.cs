/*
 * Shows an inspection summary list bound to a view model created with this page. Tapping a row
 * opens the property page for that row's property and inspection, and a button opens the
 * inspection list. Navigation errors are logged instead of thrown.
 */
using System;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Property;
using TorreLor.ViewModel.Inspections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Inspections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionSummaryPage : ContentPage
    {
        private bool isNavigating = false;
        private InspectionSummaryPageViewModel vm;

        public InspectionSummaryPage()
        {
            // The view model is built and bound before InitializeComponent, so the XAML bindings
            // find it.
            vm = new InspectionSummaryPageViewModel(this);
            Title = vm.Inspection + " Summary";
            BindingContext = vm;
            InitializeComponent();
            AddTapCommand();
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        private void AddTapCommand()
        {
            lvInspectionSummary.ItemTapped += async (sender, e) =>
            {
                try
                {
                    // A tapped item that is not InspectionData throws here, and the catch below
                    // logs it.
                    PropertyModel property = ((InspectionData)e.Item).PropDetail;
                    InspectionModel inspection = ((InspectionData)e.Item).InspDetail;
                    // Casting null to EnquiryModel selects the PropertyPage constructor that takes
                    // an enquiry.
                    await NavigationService.NavigateTo(new PropertyPage(property, (EnquiryModel)null, inspection), true);
                }
                catch (Exception ex)
                {
                    Logger.LogError("InspectionSummaryPage", "lvInspectionSummary.ItemTapped", ex);
                }
            };
        }

        private async void btnOpenInspectionPage(object sender, EventArgs e)
        {
            try
            {
                // An exception leaving an async void handler cannot be awaited by its caller, so
                // it is caught and logged here.
                await NavigationService.NavigateToInspectionListPage();
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionSummaryPage", "btnOpenInspectionPage", ex);
            }
        }
    }
}
