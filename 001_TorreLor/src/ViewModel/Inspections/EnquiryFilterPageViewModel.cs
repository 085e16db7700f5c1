/*
 * Holds the enquiry filter being edited and a command, supplied from outside, to call when the
 * filter is saved. Both setters notify bindings only when the assigned value differs from the
 * current one.
 */
using Xamarin.Forms;

using TorreLor.Model;

namespace TorreLor.ViewModel.Inspections
{
    class EnquiryFilterPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Stays null until a caller assigns the filter to edit.
        /// </summary>
        private EnquiryFilterModel filter = null;
        private Command<EnquiryFilterModel> onFilterSavedCommand;

        public EnquiryFilterModel Filter
        {
            get => filter;
            set
            {
                if (filter == value) return;
                filter = value;
                NotifyPropertyChanged(nameof(Filter));
            }
        }

        public Command<EnquiryFilterModel> OnFilterSavedCommand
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

        public EnquiryFilterPageViewModel(BindableObject page) : base(page)
        {
        }
    }
}
