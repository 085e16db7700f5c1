/*
 * Page model for the subscription upgrade page; it adds nothing to the base navigation behaviour.
 */
using TorreLor.Extensions;
using TorreLor.Services;
using Plugin.InAppBilling;
using Xamarin.Forms;

namespace TorreLor.ViewModel
{
    class SubscriptionUpgradePageViewModel : BaseNavigationPageViewModel
    {
        public SubscriptionUpgradePageViewModel(BindableObject page) : base(page)
        {
        }
    }
}
