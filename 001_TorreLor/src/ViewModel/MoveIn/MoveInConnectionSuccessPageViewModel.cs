/*
 * A view model with no state or behaviour beyond its base class.
 */
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInConnectionSuccessPageViewModel : BaseViewModel
    {
        public MoveInConnectionSuccessPageViewModel()
        {
        }
    }
}
