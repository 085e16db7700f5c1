/*
 * Backs the profile page. Saving checks HasMandatoryFields, lets the page copy its edits into
 * App.User through the updateUserDetails callback, saves the user, and then goes back, to the
 * property list or to the preferences page depending on the user's state. Logging in replaces
 * App.User with an empty model before opening the login page. A single isNavigating flag is shared
 * by both commands, so one running blocks the other.
 */
using System;
using System.Windows.Input;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Profile
{
    public class ProfilePageViewModel : BaseNavigationPageViewModel
    {
        private readonly Action updateUserDetails;

        private bool isNavigating;
        private EditDetailsTab activeTab;
        public EditDetailsTab ActiveTab
        {
            get => activeTab;
            set
            {
                activeTab = value;
                NotifyPropertyChanged(nameof(ActiveTab));
            }
        }
        private bool isLoading;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged(nameof(IsLoading));
                }
            }
        }
        private string firstName;
        public string FirstName
        {
            get { return firstName; }
            set
            {
                firstName = value;
                NotifyPropertyChanged(nameof(FirstName));
            }
        }
        private bool hasMandatoryFields;

        public bool HasMandatoryFields
        {
            get => hasMandatoryFields;
            set
            {
                hasMandatoryFields = value;
                NotifyPropertyChanged(nameof(HasMandatoryFields));
            }
        }

        /// <summary>
        /// Read from App.User on every get, and no change is announced for it.
        /// </summary>
        public bool IsGuestUser => App.User.IsGuestUser();

        public ICommand LoginCommand { get; }

        public ICommand SaveCommand { get; }

        public ProfilePageViewModel(BindableObject page, Action updateUserDetails) : base(page)
        {
            this.updateUserDetails = updateUserDetails;
            // Copied once here, so later changes to App.User.FirstName do not reach this property.
            this.FirstName = App.User.FirstName;
            LoginCommand = new Command(ExecuteLoginCommand, () => !isNavigating);
            SaveCommand = new Command(ExecuteSaveCommand, () => !isNavigating);
        }

        private async void ExecuteSaveCommand()
        {
            if (isNavigating)
                return;

            isNavigating = true;
            try
            {
                // Set from outside this class and false by default, so until the page sets it
                // every save stops at this alert.
                if(!HasMandatoryFields)
                {
                    await DialogService.DisplayAlert("Information required", "You'll need to make sure you've filled out your full name, email and mobile to proceed", "OK");
                    return;
                }
                // Runs before SaveUser so the saved model carries the page's edits; a null
                // callback is skipped.
                updateUserDetails?.Invoke();
                await UserService.Instance.SaveUser();
                // Checked after saving: an invalid user gets an alert and is sent back a page.
                if (App.User.IsInvalid())
                {
                    await DialogService.DisplayAlert("Sorry", "Something went wrong, please try again", "Ok");
                    await NavigationService.NavigateBack(true);
                    return;
                }
                // A validated user goes to the property list; anyone else is sent to the
                // preferences page.
                if(App.User.IsUserValidated())
                {
                    await NavigationService.NavigateToPropertyListPage();
                    return;
                }
                await NavigationService.NavigateToPreferencesPage(false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                isNavigating = false;
            }
        }


        private async void ExecuteLoginCommand()
        {
            if (isNavigating)
                return;

            isNavigating = true;

            try
            {
                //force the app to use a new User model
                App.User = new UserModel();
                // The swap happens before this await, so App.User is already reset even if opening
                // the login page fails.
                await NavigationService.NavigateToLoginPage();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                isNavigating = false;
            }
        }
    }
}
