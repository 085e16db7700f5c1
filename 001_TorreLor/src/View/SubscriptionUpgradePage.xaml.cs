/*
 * Code-behind for a Xamarin.Forms page: loads its compiled XAML, then binds a view model given
 * this page.
 */
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionUpgradePage : ContentPage
    {
        public SubscriptionUpgradePage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the XAML elements already exist when the view
            // model is created.
            BindingContext = new SubscriptionUpgradePageViewModel(this);
        }
    }
}
