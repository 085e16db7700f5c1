/*
 * A navigation page view model for the move-in service list; it adds nothing to its base.
 */
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInServiceListPageViewModel : BaseNavigationPageViewModel
    {
        public MoveInServiceListPageViewModel(BindableObject page) : base(page)
        {
        }
    }
}
