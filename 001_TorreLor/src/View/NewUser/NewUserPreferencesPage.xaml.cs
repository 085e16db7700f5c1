/*
 * Collects a new user's search preferences through a view model filled from the passed-in
 * preferences and bound to the page. Bed, car and bath pickers keep each min/max pair ordered.
 * Tapping the property-type frame opens a chooser page, and its save refreshes the view model.
 * Confirming hands the gathered preferences to OnConfirm subscribers, then navigates back.
 */
using System;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.NewUser;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.NewUser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUserPreferencesPage : ContentPage
    {
        /// <summary>
        /// Raised with the preferences object as sender and null event args, so subscribers must
        /// cast sender to read them.
        /// </summary>
        public event EventHandler OnConfirm;

        NewUserPreferencesPageViewModel vm;

        /// <summary>
        /// Set on the first tap and cleared in OnAppearing, so repeated taps before the chooser
        /// shows push only one page.
        /// </summary>
        bool isNavigating;

        public NewUserPreferencesPage(UserPreferencesModel preferences)
        {
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "");

            // The view model is created, filled and set as BindingContext before
            // InitializeComponent, so the XAML bindings read the filled values.
            vm = new NewUserPreferencesPageViewModel(this);

            vm.SetPreferences(preferences);

            BindingContext = vm;

            InitializeComponent();
            AddGestures();

            // Focus is posted to the main thread because the command may run off it.
            vm.FocusPickerCommand = new Command<CustomPicker>(picker => { Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { picker.Focus(); }); });

            if (!Culture.ShowParking)
            {
                slParking.IsVisible = false;
            }
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        private void AddGestures()
        {
            frPropertyType.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (isNavigating)
                        return;

                    isNavigating = true;

                    var propertyTypesPage = new Profile.ChoosePropertyTypePage();
                    propertyTypesPage.OnSave += (sender, e) =>
                    {
                        // Reads the saved types from App.User.Preferences, not from the chooser,
                        // then raises the change by hand so the bound view updates.
                        vm.PropertySearchTypes = App.User.Preferences.PropertySearchTypes;
                        vm.NotifyPropertyChanged(nameof(vm.PropertySearchTypes));
                    };

                    NavigationService.NavigateTo(propertyTypesPage, true);
                })
            });
        }

        private async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;

            var prefs = vm.GetPreferences();

            OnConfirm?.Invoke(prefs, null);

            await NavigationService.NavigateBack(true);

            vm.IsLoading = false;
        }

        /// <summary>
        /// A new min above the max pulls the max up, e.g. MinBeds 4 with MaxBeds 2 sets MaxBeds to
        /// 4; each max handler mirrors this downward.
        /// </summary>
        private void MinBedsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MinBeds > vm.MaxBeds)
            {
                vm.MaxBeds = vm.MinBeds;
            }
        }

        private void MaxBedsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MaxBeds < vm.MinBeds)
            {
                vm.MinBeds = vm.MaxBeds;
            }
        }

        private void MinCarsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MinCars > vm.MaxCars)
            {
                vm.MaxCars = vm.MinCars;
            }
        }

        private void MaxCarsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MaxCars < vm.MinCars)
            {
                vm.MinCars = vm.MaxCars;
            }
        }

        private void MaxBathsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MaxBaths < vm.MinBaths)
            {
                vm.MinBaths = vm.MaxBaths;
            }
        }

        private void MinBathsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MinBaths > vm.MaxBaths)
            {
                vm.MaxBaths = vm.MinBaths;
            }
        }
    }
}
