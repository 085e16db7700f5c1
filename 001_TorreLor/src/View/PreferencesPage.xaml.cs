using System;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreferencesPage : ContentPage
    {
        private readonly PreferencesPageViewModel vm;
        public PreferencesPage(bool reloadUser)
        {
            InitializeComponent();

            BindingContext = vm = new PreferencesPageViewModel(this, reloadUser);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await vm.InitializeAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                vm.BackCommand.Execute(null);
                // Returning true consumes the back press and leaves navigation to the view model's
                // command. If the command throws, the error is logged and the default back
                // behavior runs.
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return base.OnBackButtonPressed();
        }

        private void MinPricePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MinPrice >= vm.MaxPrice)
            {
                // Move the maximum to the option just above the new minimum (or the highest option
                // if none is above) so the two stay ordered. PriceOptions must run in ascending order for this.
                vm.MaxPrice = Globals.PriceOptions[Math.Min(Array.IndexOf(Globals.PriceOptions, vm.MinPrice) + 1, Globals.PriceOptions.Length - 1)];
            }
            // Width is not positive before layout, so a width is copied to the picker only once it
            // has been measured.
            if (slMinPrice.Width > 0)
            {
                this.MinPricePicker.WidthRequest = slMinPrice.Width;
            }
        }

        private void MaxPricePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (vm.MaxPrice <= vm.MinPrice)
            {
                // Same rule from the other side: pull the minimum to the option just below the new
                // maximum, or to the lowest option if none is below.
                vm.MinPrice = Globals.PriceOptions[Math.Max(Array.IndexOf(Globals.PriceOptions, vm.MaxPrice) - 1, 0)];
            }
            if (slMaxPrice.Width > 0)
            {
                this.MaxPricePicker.WidthRequest = slMaxPrice.Width;
            }
        }
    }
}
