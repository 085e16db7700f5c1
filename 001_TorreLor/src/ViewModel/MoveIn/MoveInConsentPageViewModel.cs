/*
 * Bindable state for a consent page: a loading flag, an acceptance value and a back command.
 */
using TorreLor.Model;
using TorreLor.View.MoveIn;
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInConsentPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                // Unlike the back command, this setter notifies on every assignment, even when the
                // value is unchanged.
                isLoading = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Acceptance starts as the string "False", not a bool, so readers must compare text.
        /// </summary>
        private string accepted = "False";
        public string Accepted
        {
            get
            {
                return accepted;
            }
            set
            {
                accepted = value;
                this.NotifyPropertyChanged();
            }
        }

        private Command page_OnBackClicked;
        public Command Page_OnBackClicked
        {
            get { return page_OnBackClicked; }
            set
            {
                // Command does not overload equality, so this notifies only when a different
                // instance is assigned.
                if (page_OnBackClicked != value)
                {
                    page_OnBackClicked = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public MoveInConsentPageViewModel(BindableObject page) : base(page)
        {

        }
    }
}
