/*
 * Code-behind for a profile page that builds its view model, passes it the page and binds to it,
 * lets it load when the page appears, and has it save the group name when the edited entry loses
 * focus.
 */
using System;
using TorreLor.ViewModel.Profile;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class YourGroupPage : ContentPage
    {
        /// <summary>
        /// Any text change sets this, and the unfocus handler checks it before saving the name.
        /// </summary>
        private bool groupNameChanged = false;
        private YourGroupPageViewModel vm;
        public YourGroupPage()
        {
            InitializeComponent();
            BindingContext = vm = new YourGroupPageViewModel(this);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await vm.OnAppearingAsync();
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            groupNameChanged = true;
        }

        async void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            if (groupNameChanged)
            {
                await vm.UpdateGroupName();
            }
        }
    }
}
