/*
 * Shows the details of one property application and lets the user open a map, contact the agent or
 * withdraw the application. The constructor builds the view model from the given data, binds it
 * and subscribes to the map's load event and the image view's property-updated event. When the map
 * loads, it gets a single pin for the property. Both navigation actions share the isNavigating
 * flag, which OnAppearing clears. Withdrawal asks for confirmation, calls the application service,
 * runs the optional callback on success and then returns to the previous page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Applications {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ApplicationPage : global::Xamarin.Forms.ContentPage {

        /// <summary>
        /// Optional callback, run only after the service returns a withdrawn application, so the
        /// opening page can react.
        /// </summary>
        System.Func<System.Threading.Tasks.Task> onApplicationWithdrawn;

        private ViewModel.Applications.ApplicationPageViewModel vm;
        /// <summary>
        /// Set before a page is pushed and cleared in OnAppearing, so repeated taps push only one
        /// page.
        /// </summary>
        bool isNavigating;

        public ApplicationPage(Model.ApplicationData appData, System.Func<System.Threading.Tasks.Task> onApplicationWithdrawn = null) {
            this.onApplicationWithdrawn = onApplicationWithdrawn;
            NavigationPage.SetBackButtonTitle(this, "");

            vm = new ViewModel.Applications.ApplicationPageViewModel(this);
            vm.ApplicationData = appData;

            // appData and its PropDetail must be non-null, or this line throws.
            Title = vm.ApplicationData.PropDetail.Address;
            BindingContext = vm;

            InitializeComponent();

            AddGestures();
            // Subscribed after InitializeComponent, because the named elements exist only from
            // then on.
            PropertyMap.OnNativeMapLoaded += PropertyMap_OnNativeMapLoaded;
            PropertyImageView.OnPropertyUpdated += PropertyImageView_OnPropertyUpdated;
        }
        protected override void OnAppearing() {
            isNavigating = false;
            base.OnAppearing();
            cvContactAgentView.OnAppearing();
        }
        protected override bool OnBackButtonPressed() {
            // Handlers are removed here so the map and image view no longer call into this page.
            PropertyMap.OnNativeMapLoaded -= PropertyMap_OnNativeMapLoaded;
            PropertyImageView.OnPropertyUpdated -= PropertyImageView_OnPropertyUpdated;
            return base.OnBackButtonPressed();
        }
        void AddGestures() {
            slMapOverlay.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => {
                if (isNavigating) return;
                isNavigating = true;

                await Services.NavigationService.NavigateTo(new View.Property.MapPage(vm.ApplicationData.PropDetail), true);
            }) });
        }
        void PropertyMap_OnNativeMapLoaded() {
            PropertyMap.OnNewPropertySearch?.Invoke();
            PropertyMap.SelectedProperty = null;
            PropertyMap.Pins.Clear();
            PropertyMap.AddPropertyPin(vm.ApplicationData.PropDetail);

            // Index 0 is the pin just added after clearing, and the view is centred on it with a
            // 500 metre radius.
            var mapSpan = Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(PropertyMap.PropertyPins[0].Pin.Position, new Xamarin.Forms.Maps.Distance(500));
            PropertyMap.MoveToRegion(mapSpan);
            PropertyMap.NudgeMap();
        }
        void PropertyImageView_OnPropertyUpdated(object sender, bool removeProperty) {
            // The sender must be a PropertyModel, or the cast throws.
            var prop = (Model.PropertyModel)sender;
            vm.ApplicationData.PropDetail = prop;
        }
        protected async void btnWithdrawApplication_Clicked(object sender, EventArgs e) {
            try {
                // A withdrawal already in progress makes further taps do nothing.
                if (vm.IsLoading)
                    return;

                var confirm = await DisplayAlert("Please confirm", "Are you sure you wish to withdraw your application?", "Yes", "No");
                if (confirm) {
                    vm.IsLoading = true;
                    Model.ApplicationData returnedApp = null;
                    if (vm.ApplicationData != null) {
                        returnedApp = await App.ApplicationService.WithdrawApplication(vm.ApplicationData);
                    }
                    // A null result means the withdrawal failed, and a toast is shown instead of
                    // running the callback.
                    if (returnedApp != null) {
                        vm.ApplicationData = returnedApp;
                        onApplicationWithdrawn?.Invoke();
                    }
                    else
                        Services.DialogService.ShowToast("Sorry we couldn't withdraw your application. Please try again");
                    vm.IsLoading = false;

                    // The page returns to the previous one whether or not the withdrawal
                    // succeeded.
                    await Services.NavigationService.NavigateBack(true);
                    vm.IsLoading = false;
                }
            }
            catch (Exception ex) {
                // Any exception is logged and the loading state is cleared so the button works
                // again.
                Extensions.Logger.LogError("ApplicationPage", "btnWithdrawApplication_Clicked", ex);
                vm.IsLoading = false;
            }
        }
        protected async void btnContact_Agent(object sender, EventArgs e) {
            if (isNavigating) return;
            isNavigating = true;

            await Services.NavigationService.NavigateTo(new View.Property.ContactAgentPage(vm.ApplicationData.PropDetail, false), true);
        }
    }
}
