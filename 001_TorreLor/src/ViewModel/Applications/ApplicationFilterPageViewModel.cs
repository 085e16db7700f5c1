/*
 * Holds the filter settings shown on the application filter page and a command that takes an
 * ApplicationFilterModel; both setters raise change notification only when the new value differs
 * by ==.
 */
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Applications
{
    public class ApplicationFilterPageViewModel : BaseNavigationPageViewModel
    {
        private ApplicationFilterModel filter;
        private Command<ApplicationFilterModel> onFilterSavedCommand;

        public ApplicationFilterModel Filter
        {
            get => filter;
            set
            {
                if (filter == value)
                    return;

                filter = value;
                NotifyPropertyChanged(nameof(Filter));
            }
        }

        public Command<ApplicationFilterModel> OnFilterSavedCommand
        {
            get => onFilterSavedCommand;
            set
            {
                if (onFilterSavedCommand != value)
                {
                    onFilterSavedCommand = value;
                    NotifyPropertyChanged(nameof(OnFilterSavedCommand));
                }
            }
        }

        /// <summary>
        /// Nothing is set here, so Filter and OnFilterSavedCommand stay null until assigned.
        /// </summary>
        public ApplicationFilterPageViewModel(BindableObject page) : base(page)
        {
        }
    }
}
