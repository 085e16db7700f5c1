/*
 * Shows Google Maps street view for a property's coordinates in a web view and goes back on a
 * button click.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Model;
using static MvvmHelpers.Utils;
using TorreLor.Services;

namespace TorreLor.View.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StreetViewPage : ContentPage
    {
        public StreetViewPage(PropertyModel property)
        {
            InitializeComponent();

            // Invariant culture keeps "." as the decimal point, so 45.5 is never written as
            // "45,5".
            streetView.Source = string.Format(System.Globalization.CultureInfo.InvariantCulture, "https://www.google.com/maps?q&layer=c&cbll={0},{1}", property.Latitude, property.Longitude);
        }

        void btnClicked_Back(object sender, EventArgs e)
        {
            // The navigation is not awaited; any exception it throws is logged.
            NavigationService.NavigateBack().SafeFireAndForget((ex) =>
            {
                LoggerService.TrackError(ex);
            }, false);
        }
    }
}
