/*
 * Profile page that builds its view model, then copies the edit-details view's first name,
 * mandatory-field state and active tab into it through change callbacks.
 */
using TorreLor.ViewModel.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {

        ProfilePageViewModel vm;
        public ProfilePage()
        {
            BindingContext = vm = new ProfilePageViewModel(this, UpdateUserDetails);
            InitializeComponent();

            // EditDetailsView exists only after InitializeComponent, so the starting flag is read
            // here, before any change callback fires.
            vm.HasMandatoryFields = EditDetailsView.HasMandatoryFields();

            EditDetailsView.SetOnUserInformationChange(() => {
                vm.FirstName = EditDetailsView.GetFirstName();
                vm.HasMandatoryFields = EditDetailsView.HasMandatoryFields();
            });

            EditDetailsView.SetOnEditDetailsTabChange(() => {
                vm.ActiveTab = EditDetailsView.GetActiveTab();
            });
        }
        /// <summary>
        /// Handed to the view model as its update callback.
        /// </summary>
        private void UpdateUserDetails()
        {
            EditDetailsView.UpdateUserDetails();
        }
    }
}
