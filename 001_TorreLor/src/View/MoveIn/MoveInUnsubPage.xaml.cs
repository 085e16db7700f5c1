/*
 * Shows a prompt to unsubscribe from a property: tapping lblNo returns to the property list, while
 * btnYes asks the view model to unsubscribe and then goes to the root page on success or shows an
 * alert on failure. A shared isNavigating flag ignores taps while either action is still running.
 */
using System;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel;
using TorreLor.ViewModel.MoveIn;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInUnsubPage : ContentPage
    {
        MoveInUnsubPageViewModel vm;
        int propertyID;
        /// <summary>
        /// Set by both the label tap and the button, so only one of them runs at a time.
        /// </summary>
        bool isNavigating;

        /// <summary>
        /// When no ID is given, 0 is stored and later passed to UnSubscribe.
        /// </summary>
        public MoveInUnsubPage(int propertyID = 0)
        {
            vm = new MoveInUnsubPageViewModel(this);
            BindingContext = vm;
            InitializeComponent();
            this.propertyID = propertyID;
            AddGestures();
        }

        void AddGestures()
        {
            lblNo.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    if (isNavigating) return;
                    isNavigating = true;

                    try
                    {
                        await NavigationService.NavigateToPropertyListPage();
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the finally block clears the flag, so the label
                        // can be tapped again.
                        LoggerService.TrackError(ex);
                    }
                    finally
                    {
                        isNavigating = false;
                    }
                })
            });
        }

        async void btnYes_Clicked(object sender, EventArgs e)
        {
            if (isNavigating) return;
            isNavigating = true;

            // Shows the loading state while the unsubscribe call is awaited; it is cleared after
            // either outcome.
            vm.IsLoading = true;
            if (await vm.UnSubscribe(propertyID))
            {
                await NavigationService.NavigateToRoot();
            }
            else
            {
                await DisplayAlert("Sorry", "Something went wrong, please try again later", "OK");
            }

            vm.IsLoading = false;
            isNavigating = false;
            
        }
    }
}
