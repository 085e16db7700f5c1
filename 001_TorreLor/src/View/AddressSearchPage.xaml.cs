/*
 * Lets the user pick an Australian address: typing in the places search bar shows a spinner until
 * autocomplete predictions arrive, then lists them in results_list. Picking a prediction loads the
 * full place with the Google Maps API key, turns it into a SuburbModel, raises AddressSelected and
 * navigates back. When a search returns no predictions, the view model reveals a manual-entry
 * button that raises ManualAddressSelected instead. Subscribers attach to the events before the
 * page is shown.
 */
using System;
using MvvmHelpers;
using DurianCode.PlacesSearchBar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressSearchPage : ContentPage
    {
        /// <summary>
        /// Set by ParseAddress just before OnAddressSelected runs, and sent as the sender of
        /// AddressSelected rather than in its event args.
        /// </summary>
        private SuburbModel addressSelected;
        public AddressSearchPageViewModel vm;

        public event EventHandler AddressSelected;
        public event EventHandler AddressCancelled;
        public event EventHandler ManualAddressSelected;

        public AddressSearchPage()
        {
			NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            vm = new AddressSearchPageViewModel (this);
            this.BindingContext = vm;

            this.search_bar.Type = PlaceType.Address;
				//Search Bar setup
				search_bar.PlacesRetrieved += Search_Bar_PlacesRetrieved;
				search_bar.TextChanged += Search_Bar_TextChanged;
				search_bar.MinimumSearchText = 2;
				// Google Places component filter that limits predictions to Australia.
				search_bar.Components = new Components("country:au");

            results_list.ItemSelected += Results_List_ItemSelected;
        }

        protected override async void OnAppearing()
        {
            //Set up correct API key for google search
            string key = await KeyService.Instance.GetGoogleMapsApiKey();
            // An empty key disables the search bar, but the key is still assigned and focus still
            // requested.
            if (key.IsEmpty())
            {
                    search_bar.IsEnabled = false;
            }
            search_bar.ApiKey=key;

            //Set focus on this controle to show keyboard
            search_bar.Focus();

            base.OnAppearing();
        }


       private void Search_Bar_PlacesRetrieved(object sender, AutoCompleteResult result)
        {
            results_list.ItemsSource = result.AutoCompletePlaces;
            spinner.IsRunning = false;
            spinner.IsVisible = false;
            // A null or empty prediction list keeps results_list hidden and shows the
            // manual-address button.
            if (result.AutoCompletePlaces != null && result.AutoCompletePlaces.Count > 0)
            {
                vm.BtnManualVisible = false;
                results_list.IsVisible = true;
            }
            else
            {
                 vm.BtnManualVisible = true;
            }
        }

        private void Search_Bar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any non-empty text hides the list and shows the spinner until PlacesRetrieved hides
            // it again; clearing the text restores the list.
            if(!string.IsNullOrEmpty(e.NewTextValue))
            {
                results_list.IsVisible = false;
                spinner.IsVisible = true;
                spinner.IsRunning = true;
            }
            else
            {
                results_list.IsVisible = true;
                spinner.IsRunning = false;
                spinner.IsVisible = false;
            }
        }

         private async void Results_List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with null, so this guard ends
            // that second call.
            if (e.SelectedItem == null)
            {
                return;
            }

            AutoCompletePrediction prediction = (AutoCompletePrediction)e.SelectedItem;
            //clear selection
            results_list.SelectedItem = null;

            //Get place object
            var key = await KeyService.Instance.GetGoogleMapsApiKey();
            
            // With no key the selection is dropped silently and the page stays open.
            if (key.IsEmpty())
            {
                return;
            }
            
            Place place = await Places.GetPlace(prediction.Place_ID, key);

            // If the place lookup returns null, no event is raised and the page stays open.
            if(place !=null)
            {
				ParseAddress(place, prediction);
                OnAddressSelected();
            }
        }

		private void OnAddressSelected()
		{
			// Handlers must cast sender to SuburbModel to read the chosen address.
			AddressSelected?.Invoke(this.addressSelected, EventArgs.Empty);
			// Navigation is not awaited; any failure is only passed to LoggerService.TrackError.
			NavigationService.NavigateBack(true).SafeFireAndForget(ex => LoggerService.TrackError(ex));
		}

		private void OnAddressCancelled()
		{
			AddressCancelled?.Invoke(this, EventArgs.Empty);
			NavigationService.NavigateBack(true).SafeFireAndForget(ex => LoggerService.TrackError(ex));
		}

        private void ParseAddress(Place place)
        {
            this.addressSelected = new SuburbModel(place);
        }

	    private void ParseAddress(Place place, AutoCompletePrediction prediction)
	    {
		    this.addressSelected = new SuburbModel(place, prediction);
	    }

        private void ButtonManualAddress_Clicked(object sender, EventArgs e)
        {
            // Raised with the page as sender and no address, so subscribers provide their own
            // entry form.
            ManualAddressSelected?.Invoke(this, EventArgs.Empty);
            NavigationService.NavigateBack(true).SafeFireAndForget(ex => LoggerService.TrackError(ex));
        }
    }
}
