/*
 * Exposes a loading flag and a display name for the summary page of a tenant creating an account.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorreLor.Extensions;
using TorreLor.Model;

namespace TorreLor.ViewModel.NewUser
{
    /// <summary>
    /// Displays the summary of a tenant user during account creation.
    /// </summary>
    public class NewUserSummaryPageViewModel : BaseNavigationPageViewModel
    {
        bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Uses the first name when it is non-empty and falls back to the last name otherwise.
        /// </summary>
        public string Name
        {
            get { return App.User.FirstName.Length > 0 ? App.User.FirstName : App.User.LastName; }
        }

        public NewUserSummaryPageViewModel(BindableObject page) : base(page)
        {
        }
    }
}
