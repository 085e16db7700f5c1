/*
 * Shows the closing summary once a move-in activity is cancelled. The constructor binds a
 * navigation view model with the back button hidden and builds the summary label from styled
 * spans. The Done button then navigates to the root.
 */
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInStandardSummaryPage : ContentPage
    {
        public MoveInStandardSummaryPage(string propertyAddress)
        {
            BindingContext = new BaseNavigationPageViewModel(this) { IsBackVisible = false };
            InitializeComponent();

            var formattedString = new FormattedString();

            formattedString.Spans.Add(new Span { Text = "Your activity has been cancelled and the relevant agents have been notified. Enjoy your new home", ForegroundColor = Colors.DarkGrey, FontSize = 20});

            // The address clause is added only when an address is given, so a null or empty
            // address gives "...Enjoy your new home." and an address A gives "...home at A." in
            // bold.
            if (!string.IsNullOrEmpty(propertyAddress))
            {
                formattedString.Spans.Add(new Span { Text = " at ", ForegroundColor = Colors.DarkGrey, FontSize = 20 });
                formattedString.Spans.Add(new Span { Text = propertyAddress, ForegroundColor = Color.DarkGray, FontAttributes = FontAttributes.Bold, FontSize = 20 });
            }
            // The period is added in both cases so the sentence always ends after the optional
            // address.
            formattedString.Spans.Add(new Span { Text = ".", ForegroundColor = Colors.DarkGrey, FontSize = 20 });

            lblSummary.FormattedText = formattedString;
        }

        private async void btnDone_Clicked(object sender, System.EventArgs e)
        {
            // Goes to the root through NavigationService instead of back one page, because the
            // back button is hidden on this page.
            await NavigationService.NavigateToRoot();
        }
    }
}
