/*
 * Code-behind for the about page: binds a view model, wires taps on the terms and privacy rows to
 * open the matching legal page, and shows the API base URL when not targeting production.
 */
using System;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    public partial class AboutPage : ContentPage
    {
        private AboutPageViewModel vm;

        public AboutPage()
        {
            // The view model is bound before InitializeComponent, so XAML bindings resolve against
            // it as soon as elements are built.
            vm = new AboutPageViewModel(this);
            BindingContext = vm;

            InitializeComponent();
            AddGestures();

            if (Globals.APIType != APIType.Production)
            {
                slTestApi.IsVisible = true;
                lblBaseUrl.Text = Globals.APIBaseURL;
            }
        }

        /// <summary>
        /// Blocks repeated taps from pushing several legal pages; set on the first tap and cleared
        /// in OnAppearing, so taps work again once the page is shown again.
        /// </summary>
        private bool isNavigating = false;
        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        private void AddGestures()
        {
            TapGestureRecognizer showTermsPage = new TapGestureRecognizer();
            showTermsPage.Command = new Command(async () =>
            {
                if (isNavigating)
                    return;

                isNavigating = true;
                await NavigationService.NavigateTo(new LegalPage(LegalType.Terms), true);
            });
            slTerms.GestureRecognizers.Add(showTermsPage);

            TapGestureRecognizer showPrivacyPage = new TapGestureRecognizer();
            showPrivacyPage.Command = new Command(async () =>
            {
                if (isNavigating)
                    return;

                isNavigating = true;
                await NavigationService.NavigateTo(new LegalPage(LegalType.Privacy), true);
            });
            slPrivacy.GestureRecognizers.Add(showPrivacyPage);
        }
    }
}
