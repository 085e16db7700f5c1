/*
 * Exposes one bound flag, ShowCallingCode, whose setter raises a change event on every assignment.
 */
namespace TorreLor.ViewModel.ContentViews
{
    class CountryPickerViewViewModel: BaseViewModel
    {
        private bool showCallingCode;

        public bool ShowCallingCode
        {
            get { return showCallingCode; }
            set
            {
                showCallingCode = value;
                NotifyPropertyChanged(nameof(ShowCallingCode));
            }
        }
    }
}
