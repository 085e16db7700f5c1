/*
 * The constructor builds the layout. Each time the page appears, it awaits InitializeAsync on its
 * LoadingViewModel binding context.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.ViewModel;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // If the binding context is not a LoadingViewModel, initialization is skipped.
            if (BindingContext is LoadingViewModel viewModel)
            {
                await viewModel.InitializeAsync();
            }
        }
    }
}
