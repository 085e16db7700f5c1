/*
 * Lets a new user choose who they will move in with, and turns that choice into preset search
 * preferences on the view model's Preferences. The constructor wires the commands before the page
 * is shown. Choosing a household type resets property types, bed, bath and car ranges and rebuilds
 * the phrases. Editing opens a preferences page whose confirmed result replaces the model. Next
 * saves the user and navigates to a page that depends on the choice. The isNavigating flag is
 * shared by the edit and back commands to block repeated taps, and OnAppearing clears it.
 */
using TorreLor.Services;
using TorreLor.ViewModel.NewUser;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Model;

namespace TorreLor.View.NewUser
{
    public partial class NewUserMoveInWithPage : ContentPage
    {
        private NewUserMoveInWithPageViewModel vm;
        /// <summary>
        /// Set when the edit or back command starts; it is cleared by OnAppearing, or by the back
        /// command's finally block.
        /// </summary>
        private bool isNavigating = false;
        public NewUserMoveInWithPage()
        {
            // The view model is created and set as BindingContext before InitializeComponent, so
            // the XAML bindings find it when they are first resolved.
            vm = new NewUserMoveInWithPageViewModel(this);
            vm.PageTemplate_Title = "Property Types";
            BindingContext = vm;
            InitializeComponent();
            AddGestures();

            // When parking is hidden, each grid's fifth column is also set to zero width, so the
            // row leaves no empty gap where the hidden image and label were.
            if (!Culture.ShowParking)
            {
                imgJustMeParking.IsVisible = lblJustMeParking.IsVisible = false;
                gridJustMe.ColumnDefinitions[4].Width = 0;

                imgMeAndPartnerParking.IsVisible = lblMeAndPartnerParking.IsVisible = false;
                gridMeAndPartner.ColumnDefinitions[4].Width = 0;

                imgMeAndFriendsParking.IsVisible = lblMeAndFriendsParking.IsVisible = false;
                gridMeAndFriends.ColumnDefinitions[4].Width = 0;

                imgMeAndFamilyParking.IsVisible = lblMeAndFamilyParking.IsVisible = false;
                gridMeAndFamily.ColumnDefinitions[4].Width = 0;
            }
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        void AddGestures() 
        {
            vm.ChooseMoveInWithCommand = new Command<MoveInWith>(
                (moveInWith) =>
            {
                // Choosing the option that is already selected does nothing. This keeps
                // preferences the user edited by hand from being overwritten by the presets again.
                if (moveInWith == vm.Preferences.MoveInWith)
                {
                    return;
                }
                vm.Preferences.MoveInWith = moveInWith;
                // Preferences is changed in place rather than replaced, so the change is raised by
                // hand to make the bindings read it again.
                vm.NotifyPropertyChanged("Preferences");
                ProcessSelectMoveInWith(moveInWith);
            });

            vm.EditPreferencesCommand = new Command(
                async () => 
                {
                    if (isNavigating)
                    {
                        return;
                    }
                    // The flag is not reset in this command. It is cleared by OnAppearing when
                    // this page shows again after the preferences page.
                    isNavigating = true;

                    var newUserPreferencesPage = new NewUserPreferencesPage(vm.Preferences);
                    newUserPreferencesPage.OnConfirm += (sender, e) =>
                    {
                        // The preferences page passes its result as the sender. The whole model is
                        // replaced and the phrases are rebuilt from it.
                        vm.Preferences = (UserPreferencesModel)sender;
                        vm.BuildPhrases();
                    };
                    await NavigationService.NavigateTo(newUserPreferencesPage, true);
                });

            vm.PageTemplate_OnBackClicked = new Command(
                async () => 
                {
                    if (isNavigating)
                    {
                        return;
                    }
                    isNavigating = true;

                    try 
                    { 
                        await UserService.Instance.Logout(false);
                    }
                    catch(Exception ex) 
                    {
                        LoggerService.TrackError(ex);
                    }
                    finally 
                    {
                        // The flag is reset however the logout ends, so a failed logout leaves the
                        // back button usable.
                        isNavigating = false;
                    }
                });
        }

        void ProcessSelectMoveInWith(MoveInWith moveInWith) 
        {
            // The list is cleared first so types from an earlier choice don't pile up. For
            // example, switching from Couple to Friends leaves only House and Townhouse, not Unit
            // as well.
            vm.Preferences.PropertySearchTypes.Clear();
            switch (moveInWith)
            {
                case MoveInWith.Single:
                    {
                        vm.Preferences.PropertySearchTypes.Add(PropertyCategory.Unit);
                        vm.Preferences.MinBeds = 1;
                        vm.Preferences.MaxBeds = 1;
                        vm.Preferences.MinBaths = 1;
                        vm.Preferences.MaxBaths = 1;
                        // The car range spans the first through last entry of CountOptions, so
                        // cars impose no limit here.
                        vm.Preferences.MinCars = Globals.CountOptions.First();
                        vm.Preferences.MaxCars = Globals.CountOptions.Last();
                        break;
                    }
                case MoveInWith.Couple:
                    {
                        vm.Preferences.PropertySearchTypes.Add(PropertyCategory.Unit);
                        vm.Preferences.PropertySearchTypes.Add(PropertyCategory.Townhouse);
                        vm.Preferences.MinBeds = 1;
                        vm.Preferences.MaxBeds = 2;
                        vm.Preferences.MinBaths = 1;
                        vm.Preferences.MaxBaths = 1;
                        vm.Preferences.MinCars = Globals.CountOptions.First();
                        vm.Preferences.MaxCars = Globals.CountOptions.Last();
                        break;
                    }
                case MoveInWith.Friends:
                    {
                        vm.Preferences.PropertySearchTypes.Add(PropertyCategory.House);
                        vm.Preferences.PropertySearchTypes.Add(PropertyCategory.Townhouse);
                        vm.Preferences.MinBeds = 2;
                        vm.Preferences.MaxBeds = 4;
                        vm.Preferences.MinBaths = 1;
                        vm.Preferences.MaxBaths = 2;
                        vm.Preferences.MinCars = Globals.CountOptions.First();
                        vm.Preferences.MaxCars = Globals.CountOptions.Last();
                        break;
                    }
                case MoveInWith.Family:
                    {
                        vm.Preferences.PropertySearchTypes.Add(PropertyCategory.House);
                        vm.Preferences.PropertySearchTypes.Add(PropertyCategory.Townhouse);
                        vm.Preferences.MinBeds = 3;
                        vm.Preferences.MaxBeds = 5;
                        vm.Preferences.MinBaths = 1;
                        vm.Preferences.MaxBaths = 2;
                        // Only Family differs by country. Scotland keeps the open minimum, and
                        // every other country requires at least 2 cars.
                        if (PreferencesService.Country == Country.Scotland)
                        {
                            vm.Preferences.MinCars = Globals.CountOptions.First();
                        }
                        else
                        {
                            vm.Preferences.MinCars = 2;
                        }
                        vm.Preferences.MaxCars = Globals.CountOptions.Last();
                        break;
                    }
            }
            vm.BuildPhrases();
        }

        async void btnNext_Clicked(System.Object sender, System.EventArgs e)
        {
            // IsLoading blocks a second tap while a save or navigation is running, and the finally
            // block clears it.
            if (vm.IsLoading)
            {
                return;
            }
            vm.IsLoading = true;
            try 
            { 
                // The preferences are copied onto App.User before SaveUser, so the saved user
                // carries them. If SaveUser throws, no navigation happens and the error is only
                // logged.
                App.User.Preferences = vm.Preferences;
                await App.UserService.SaveUser();

                // A single user skips inviting anyone and goes straight to the move-in status
                // page. Every other choice is passed to the invite page.
                if (vm.Preferences.MoveInWith == MoveInWith.Single)
                {
                    await NavigationService.NavigateTo(new NewUserMoveInStatusPage(), true);
                }
                else
                { 
                    await NavigationService.NavigateTo(new NewUserInvitePage(vm.Preferences.MoveInWith), true);
                }
            }
            catch(Exception ex) 
            {
                LoggerService.TrackError(ex);
            }
            finally 
            {
                vm.IsLoading = false;
            }
        }
    }
}
