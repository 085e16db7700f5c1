/*
 * Shows Uber, Ola and Cancel choices for a ride to a given place. ShowRideSharePopUp stores the
 * destination in a GetRide and raises OnDimmingMenu, and every tap choice ends by raising
 * DialogClosed for the host to react to. The Uber and Ola taps use the stored GetRide, so
 * ShowRideSharePopUp must run before them.
 */
using System;
using TorreLor.Extensions;
using TorreLor.Helpers;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.RideShareTaxi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingRideShare : ContentView
    {
        public event EventHandler DialogClosed;
        public event EventHandler OnDimmingMenu;
        /// <summary>
        /// Null until ShowRideSharePopUp succeeds.
        /// </summary>
        GetRide getRide;
        public CallingRideShare()
        {
            InitializeComponent();
            AddGestures();
        }

        private void AddGestures()
        {
            // DialogClosed is raised only after the awaited open call completes.
            lblUber.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => { await getRide.OpenUberAsync(); DialogPopupClose(); }) });
            lblOla.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () => { await getRide.OpenOlaAsync(); DialogPopupClose(); }) });
            lblCancel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { DialogPopupClose(); }) });
        }        

        public void DialogPopupClose()
        {
            DialogClosed?.Invoke(this, null);
        }

        public void ShowRideSharePopUp(string address, double lat, double longitude)
        {
            try
            {
               // Each call replaces any previously stored destination.
               getRide = new GetRide(address, lat, longitude);
               OnDimmingMenu?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                // If GetRide construction throws, getRide keeps its earlier value and
                // OnDimmingMenu is not raised.
                Logger.LogError(nameof(CallingRideShare), "ShowRideSharePopUp", ex);
            }
        }
    }
}
