/*
 * Shows an invite question whose title and header come from the chosen move-in option, and records
 * the tenant's yes or no in the view model through taps on two frames. The Next button then routes
 * by the shared-group setting: to the group page, or to the move-in status page.
 */
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Profile;
using TorreLor.ViewModel.NewUser;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.NewUser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUserInvitePage : ContentPage
    {
        NewUserInvitePageViewModel vm;
        public NewUserInvitePage(MoveInWith moveInWith)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            string headerText = Enumerations.GetDisplayString(moveInWith);
            // Keeps only the last word, so a display string like "with roommates" gives
            // "roommates" and the title "Invite Roommates"; with no space, LastIndexOf gives -1
            // and the whole string stays.
            headerText = headerText.Substring(headerText.LastIndexOf(' ') + 1);
            Title = "Invite " + char.ToUpper(headerText[0]) + headerText.Substring(1);
            vm = new NewUserInvitePageViewModel(this);
            BindingContext = vm;
            InitializeComponent();

            // lblHeader, frYes and frNo exist only after InitializeComponent, so this and
            // AddGestures must follow it.
            lblHeader.Text = headerText + " to use TenantApp?";
            AddGestures();
        }
        private void AddGestures()
        {
            frYes.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                    {
                        vm.Invite = true;
                    })
            });
            frNo.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    vm.Invite = false;
                })
            });
        }
        async void btnNext_Clicked(System.Object sender, System.EventArgs e)
        {
            // With groups enabled, a yes opens the group page as a start-up path and a no skips
            // ahead; without groups, invitations are sent whatever Invite holds.
            if (ShareGroupService.Instance.IsGroupEnabled)
            {
                if (vm.Invite)
                {
                    ShareGroupService.Instance.IsStartUpPath = true;
                    await NavigationService.NavigateTo(new YourGroupPage(), true);

                }
                else {
                    await NavigationService.NavigateTo(new NewUserMoveInStatusPage(), true);
                    
                }
            }
            else {
                await vm.InvitePeople();
                await NavigationService.NavigateTo(new NewUserMoveInStatusPage(), true);
               
            }
        }
    }
}
