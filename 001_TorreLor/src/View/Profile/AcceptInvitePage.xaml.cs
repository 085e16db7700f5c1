/*
 * Popup page that passes a list of share-group invites, and the page itself, to a view model that
 * serves as its binding context, then awaits that view model's load each time the popup appears.
 */
using System;
using System.Collections.Generic;
using TorreLor.Model;
using TorreLor.ViewModel.Profile;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcceptInvitePage : Rg.Plugins.Popup.Pages.PopupPage
    {
        AcceptInvitePageViewModel vm;

        public AcceptInvitePage(List<ShareGroupUser> invites)
        {
            InitializeComponent();

            // Keeping the instance in vm lets OnAppearing reach the same view model the bindings
            // use.
            BindingContext = vm = new AcceptInvitePageViewModel(this, invites);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Runs after base.OnAppearing has returned.
            await vm.OnAppearingAsync();
        }
    }
}
