/*
 * Shows a property's video tour in a Xamarin.Forms page and can open the tour link in the system
 * browser. The constructor builds the view model, binds it and fills its property and link before
 * loading the XAML; the handlers then read that same view model.
 */
using System;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.ViewModel.Property;
using Octane.Xamarin.Forms.VideoPlayer.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Property
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoTourPage : ContentPage
    {
        VideoTourPageViewModel vm;

        public VideoTourPage(PropertyModel property)
        {
            try
            {
                vm = new VideoTourPageViewModel(this);
                BindingContext = vm;
                vm.Property = property;
                // Both values are set before InitializeComponent, so the XAML bindings find them
                // when the controls are created.
                vm.VideoTourLink = vm.GetVideoLink();

                InitializeComponent();
            }
            catch (Exception ex)
            {
                // If any step throws, the error is logged and InitializeComponent may never run.
                Logger.LogError("VideoTourPage", "Initializing", ex);
                this.IsBusy = false;
            }
        }
        private void VideoP_Playing(object sender, VideoPlayerEventArgs e)
        {
            // Busy is cleared only once playback actually starts.
            vm.IsBusy = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        private async void OpenLink_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (vm.Property.VideoTourLinkType == VideoTourLinkType.YouTubeVideo)
                {
                    // YouTube links get player options appended as a query string.
                    await Browser.OpenAsync(vm.Property.VideoTourLink+"?rel=0&modestbranding=1&showInfo=0&autoplay=1");
                }
                else
                {
                    await Browser.OpenAsync(vm.Property.VideoTourLink);
                }
            }
            catch (Exception ex)
            {
                // Browser failures are logged, not shown.
                Logger.LogError("OpenLink_Clicked", "Initializing", ex);
            }
        }
    }
}
