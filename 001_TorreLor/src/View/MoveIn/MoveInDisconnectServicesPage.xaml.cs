/*
 * Shows which of the chosen move-in plans need an old service disconnected. The constructor copies
 * the move-in data, selected plans, submission data and each connection type's disconnection
 * providers onto a view model bound to the page. It then reveals one frame per connection type
 * found in the selected plans, preselects a provider for each, and wires taps on frames to toggles
 * and pickers. The Next button builds submission data from the view model and opens the consent
 * page only when that page's setup succeeds.
 */
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInDisconnectServicesPage : ContentPage
    {
        /// <summary>
        /// View model bound to this page. It holds the plan data, the disconnect toggles and the
        /// chosen providers that the Next handler reads back.
        /// </summary>
        MoveInDisconnectServicesPageViewModel vm;
        /// <summary>
        /// Kept so PopulateControl can read each connection type's providers after the XAML is
        /// loaded.
        /// </summary>
        MMIRequestRetrieval requestRetrieval;
        bool isNavigating;

        public MoveInDisconnectServicesPage(
            MoveInData moveInData,
            MMIRequestRetrieval requestRetrieval,
            List<MMIDefaultPlan> selectedPlans,
            MMIRequestSubmission submitData
            )
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // The view model gets a reference to this page, and it is bound before any of its
            // properties are set.
            vm = new MoveInDisconnectServicesPageViewModel(this);
            BindingContext = vm;
            vm.moveInData = moveInData;
            vm.selectedPlans = selectedPlans;
            vm.submitData = submitData;
            vm.ElectricityDisconnectionProviders = requestRetrieval.ConnectionDetails.ElectricityDetails.DisconnectionProviders;
            vm.NaturalGasDisconnectionProviders = requestRetrieval.ConnectionDetails.GasDetails.DisconnectionProviders;
            vm.BottledGasDisconnectionProviders = requestRetrieval.ConnectionDetails.BottledGasDetails.DisconnectionProviders;
            this.requestRetrieval = requestRetrieval;
            // Must run before PopulateControl and AddGestures, since the named frames and pickers
            // they use are only created here.
            InitializeComponent();
            PopulateControl();
            AddGestures();
        }

        protected override void OnAppearing()
        {
            // Reset every time the page becomes visible again, including when the user comes back
            // from a later page.
            isNavigating = false;
            base.OnAppearing();
        }

        /// <summary>
        /// A frame is made visible only when at least one selected plan has that connection type.
        /// For example, plans for Electricity and BottledGas leave the natural gas frame at its
        /// XAML visibility.
        /// </summary>
        private void PopulateControl()
        {
            if (vm.selectedPlans.Exists(plan => plan.ConnectionType == MMIConnectionType.Electricity))
            {
                frDisconnectElectricity.IsVisible = true;
                // The provider list is built from the Values of the retrieved disconnection
                // providers, in the order that collection returns them.
                vm.ElectricityProviderList = requestRetrieval.ConnectionDetails.ElectricityDetails.DisconnectionProviders.Values.ToList();
                // With no providers, the list stays empty and no provider is preselected;
                // otherwise the first entry is chosen by default.
                if (vm.ElectricityProviderList.Count > 0)
                {
                    vm.ElectricityProvider = vm.ElectricityProviderList[0];
                }
            }
            if (vm.selectedPlans.Exists(plan => plan.ConnectionType == MMIConnectionType.Gas))
            {
                frDisconnectNaturalGas.IsVisible = true;
                vm.NaturalGasProviderList = requestRetrieval.ConnectionDetails.GasDetails.DisconnectionProviders.Values.ToList();
                if (vm.NaturalGasProviderList.Count > 0)
                {
                    vm.NaturalGasProvider = vm.NaturalGasProviderList[0];
                }
            }
            if (vm.selectedPlans.Exists(plan => plan.ConnectionType == MMIConnectionType.BottledGas))
            {
                frDisconnectBottledGas.IsVisible = true;
                vm.BottledGasProviderList = requestRetrieval.ConnectionDetails.BottledGasDetails.DisconnectionProviders.Values.ToList();
                if (vm.BottledGasProviderList.Count > 0)
                {
                    vm.BottledGasProvider = vm.BottledGasProviderList[0];
                }
            }
        }

        /// <summary>
        /// Tapping a service frame flips its disconnect flag. Tapping a date or provider frame
        /// focuses the picker inside it.
        /// </summary>
        private void AddGestures()
        {
            frDisconnectElectricity.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => vm.DisconnectElectricity = !vm.DisconnectElectricity)
            });

            frDisconnectNaturalGas.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => vm.DisconnectNaturalGas = !vm.DisconnectNaturalGas)
            });

            frDisconnectBottledGas.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => vm.DisconnectBottledGas = !vm.DisconnectBottledGas)
            });

            // The focus call is queued on the main thread, because it touches a UI control.
            frDisconnectElectricityDate.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Device.BeginInvokeOnMainThread(() =>
                {
                    dpDisconnectElectricityDate.Focus();
                }))
            });
            frElectricityProvider.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Device.BeginInvokeOnMainThread(() =>
                {
                    bpElectricityProvider.Focus();
                }))
            });
            frDisconnectNaturalGasDate.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Device.BeginInvokeOnMainThread(() =>
                {
                    dpDisconnectNaturalGasDate.Focus();
                }))
            });
            frNaturalGasProvider.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Device.BeginInvokeOnMainThread(() =>
                {
                    bpNaturalGasProvider.Focus();
                }))
            });
            frDisconnectBottledGasDate.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Device.BeginInvokeOnMainThread(() =>
                {
                    dpDisconnectBottledGasDate.Focus();
                }))
            });
            frBottledGasProvider.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Device.BeginInvokeOnMainThread(() =>
                {
                    bpBottledGasProvider.Focus();
                }))
            });
        }

        /// <summary>
        /// Turns the view model's state into submission data and passes it, with the move-in data
        /// and plans, to a new consent page.
        /// </summary>
        async void btnNext_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;
            // Awaiting hands control back to the UI loop for 50 ms before the synchronous
            // SetSubmitData call runs.
            await Task.Delay(50);

            var submitData = vm.SetSubmitData();
            var consentPage = new MoveInConsentPage(vm.moveInData, vm.selectedPlans, submitData, null);
            // Navigation happens only if InitConsent reports true; otherwise the user stays on
            // this page.
            if (await consentPage.InitConsent())
            {
                await NavigationService.NavigateTo(consentPage, true);
            }
            // Cleared whether or not navigation took place.
            vm.IsLoading = false;
        }
    }
}
