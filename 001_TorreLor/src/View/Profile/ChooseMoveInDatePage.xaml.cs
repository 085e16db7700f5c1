/*
 * Lets the user choose when they want to move in and turns that choice into a tenant status on a
 * view model shared with the page's bindings. Tapping one of four frames sets a MoveInBy option
 * and a default date; tapping a picker area opens its date picker, and picking a date overwrites
 * that date. On save, the status is derived from the option and date, the optional callback runs,
 * and the page navigates back, with a loading flag raised meanwhile.
 */
using System;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.NewUser;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseMoveInDatePage : ContentPage
    {
        /// <summary>
        /// Optional; invoked on save after the status is set and before navigating back.
        /// </summary>
        Action callbackOnChanged;
        NewUserMoveInStatusPageViewModel vm;

        public ChooseMoveInDatePage(UserPreferencesModel preferences, Action callbackOnChanged = null)
        {
            this.callbackOnChanged = callbackOnChanged;
            NavigationPage.SetBackButtonTitle(this, "");
            // The view model is bound before InitializeComponent so XAML bindings resolve against
            // it from the start.
            BindingContext = vm = new NewUserMoveInStatusPageViewModel(this, preferences);
            InitializeComponent();
            // Runs after InitializeComponent because it uses the named XAML elements, which are
            // only assigned there.
            AddGestures();
        }

        private void AddGestures()
        {
            // Move In Before
            frMoveInBefore.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    vm.MoveInBy = MoveInBy.BeforeDate;
                    // Resets the date to today so a date picked under another option is not
                    // carried over.
                    vm.MoveInDate = DateTime.Now.Date;
                })
            });
            // Move In After
            frMoveInAfter.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    vm.MoveInBy = MoveInBy.AfterDate;
                    vm.MoveInDate = DateTime.Now.Date;
                })
            });
            // Move In Now
            frMoveInNow.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    vm.MoveInBy = MoveInBy.Now;
                    vm.MoveInDate = DateTime.Now.Date;
                })
            });
            // Just Browsing
            frJustBrowsing.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    vm.MoveInBy = MoveInBy.NoDate;
                    // Just browsing pushes the date a year ahead; the status derivation ignores
                    // the date for this option.
                    vm.MoveInDate = DateTime.Now.AddYears(1);
                })
            });

            // Date Pickers
            slMoveInAfter.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Focusing the picker opens it; the call is queued onto the main thread, where
                    // UI work belongs.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dpMoveInAfter.Focus();
                    });
                })
            });
            slMoveInBefore.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dpMoveInBefore.Focus();
                    });
                })
            });
        }

        private void SetStatusFromMoveInData()
        {
            // Default stays for before/after dates 14 or more days away and for any option not
            // listed below.
            TenantStatus status = TenantStatus.ActivelyLooking;

            switch (vm.MoveInBy)
            {
                case MoveInBy.Now:
                    status = TenantStatus.NeedSomethingNow;
                    break;
                case MoveInBy.BeforeDate:
                case MoveInBy.AfterDate:
                    // Example: today the 1st, date the 10th is under the 15th, so
                    // NeedSomethingSoon; the 20th keeps ActivelyLooking.
                    if (vm.MoveInDate < DateTime.Now.Date.AddDays(14))
                    {
                        status = TenantStatus.NeedSomethingSoon;
                    }
                    break;
                case MoveInBy.NoDate:
                    status = TenantStatus.JustBrowsing;
                    break;
            }

            this.vm.Status = status;
        }

        private void dpMoveInBefore_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Both pickers write the same MoveInDate; MoveInBy stays as the last frame tap set it.
            vm.MoveInDate = e.NewDate;
        }

        private void dpMoveInAfter_DateSelected(object sender, DateChangedEventArgs e)
        {
            vm.MoveInDate = e.NewDate;
        }

        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            if (e == null) return;

            try
            {
                this.vm.IsLoading = true;

                // Status is set before the callback so the callback sees the updated value.
                SetStatusFromMoveInData();

                callbackOnChanged?.Invoke();

                await NavigationService.NavigateBack(true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                // Cleared in finally so a failed navigation or callback still ends loading.
                this.vm.IsLoading = false;
            }
        }
    }
}
