/*
 * Shows a floorplan: the constructor gives a view model this page, the floorplan path and a
 * visible back button, then binds it and loads the XAML.
 */
using TorreLor.ViewModel.Property;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Property
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyFloorplanPage : ContentPage
    {
        PropertyFloorplanPageViewModel vm;
        public PropertyFloorplanPage(string floorplan)
        {
            vm = new PropertyFloorplanPageViewModel(this);
            vm.Path = floorplan;
            vm.IsBackVisible = true;
            // The context is set before InitializeComponent, so the XAML bindings meet an already
            // filled view model.
            BindingContext = vm;
            InitializeComponent();
        }
    }
}
