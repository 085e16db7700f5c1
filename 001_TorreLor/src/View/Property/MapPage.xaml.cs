/*
 * Shows one property on a map centred on its pin, with buttons to close the page, open street view
 * and get directions. The constructor gives a navigation view model a back command that pops the
 * page. After InitializeComponent, it clears earlier suburb circles and pins, adds this property's
 * pin and zooms to it. The button handlers read the stored property's coordinates and address.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Model;
using TorreLor.ViewModel;
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Services;
using TorreLor.Helpers;

namespace TorreLor.View.Property
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Replaced by the constructor argument and read later by the street view and directions
        /// handlers.
        /// </summary>
        private PropertyModel property = new PropertyModel();
        public MapPage(PropertyModel property)
        {
            this.property = property;
            var vm = new BaseNavigationPageViewModel(this);
            this.BindingContext = vm;
            vm.BackCommand = new Command(async () =>
            {
                await NavigationService.NavigateBack(true);
            });
            this.Title = property.Address;
            InitializeComponent();
            // Must follow InitializeComponent, because CustomMap is created there.
            vm.map = CustomMap;
            CustomMap.PreviousSuburbCircles?.Clear();
            CustomMap.PreviousSuburbCircles = null;
            // Clears the map so it shows only this property's pin.
            CustomMap.Pins.Clear();
            CustomMap.AddPropertyPin(property);
            // Centres on the first entry of PropertyPins with a 500 m radius, so the visible area
            // is about 1 km across.
            Xamarin.Forms.Maps.MapSpan mapSpan = Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(CustomMap.PropertyPins[0].Pin.Position, new Xamarin.Forms.Maps.Distance(500));
            CustomMap.MoveToRegion(mapSpan);
        }

        private async void btnDone_Clicked(object sender, EventArgs e)
        {
            await NavigationService.NavigateBack(true);
        }

        private async void btnStreetView_Clicked(object sender, EventArgs e) 
        {
            try
            {
                // Resolves the platform street view service and passes it the latitude and
                // longitude; failures are only logged.
                DependencyService.Get<IStreetViewService>().openStreetView(property.Latitude, property.Longitude);
            }
            catch (Exception ex) 
            {
                Logger.LogError("MapPage", "btnStreetView_Clicked", ex);
            }
        }

        private async void BtnDirection_Clicked(object sender, EventArgs e)
        {
            await new GetDirection().DirectionAsync(property);
        }
    }
}
