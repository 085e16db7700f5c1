/*
 * Shows a closing screen after a move-in connection succeeds, then either carries the same move-in
 * data on to a list of further services or returns to the root page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Services;
using TorreLor.Model;
using TorreLor.ViewModel.MoveIn;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInConnectionSuccessPage : ContentPage
    {
        private MoveInConnectionSuccessPageViewModel vm;
        /// <summary>
        /// Kept only so the Yes handler can hand it to the next page.
        /// </summary>
        private MoveInData moveInData;
        public MoveInConnectionSuccessPage(MoveInData moveInData)
        {
            NavigationPage.SetHasBackButton(this, false);
            vm = new MoveInConnectionSuccessPageViewModel();
            this.BindingContext = vm;

            this.moveInData = moveInData;
            // The XAML-declared label is created here, so lblSummary must not be touched before
            // this call.
            InitializeComponent();

            var htmlSource = new FormattedString();
            htmlSource.Spans.Add(new Span { Text =  $"Congratulation you did it!\nHow easy was that?"});
            // The four line breaks leave a visible gap between the congratulation and the prompt.
            htmlSource.Spans.Add(new Span { Text = $"\n\n\n\nLet's now connect our other services"});

            lblSummary.FormattedText = htmlSource;
        }

        private async void btnYes_Clicked(object sender, EventArgs e)
        {
            await NavigationService.NavigateTo(new MoveInServiceListPage(moveInData), true);
        }
        
        private async void btnNo_Clicked(object sender, EventArgs e)
        {
            await NavigationService.NavigateToRoot();
        }
    }
}
