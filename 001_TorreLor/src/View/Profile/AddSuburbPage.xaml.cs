/*
 * Page that passes the current suburbs and an optional change callback to its view model, and
 * focuses the search entry on tap.
 */
using System;
using System.Collections.Generic;
using TorreLor.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.ViewModel.Profile;
using FFImageLoading.Cache;
using System.Reactive.Linq;
using TorreLor.ViewModel;

namespace TorreLor.View.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSuburbPage : ContentPage
    {

        public AddSuburbPage(List<SuburbModel> currentSuburbs, Action callbackOnChanged = null)
        {
            InitializeComponent();

            // The view model also gets this page itself, and the callback may be null.
            BindingContext = new AddSuburbPageViewModel(this, currentSuburbs, callbackOnChanged);

        }

        private void SetMapsSearchCustomEntryFocusOnTapped(object sender, EventArgs e)
        {
            // Focus is queued onto the main thread rather than set inline.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => { MapsSearchCustomEntry.Focus(); });
        }
    }
}
