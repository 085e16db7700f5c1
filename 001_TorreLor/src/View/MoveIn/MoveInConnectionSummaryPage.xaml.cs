/*
 * Shows a read-only summary of a move-in: the occupant's contact details and, for each selected
 * utility connection, the provider and connection date. The constructor binds a view model, sizes
 * the header image from the screen width, builds the XAML controls, then starts loading in the
 * background. PopulateData fetches the summary by token and writes it straight into named labels
 * on the UI thread, with the view model's IsLoading flag driving the loading state.
 */
using System;
using System.Threading.Tasks;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInConnectionSummaryPage : ContentPage
    {
        private MoveInConnectionSummaryPageViewModel vm;

        private MoveInData moveInData;

        public MoveInConnectionSummaryPage(MoveInData moveInData, MMIOccupant occupant, Guid secretToken)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // The page passes itself to the view model.
            this.vm = new MoveInConnectionSummaryPageViewModel(this);
            this.BindingContext = this.vm;
            this.moveInData = moveInData;
            // The image height is a fixed fraction of the main page's current width, so the image
            // keeps the same proportions on every screen size.
            this.vm.ImageHeight = Application.Current.MainPage.Width * 0.41585760517799353;
            this.InitializeComponent();
            // Loading is started but not awaited, so the constructor returns and the page can
            // appear before any summary data arrives.
            Task.Run(async () => await this.PopulateData(occupant, secretToken));
        }

        private async Task PopulateData(MMIOccupant occupant, Guid secretToken)
        {
            vm.IsLoading = true;
            var summary = await App.MoveInPlanService.GetSummary(secretToken);

            // With no summary the labels keep their XAML defaults and only the loading state is
            // cleared.
            if (summary == null) 
            {
                vm.IsLoading = false;
                return;
            }

            // PopulateData runs on a thread-pool thread, so label changes are queued to the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                lblName.Text = summary.FullName;
                lblAddress.Text = summary.Address;
                lblEmail.Text = summary.Email;
                lblMobile.Text = summary.Mobile;

                // Each plan fills and reveals the section for its connection type; a later plan of
                // the same type overwrites an earlier one, and other types are ignored.
                foreach(var plan in summary.SelectedPlans)
                {
                    switch(plan.ConnectionType)
                    {
                        case MMIConnectionType.Electricity:
                            lblElectricityProvider.Text = plan.ProviderName;
                            // A null connection date leaves the label text null; otherwise the
                            // format gives the day without a leading zero, the full month name and
                            // a four-digit year.
                            lblElectricityConnectionDate.Text = plan.ConnectionDate?.ToString("d MMMM yyyy");
                            slElectricity.IsVisible = true;
                            break;
                        case MMIConnectionType.Gas:
                            lblGasProvider.Text = plan.ProviderName;
                            lblGasConnectionDate.Text = plan.ConnectionDate?.ToString("d MMMM yyyy");
                            slGas.IsVisible = true;
                            break;
                        case MMIConnectionType.BottledGas:
                            lblBottledGasProvider.Text = plan.ProviderName;
                            lblBottledGasConnectionDate.Text = plan.ConnectionDate?.ToString("d MMMM yyyy");;
                            slBottledGas.IsVisible = true;
                            break;
                        default:
                            break;
                    }
                }
            });
            vm.IsLoading = false;
        }

        private async void btnDone_Clicked(object sender, EventArgs e)
        {
            // The loading flag stays set while the navigation back to the root page is awaited.
            vm.IsLoading = true;
            await NavigationService.NavigateToRoot();
            vm.IsLoading = false;
        }
    }
}
