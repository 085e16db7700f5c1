/*
 * Runs the new-user step where the user says when they plan to move in. Taps on the option frames
 * set the view model's move-in mode and a default date, and the date pickers then replace that
 * date. The Next button copies the choice into App.User.Preferences, derives a tenant status from
 * it, saves the user and moves on to the location step. If no suburbs are saved yet, the
 * add-suburb page opens first, with the location page placed underneath it.
 */
using TorreLor.ViewModel.NewUser;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.NewUser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUserMoveInStatusPage : ContentPage
    {
        #region Private Variables

        /// <summary>
        /// Same object as the BindingContext; the gesture commands, status logic and event handlers
        /// all read and write it.
        /// </summary>
        NewUserMoveInStatusPageViewModel vm;

        #endregion

        #region Constructor

        public NewUserMoveInStatusPage()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            // Set before InitializeComponent so the XAML bindings resolve against this view model
            // as the page loads.
            BindingContext = vm = new NewUserMoveInStatusPageViewModel(this, App.User.Preferences);
            InitializeComponent();

            AddGestures();
        }

        #endregion

        #region Private Functions

        void AddGestures()
        {
            // Each option frame sets the mode and resets the date to today, so a date picked under
            // a different option is dropped.
            frMoveInBefore.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.MoveInBy = Model.MoveInBy.BeforeDate;
                    vm.MoveInDate = DateTime.Now.Date;
                })
            });

            frMoveInAfter.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.MoveInBy = Model.MoveInBy.AfterDate;
                    vm.MoveInDate = DateTime.Now.Date;
                })
            });

            frMoveInNow.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.MoveInBy = Model.MoveInBy.Now;
                    vm.MoveInDate = DateTime.Now.Date;
                })
            });

            frJustBrowsing.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.MoveInBy = Model.MoveInBy.NoDate;
                    // Uses Now rather than Now.Date, so this default keeps the current time of
                    // day, one year ahead.
                    vm.MoveInDate = DateTime.Now.AddYears(1);
                })
            });

            slMoveInAfter.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Focus is queued onto the main thread rather than called straight from the
                    // tap command.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dpMoveInAfter.Focus();
                    });
                })
            });

            slMoveInBefore.GestureRecognizers.Add(new TapGestureRecognizer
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

        /// <summary>
        /// For Before or After, a date earlier than today plus 14 days gives NeedSomethingSoon.
        /// With today on the 1st, the 10th is before the 15th and counts as soon, while the 15th
        /// stays ActivelyLooking. Any mode not matched also stays ActivelyLooking.
        /// </summary>
        Model.TenantStatus SetStatusFromMoveInData()
        {
            Model.TenantStatus status = Model.TenantStatus.ActivelyLooking;

            switch (vm.MoveInBy)
            {
                case Model.MoveInBy.Now:
                    status = Model.TenantStatus.NeedSomethingNow;
                    break;
                case Model.MoveInBy.BeforeDate:
                case Model.MoveInBy.AfterDate:
                    if (vm.MoveInDate < DateTime.Now.Date.AddDays(14))
                        status = Model.TenantStatus.NeedSomethingSoon;
                    break;
                case Model.MoveInBy.NoDate:
                    status = Model.TenantStatus.JustBrowsing;
                    break;
            }

            return status;
        }

        #endregion

        #region Event Functions

        async void btnNext_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;

            App.User.Preferences.MoveInBy = vm.MoveInBy;
            // The picker value is local time, so it is converted to UTC for storage.
            App.User.Preferences.MoveInDateUTC = vm.MoveInDate.ToUniversalTime();
            App.User.Preferences.Status = SetStatusFromMoveInData();

            await App.UserService.SaveUser();

            try
            {
                //Checks if suburbs exist and will open the add suburb page if left blank
                if(App.User.Preferences.Suburbs.Count == 0)
                {
                    NewUserLocationPage newLocationPage = new NewUserLocationPage();

                    // The add-suburb page gets the location page's suburb list and update
                    // callback, so suburbs added there reach that page's view model.
                    Profile.AddSuburbPage addSuburbPageAfter = new Profile.AddSuburbPage(newLocationPage.vm.CurrentSuburbs, newLocationPage.vm.UpdateCurrentSuburbs);

                    await Services.NavigationService.NavigateTo(addSuburbPageAfter);

                    // Inserted after the push so that going back from the add-suburb page lands on
                    // the location page.
                    Services.NavigationService.Navigation.InsertPageBefore(newLocationPage, addSuburbPageAfter);
                    return;
                }

                await Services.NavigationService.NavigateTo(new NewUserLocationPage());
            }
            catch (Exception ex)
            {
                Services.LoggerService.TrackError(ex);
            }
            finally
            {
                // Runs on every path, including the early return above, so the loading flag is
                // cleared.
                vm.IsLoading = false;
            }
        }

        private void dpMoveInBefore_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Both pickers write the same date; which picker was used matters only through the
            // mode set by the frame taps.
            vm.MoveInDate = e.NewDate;
        }

        private void dpMoveInAfter_DateSelected(object sender, DateChangedEventArgs e)
        {
            vm.MoveInDate = e.NewDate;
        }

        #endregion
    }
}
