/*
 * Loads the page layout and, each time the page appears, asks a PreferencesViewModel binding
 * context to load its data; any other binding context is left alone.
 */
using TorreLor.ViewModels;
using Xamarin.Forms;

namespace TorreLor.Views
{
    public partial class PreferencesPage : ContentPage
    {
        public PreferencesPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is PreferencesViewModel viewModel)
                await viewModel.LoadData();
        }
    }
}
