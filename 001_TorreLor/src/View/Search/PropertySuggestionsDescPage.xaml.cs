/*
 * Xamarin.Forms page code-behind that builds its view model, handing it this page, and makes it
 * the binding context before loading the compiled XAML.
 */
using System.Resources;
using TorreLor.Helpers;
using TorreLor.Model;
using TorreLor.ViewModel.Search;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Search
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class PropertySuggestionsDescPage : ContentPage
    {
        PropertySuggestionsDescPageViewModel vm;

        public PropertySuggestionsDescPage()
        {
            vm = new PropertySuggestionsDescPageViewModel(this);
            // Set before InitializeComponent, so XAML bindings find the view model as their source
            // when the elements are created.
            BindingContext = vm;

            InitializeComponent();
        }
    }
}
