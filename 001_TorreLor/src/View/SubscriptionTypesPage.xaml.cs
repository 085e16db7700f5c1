/*
 * Builds a Xamarin.Forms page bound to a view model created from the page and a source string, and
 * hands each appearance to that view model's asynchronous handler.
 */
using System;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionTypesPage : ContentPage
    {
        private readonly SubscriptionTypesPageViewModel vm;

        public SubscriptionTypesPage(string src)
        {
            InitializeComponent();
            // Keeping the view model in a field lets OnAppearing call it without casting
            // BindingContext.
            BindingContext = vm =  new SubscriptionTypesPageViewModel(this, src);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await vm.OnAppearingAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

    }
}
