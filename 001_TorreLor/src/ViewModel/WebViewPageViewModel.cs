/*
 * Backs a web view page with a single IsLoading flag that the page can bind to while content
 * loads.
 */
using MvvmHelpers;
using MvvmHelpers.Commands;
using Xamarin.Forms;

namespace TorreLor.ViewModel
{
    class WebViewPageViewModel : BaseNavigationPageViewModel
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
                // Raises the notification on every set, even when the value is unchanged.
                isLoading = value;
                NotifyPropertyChanged("IsLoading");
            }
        }

        public WebViewPageViewModel(BindableObject page) :
            base(page)
        {
        }
    }
}
