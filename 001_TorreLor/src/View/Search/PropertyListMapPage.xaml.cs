/*
 * Shows a filtered list of property matches both as pins on a map and as a swipeable carousel
 * below it, and keeps the two in step. Loading goes through PopulatePropertyList, which fetches
 * matches from the property service, filters and sorts them through the view model, then rebinds
 * the carousel and rebuilds the pins on the main thread. A carousel swipe runs
 * ExecutePropertySelectedCommand, which highlights and centres the pin, while a pin tap moves the
 * carousel, which raises the same command. Choosing the property that is already selected opens
 * its detail page. Map events are attached on construction and on each appearing, and detached on
 * disappearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.Search;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Search
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyListMapPage : ContentPage
    {
        /// <summary>
        /// Holds the property list and the IsLoading and IsNavigating flags that the methods below
        /// read and set.
        /// </summary>
        private readonly PropertyListMapPageViewModel vm;
        /// <summary>
        /// Radius in kilometres used to centre the map on one selected property.
        /// </summary>
        private const double MapZoomLevel = 0.5;

        /// <summary>
        /// The view model gets this page and the two callbacks, so its commands run
        /// ExecutePropertySelectedCommand and ExecuteRefreshCommand here.
        /// </summary>
        public PropertyListMapPage(List<PropertyModel> propertyList)
        {
            InitializeComponent();

            BindingContext = vm = new PropertyListMapPageViewModel(this, propertyList, 
                ExecutePropertySelectedCommand, ExecuteRefreshCommand);

            Subscribe();
        }
        ~PropertyListMapPage()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            // Detaching first means repeated calls, from the constructor and then every
            // OnAppearing, leave each handler attached once; removing a handler that is not
            // attached does nothing.
            this.Unsubscribe();
            PropertyListMap.OnNativeMapLoaded += PropertyListMap_OnNativeMapLoaded;
            PropertyListMap.OnPropertySelectedFromMap += PropertyListMap_OnPropertySelected;
        }
        private void Unsubscribe()
        {
            PropertyListMap.OnNativeMapLoaded -= PropertyListMap_OnNativeMapLoaded;
            PropertyListMap.OnPropertySelectedFromMap -= PropertyListMap_OnPropertySelected;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A reload, with a forced fetch, happens only when the view model reports changed
            // preferences.
            if (vm.UserPreferencesChanged())
            {
                await PopulatePropertyList(true);
            }

            this.Subscribe();
        }

        /// <summary>
        /// Searches the area currently on screen; the IsLoading check ignores the command while a
        /// load is running.
        /// </summary>
        private async void ExecuteRefreshCommand()
        {
            if (vm.IsLoading) { return; }

            vm.IsLoading = true;

            try
            {
                // The visible region is stored as the search area before reloading, and the map is
                // moved back to it afterwards, because the reload rebuilds pins and may shift the
                // view.
                var mapSpan = PropertyListMap.VisibleRegion;
                if (mapSpan == null) { return; } // Ignore if map is not yet initialised.
                App.PropertyService.SetMapSpan(mapSpan);

                await PopulatePropertyList(true);

                Device.BeginInvokeOnMainThread(() => PropertyListMap.MoveToRegion(mapSpan));
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                vm.IsLoading = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            this.Unsubscribe();
        }
        
        /// <summary>
        /// forceRefresh is passed to the property service; maintainPropertySelection keeps the
        /// carousel on the property it showed before the reload.
        /// </summary>
        private async Task PopulatePropertyList(bool forceRefresh, bool maintainPropertySelection = false)
        {
            vm.IsLoading = true;

            try
            {
                PropertyModel property = null;
   
                // The current property is captured before the list is replaced; the range check
                // covers a position of -1 or one past the end of the old list.
                if (maintainPropertySelection && PropertyCarousel.Position >= 0 && PropertyCarousel.Position < vm.PropertyList.Count)
                {
                    property = vm.PropertyList[PropertyCarousel.Position];
                }
                
                var unfilteredPropertyList = await App.PropertyService.GetPropertyMatches(App.User.IsGuestUser(), forceRefresh);
                var propertyList = vm.PropertyFilter(unfilteredPropertyList);

                // When the filter returns null the previous list is kept.
                if (propertyList != null)
                {
                    // Sorted by suburb, then street, then street number, so two matches on the
                    // same street sit in StreetNo order.
                    vm.PropertyList = propertyList
                        .OrderBy(p => p.Suburb)
                        .ThenBy(p => p.Street)
                        .ThenBy(p => p.StreetNo)
                        .ToList();
                }

                Device.BeginInvokeOnMainThread(()=> InnerPopulatePropertyList(maintainPropertySelection, property));
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                vm.IsLoading = false;
            }
        }

        /// <summary>
        /// Picks the carousel position, rebinds the carousel, clears the map selection and rebuilds
        /// the pins.
        /// </summary>
        private void InnerPopulatePropertyList(bool maintainPropertySelection, PropertyModel property)
        {
            try
            {
                var position = 0;
                if (vm.PropertyList.Count > 0)
                {
                    rdCarouselRow.Height = 150;
                    PropertyListMap.SelectedProperty = null;
                    PropertyCarousel.ItemsSource = null;


                    if (maintainPropertySelection && property != null)
                    {
                        // The old property is looked up by ID; if it is gone from the new list,
                        // the position falls back to the first card.
                        position = vm.PropertyList.FindIndex(p => p.ID == property.ID);
                        if (position == -1 || position >= vm.PropertyList.Count)
                        {
                            position = 0;
                        }
                    }
                }
                else
                {
                    rdCarouselRow.Height = 150;
                }

                PropertyListMap.SelectedProperty = null;
                PropertyCarousel.ItemsSource = vm.PropertyList;
                // Setting the position can raise PositionChanged, which selects that card's
                // property on the map.
                PropertyCarousel.Position = position;
                LoadMap();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// The IsNavigating flag stops a quick second tap from pushing a second page.
        /// </summary>
        private async void NavigateToPropertyPage(PropertyModel property)
        {
            if (vm.IsNavigating) { return; }

            vm.IsNavigating = true;

            try
            {
                // Returning here still runs the finally block, so IsNavigating is always reset.
                if (property == null) { return; }

                var page = new Property.PropertyPage(property, null, null);
                if (page == null) { return; }
                page.Title = property.Address;

                // After a booking with a positive EnquiryID the booked property is removed from
                // the matches, the list reloads without forcing a fetch, and the map is fitted
                // back to the preferred suburbs.
                page.OnBookingProcessed += async (sender, e) =>
                {
                    if (((BookingResponse)sender).EnquiryID > 0)
                    {
                        await App.PropertyService.RemoveProperty(property);
                        await PopulatePropertyList(false);
                        Device.BeginInvokeOnMainThread(ZoomMap);
                    }
                };

                await NavigationService.NavigateTo(page);

                // Clearing the selection after returning means the next tap on that card selects
                // it again instead of navigating straight away.
                PropertyListMap.SelectedProperty = null;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                vm.IsNavigating = false;
            }
        }

        private void LoadMap()
        {
            // Reset pin data as this is a new search
            PropertyListMap.OnNewPropertySearch?.Invoke();
            PropertyListMap.SelectedProperty = null;

            // recalculate the map pins
            GeneratePropertyPins();
        }
        /// <summary>
        /// Fits the map to the user's preferred suburbs; nothing happens when there are none.
        /// </summary>
        private void ZoomMap()
        {
            try
            {
                if (App.User.Preferences.Suburbs.IsEmpty()) { return; }

                var MAP_SPACING = 100; // In metres - to give some extra spacing around the suburbs.

                // With several suburbs a bounding box is built from each suburb's centre and
                // radius.
                if (App.User.Preferences.Suburbs.Count > 1)
                {
                    double LAT_START = 0;
                    double LAT_END = 0;
                    double LONG_START = 0;
                    double LONG_END = 0;

                    foreach (var suburb in App.User.Preferences.Suburbs)
                    {
                        // Converts the radius in metres to degrees of latitude using about 111 km
                        // per degree.
                        var RADIUS_KM = suburb.Radius / 1000 / 111;

                        // The bounds are worked out here only: writing them into the user's suburbs
                        // would change the preferences, and the list would drop a map-area search.
                        var MinLatitude = suburb.Latitude - RADIUS_KM;
                        var MaxLatitude = suburb.Latitude + RADIUS_KM;

                        // A degree of longitude gets shorter by cos(latitude), so the same
                        // distance spans more degrees; at 60° latitude, cos is 0.5 and the
                        // longitude span doubles.
                        var adjustedRadius = RADIUS_KM / Math.Cos(Convert.ToDouble(Math.PI / 180) * suburb.Latitude);
                        var MinLongitude = suburb.Longitude - adjustedRadius;
                        var MaxLongitude = suburb.Longitude + adjustedRadius;


                        // Each bound is seeded by the first suburb, with 0 read as unset, then
                        // replaced when a later suburb gives a value of smaller magnitude for the
                        // start bounds or larger magnitude for the end bounds.
                        if (Math.Abs(MinLatitude) < Math.Abs(LAT_START) || LAT_START == default)
                        {
                            LAT_START = MinLatitude;
                        }

                        if (Math.Abs(MaxLatitude) > Math.Abs(LAT_END) || LAT_END == default)
                        {
                            LAT_END = MaxLatitude;
                        }

                        if (Math.Abs(MinLongitude) < Math.Abs(LONG_START) || LONG_START == default)
                        {
                            LONG_START = MinLongitude;
                        }

                        if (Math.Abs(MaxLongitude) > Math.Abs(LONG_END) || LONG_END == default)
                        {
                            LONG_END = MaxLongitude;
                        }
                    }

                    // The centre is the midpoint of the box; for latitudes -33.9 and -33.7 it is
                    // -33.8, so distanceKmLat is 0.1 × 111 = 11.1 km.
                    var centerPosition = new Position((LAT_START + LAT_END) / 2, (LONG_START + LONG_END) / 2);

                    var distanceKmLat = (LAT_END - centerPosition.Latitude) * 111;

                    // The longitude half-width is turned back into kilometres at the centre
                    // latitude.
                    var distanceKmLong = ((LONG_END - centerPosition.Longitude) / Math.Cos(Convert.ToDouble(Math.PI / 180) * centerPosition.Latitude)) * 111;

                    // The larger half-extent, in metres, is used as the radius so the whole box
                    // fits; in the example above that gives 11,100 m, plus the 100 m spacing.
                    var distanceM = Math.Max(distanceKmLat, distanceKmLong) * 1000;

                    PropertyListMap.MoveToRegion(MapSpan.FromCenterAndRadius(centerPosition, new Distance(distanceM + MAP_SPACING)));
                }
                else
                {
                    var suburb = App.User.Preferences.Suburbs.First();
                    // One suburb is shown with its own radius plus the spacing.
                    PropertyListMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(suburb.Latitude, suburb.Longitude), new Distance(suburb.Radius + MAP_SPACING)));
                    // iOS gets an extra nudge after the move.
                    if (DeviceInfoService.IsIOS) PropertyListMap.NudgeMap();
                }            
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        /// <summary>
        /// Clears both pin collections, passes the suburbs to the map, then adds a pin for each
        /// property.
        /// </summary>
        private void GeneratePropertyPins()
        {
            try
            {
                PropertyListMap.PropertyPins.Clear();
                PropertyListMap.Pins.Clear();

                PropertyListMap.SetSuburbs(App.User.Preferences.Suburbs);

                if (vm.PropertyList != null)
                {
                    foreach (var property in vm.PropertyList)
                    {
                        // A property with a latitude or longitude of 0 gets no pin.
                        if (property?.Latitude != 0 && property?.Longitude != 0)
                        {
                            PropertyListMap.AddPropertyPin(property);
                        }
                    }
                }

                // Nudging the map after the pins change prompts it to redraw.
                PropertyListMap.NudgeMap();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        /// <summary>
        /// Once the native map exists, the pins are built and the view is fitted to the suburbs.
        /// </summary>
        private void PropertyListMap_OnNativeMapLoaded()
        {
            LoadMap();
            ZoomMap();
        }
        /// <summary>
        /// A pin tap moves the carousel to that property; IndexOf matches by reference, and the
        /// position is set only when it differs, so an unchanged position does not trigger the
        /// selection again.
        /// </summary>
        private void PropertyListMap_OnPropertySelected(PropertyModel property)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var indexOf = vm.PropertyList.IndexOf(property);
                    if (PropertyCarousel.Position != indexOf)
                    {
                        PropertyCarousel.Position = indexOf;
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.TrackError(ex);
                }
            });
        }
        /// <summary>
        /// The first tap on a property selects it and centres the map; a tap on the property
        /// already selected opens its page.
        /// </summary>
        private void ExecutePropertySelectedCommand(PropertyModel property)
        {
            try
            {
                if (property == null) { return; }

                if (property == PropertyListMap.SelectedProperty)
                {
                    NavigateToPropertyPage(property);
                    return;
                }

                PropertyListMap.SelectedProperty = property;
                // Lets the map highlight the pin that matches the carousel card.
                PropertyListMap.OnPropertySelectedFromCarousel?.Invoke(property);

                if (property != null && property.Latitude != 0 && property.Longitude != 0)
                {
                    PropertyListMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(property.Latitude, property.Longitude), Distance.FromKilometers(MapZoomLevel)));
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Each carousel swipe selects the card's property; the range check skips -1 or any
        /// position outside the list.
        /// </summary>
        private void PropertyCarousel_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            try
            {
                var position = e.CurrentPosition;

                if (position >= 0 && position < vm.PropertyList.Count)
                {
                    var property = vm.PropertyList[position];
                    ExecutePropertySelectedCommand(property);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
