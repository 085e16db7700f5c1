/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionTypeView : ContentView
    {
        public SubscriptionTypeView()
        {
            // Builds the XAML-declared elements, which must exist before any code uses them.
            InitializeComponent();
        }
    }
}
