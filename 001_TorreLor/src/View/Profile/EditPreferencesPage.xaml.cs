/*
 * Lets the user edit property-search preferences held in a view model that is bound as the page's
 * binding context. Tapping the property-type or features frame opens a child page, and that page's
 * save or confirm event writes the chosen list back into the view model and its NewPreferences. A
 * flag blocks a second tap from opening another page until this page appears again. Picker
 * handlers keep the min/max bed, bath and car ranges ordered, and picking who the user moves in
 * with resets types, features and ranges to presets. Confirm calls GetPreferences, runs the
 * optional callback and navigates back.
 */
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.NewUser;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Profile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditPreferencesPage : ContentPage
	{
        /// <summary>
        /// Optional callback run on confirm, after vm.GetPreferences() and before navigating back;
        /// when null, confirming only pops the page.
        /// </summary>
        Action callbackOnChanged = null;

        NewUserPreferencesPageViewModel vm;
        /// <summary>
        /// Set true just before a child page is pushed and cleared in OnAppearing, so the tap
        /// handlers are enabled again once the user returns here.
        /// </summary>
        bool isNavigating; // flag for checking if navigation is currently called / in progress

		public EditPreferencesPage(UserPreferencesModel preferences, Action callbackOnChanged = null)
        {
            this.callbackOnChanged = callbackOnChanged;

            vm = new NewUserPreferencesPageViewModel(this);
            vm.SetPreferences(preferences);
            this.BindingContext = vm;

            // Kept true until construction finishes, so any picker SelectedIndexChanged raised
            // while the XAML and bindings load is ignored by PMoveInWith_OnSelectedIndexChanged
            // and does not wipe the loaded preferences.
            vm.IsLoading = true;

            InitializeComponent();
            AddGestures();

            // hides 'Parking' section and content if 'ShowParking' is false
            if (!Culture.ShowParking){ slParking.IsVisible = false; }

            // shows features the user has chosen
            if (preferences.PropertyFeatureList.Count > 0)
            {
                // The phrase is built from vm.NewPreferences.PropertyFeatureList, not from the
                // preferences argument checked above; otherwise the label keeps its XAML text.
                lblFeatures.Text = BuildFeaturesPhrase();
            }

            vm.IsLoading = false;
        }
        protected override void OnAppearing()
        {
            // Clearing the flag here re-enables both frame taps after a child page is popped.
            isNavigating = false;
            base.OnAppearing();
        }

        private void AddGestures()
        {
            frPropertyType.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Drops repeated taps while a navigation is already under way.
                    if (isNavigating) { return; }

                    isNavigating = true;

                    var choosePropertyTypePage = new ChoosePropertyTypePage(vm.PropertySearchTypes);
                    choosePropertyTypePage.OnSave += (sender, e) =>
                    {
                        // The child page passes the chosen list as the event sender; the list is
                        // copied into both the view model and NewPreferences so GetPreferences
                        // sees it.
                        vm.PropertySearchTypes = (List<PropertyCategory>)sender;
                        vm.NewPreferences.PropertySearchTypes = vm.PropertySearchTypes;
                        // The view model is notified by property name so the bound property-type
                        // view refreshes.
                        vm.NotifyPropertyChanged("PropertySearchTypes");
                    };

                    NavigationService.NavigateTo(choosePropertyTypePage, true);
                }),
            });

            frFeatures.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (isNavigating) { return; }

                    isNavigating = true;

                    var editFeaturesPage = new EditFeaturesPage(vm.PropertyFeatures);
                    editFeaturesPage.OnConfirm += (sender, e) =>
                    {
                        vm.PropertyFeatures = (List<PropertyFeature>)sender;
                        vm.NewPreferences.PropertyFeatureList = vm.PropertyFeatures;

                        // shows features the user has chosen
                        lblFeatures.Text = this.BuildFeaturesPhrase();
                    };

                    NavigationService.NavigateTo(editFeaturesPage, true);
                }),
            });
        }

        /// <summary>
        /// Joins the features as "a, b and c", or returns "None" if the list is empty. For
        /// [Furnished, Pool, PetsAllowed], count 3: after the first item counter is 1, which is
        /// below 3, so ", " is added; after the second, counter equals 2 (count − 1), so " and " is
        /// added; after the third nothing is added, giving "be furnished, have a pool and allow
        /// pets". A feature not matched by the switch adds no words but still receives a separator.
        /// </summary>
        public string BuildFeaturesPhrase()
        {
            var phrase = "None";
            var featuresCount = vm.NewPreferences.PropertyFeatureList.Count;

            if (featuresCount > 0)
            {
                var featuresPhrase = new StringBuilder();
                var counter = 0;

                foreach (var feature in vm.NewPreferences.PropertyFeatureList)
                {
                    switch (feature)
                    {
                        case PropertyFeature.Furnished:
                            featuresPhrase.Append("be furnished");
                            break;
                        case PropertyFeature.PetsAllowed:
                            featuresPhrase.Append("allow pets");
                            break;
                        case PropertyFeature.Pool:
                            featuresPhrase.Append("have a pool");
                            break;
                        case PropertyFeature.BathTub:
                            featuresPhrase.Append("have a bathtub");
                            break;
                    }

                    counter++;

                    if (counter == (featuresCount - 1) && featuresCount > 1) // next feature is the last
                    {
                        featuresPhrase.Append(" and ");
                    }
                    else if (counter < featuresCount) // not last feature
                    {
                        featuresPhrase.Append(", ");
                    }
                }

                phrase = featuresPhrase.ToString();
            }

            return phrase;
        }

        /// <summary>
        /// async void because it is an event handler. The order matters: the preferences are
        /// gathered first, then the callback runs, then the page is popped.
        /// </summary>
        private async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;
            vm.GetPreferences();

            if (callbackOnChanged != null)
            {
                callbackOnChanged();
            }
            
            await NavigationService.NavigateBack(true);

            vm.IsLoading = false;
        }

        #region Occupants/Bedrooms/Bathrooms/Carspaces
        /// <summary>
        /// Each min/max handler moves the opposite bound so the minimum never exceeds the maximum.
        /// For example, choosing min beds 3 while max is 2 sets max to 3. If that assignment raises
        /// the other picker's handler, its condition already holds, so the two handlers do not
        /// loop.
        /// </summary>
        private void MinBedsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MinBeds > vm.MaxBeds) { vm.MaxBeds = vm.MinBeds; }
        }

        private void MaxBedsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MaxBeds < vm.MinBeds) { vm.MinBeds = vm.MaxBeds; }
        }

        private void MinCarsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MinCars > vm.MaxCars) { vm.MaxCars = vm.MinCars; }
        }

        private void MaxCarsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MaxCars < vm.MinCars) { vm.MinCars = vm.MaxCars; }
        }

        private void MaxBathsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MaxBaths < vm.MinBaths) { vm.MinBaths = vm.MaxBaths; }
        }

        private void MinBathsPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MinBaths > vm.MaxBaths) { vm.MaxBaths = vm.MinBaths; }
        }

        private void PMoveInWith_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignored while the page is loading, so initial binding does not overwrite the saved
            // preferences with a preset.
            if (vm.IsLoading == true)
                return;
            
            var categories = new List<PropertyCategory>();

            // The current lists are cleared in place. The label is set to the same "None" text
            // that BuildFeaturesPhrase returns for an empty list.
            vm.PropertySearchTypes.Clear();
            vm.PropertyFeatures.Clear();
            this.lblFeatures.Text = "None";

            // The picker items are ViewWrapper<MoveInWith>; a value not listed below leaves the
            // ranges unchanged and the categories empty.
            switch (((ViewWrapper<MoveInWith>)pMoveInWith.SelectedItem).Obj)
            {
                case MoveInWith.Single:
                    categories.Add(PropertyCategory.Unit);
            
                    vm.MinBeds = 1;
                    vm.MaxBeds = 1;
                    vm.MinBaths = 1;
                    vm.MaxBaths = 1;
                    vm.MinCars = 0;
                    // All four presets use the same car maximum of 11; only Family raises the car
                    // minimum, to 2.
                    vm.MaxCars = 11;
                    break;
                case MoveInWith.Couple:
                    categories.Add(PropertyCategory.Unit);
                    categories.Add(PropertyCategory.Townhouse);
            
                    vm.MinBeds = 1;
                    vm.MaxBeds = 2;
                    vm.MinBaths = 1;
                    vm.MaxBaths = 1;
                    vm.MinCars = 0;
                    vm.MaxCars = 11;
                    break;
                case MoveInWith.Friends:
                    categories.Add(PropertyCategory.House);
                    categories.Add(PropertyCategory.Townhouse);
            
                    vm.MinBeds = 2;
                    vm.MaxBeds = 4;
                    vm.MinBaths = 1;
                    vm.MaxBaths = 2;
                    vm.MinCars = 0;
                    vm.MaxCars = 11;
                    break;
                case MoveInWith.Family:
                    categories.Add(PropertyCategory.House);
                    categories.Add(PropertyCategory.Townhouse);
            
                    vm.MinBeds = 3;
                    vm.MaxBeds = 5;
                    vm.MinBaths = 1;
                    vm.MaxBaths = 2;
                    vm.MinCars = 2;
                    vm.MaxCars = 11;
                    break;
            }

            // A new list replaces the cleared one, so the property types match the chosen preset.
            vm.PropertySearchTypes = categories;
        }
        #endregion
    }
}
