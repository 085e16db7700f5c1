/*
 * Builds a sort page with no navigation-bar back button, backed by a view model that holds a
 * reference to the page.
 */
namespace TorreLor.View.Search {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PropertyListSortPage : global::Xamarin.Forms.ContentPage {
        
        public PropertyListSortPage() {
            global::Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            this.BindingContext = new global::TorreLor.ViewModel.Search.PropertyListSortPageViewModel(this);
            // The binding context is set before the XAML loads, so markup bindings resolve against
            // the view model as they are created.
            this.InitializeComponent();
        }
    }
}
