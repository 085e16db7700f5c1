/*
 * Adds one bindable flag, BtnManualVisible, to the navigation base; its setter raises a change
 * notification on every assignment, even an unchanged one.
 */
using TorreLor.Model;
using TorreLor.Services;

namespace TorreLor.ViewModel
{
    public class AddressSearchPageViewModel : BaseNavigationPageViewModel
    {
        private bool btnManualVisible;
        public bool BtnManualVisible
        {
            get => btnManualVisible;
            set
            {
                btnManualVisible = value;
                NotifyPropertyChanged(nameof(BtnManualVisible));
            }
        }
        
        public AddressSearchPageViewModel(Xamarin.Forms.BindableObject page) : base(page)
        {

        }
    }
}
