/*
 * View model for the in-progress step; when built, it only calls SetUpLeftNavButton(true).
 */
using Acr.UserDialogs;
using TorreLor.Services;
using Xamarin.Forms;
using ZXing.Mobile;

namespace TorreLor.ViewModel.MoveIn
{
	class MoveInInProgressPageViewModel : BaseNavigationPageViewModel
	{
        public MoveInInProgressPageViewModel(BindableObject page) : base(page)
        {
            SetUpLeftNavButton(true);
        }
	}
}
