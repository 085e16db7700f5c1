/*
 * Code-behind for the menu page that links taps on three menu rows to two overlay views, one for
 * delete and unsubscribe dialogs and one for feedback, and reacts to the events those overlays
 * raise. The constructor builds the view model with the page itself, then attaches tap gestures
 * and overlay handlers. Whenever an overlay asks to dim, the view model's DimmingMenu flag is
 * raised, and it is cleared again when that overlay closes or finishes. A back press closes an
 * open feedback overlay instead of leaving the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.ViewModel;
using TorreLor.Services;
using TorreLor.Model;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Shared by data bindings, OnAppearing and every handler below, which toggle its
        /// DimmingMenu flag.
        /// </summary>
        readonly MenuPageViewModel vm;

        public MenuPage()
        {
            InitializeComponent();

            // Assigned before any gesture or handler is attached, so the closures below never see
            // a null view model.
            BindingContext = vm = new MenuPageViewModel(this);

            AddGestures();
            AddFeedbackEvents();
            AddUnsubscribeEvents();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Only the feedback overlay is checked here; an open unsubscribe overlay does not
            // intercept the back button.
            if (cvFeedbackView.IsVisible == true)
            {
                Device.BeginInvokeOnMainThread(async () => await cvFeedbackView.CloseFeedbackPopUp());

                App.DialogBack = true;

                // Returning true marks the press as handled, so the page stays while the popup
                // closes asynchronously.
                return true;
            }
            else
            {
                // The base result is discarded and false is returned, letting default back
                // navigation go ahead.
                base.OnBackButtonPressed();
                return false;
            }
        }

        void AddGestures()
        {
            // Unlike the other two rows, this tap does nothing while vm.IsNavigating is true,
            // because the recognizer checks the command's CanExecute before running it.
            slDelete.GestureRecognizers.Add( //Delete
                new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The container is made visible first so the popup shown next is not
                            // hidden inside it.
                            cvUnsubscribeView.IsVisible = true;
                            cvUnsubscribeView.ShowDeletePopup();
                        });
                    }, () => !vm.IsNavigating)
                });

            slUnsubscribe.GestureRecognizers.Add( //Unsubscribe
                new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            cvUnsubscribeView.IsVisible = true;
                            cvUnsubscribeView.ShowUnsubscribeAllPopUp();
                        });
                    })
                });

            slFeedback.GestureRecognizers.Add( // Feedback
                new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            cvFeedbackView.IsVisible = true;
                            await cvFeedbackView.ShowFeedbackPopUp(RatingActivated.Manual);

                        });
                    })
                });
        }

        private void AddUnsubscribeEvents()
        {
            cvUnsubscribeView.DialogClosed += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() => cvUnsubscribeView.IsVisible = false);
                vm.DimmingMenu = false;
            };

            // The sender carries the outcome as a boxed bool rather than the event source, so a
            // non-bool sender would make the cast throw.
            cvUnsubscribeView.OnUnsubProcessed += async (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() => cvUnsubscribeView.IsVisible = false);
                vm.DimmingMenu = false;

                if ((bool)sender)
                {
                    DialogService.ShowToast("Successfully unsubscribed", 5000, position: Acr.UserDialogs.ToastPosition.Bottom);

                    // After a successful unsubscribe the app returns to the navigation root.
                    await NavigationService.NavigateToRoot();
                }
                else
                    DialogService.ShowToast("Unsubscribe failed", 5000, position: Acr.UserDialogs.ToastPosition.Bottom);
            };

            // Dimming is only switched on here; the close and processed handlers switch it off.
            cvUnsubscribeView.OnDimmingMenu += (sender, e) =>
            {
                vm.DimmingMenu = true;
            };
        }

        private void AddFeedbackEvents()
        {
            // Same hide-and-undim steps as the unsubscribe overlay's close handler.
            cvFeedbackView.DialogClosed += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() => cvFeedbackView.IsVisible = false);
                vm.DimmingMenu = false;
            };

            cvFeedbackView.OnDimmingMenu += (sender, e) =>
            {
                vm.DimmingMenu = true;
            };
        }
    }
}
