/*
 * Settings screen that binds to a view model holding a reference to the page, and reloads that
 * view model's data each time the page appears.
 */
using System;
using TorreLor.Model;
using TorreLor.ViewModel;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPage : ContentPage
    {
        private readonly SettingPageViewModel vm;
        public SettingPage()
        {
            BindingContext = vm = new SettingPageViewModel(this);
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, not just the first, so coming back to this page
            // reloads its data.
            await vm.LoadDataAsync();
        }
    }
}
