/*
 * Shows a caller-supplied headline and a dark-gray description on a page bound to its own view
 * model, and calls NavigationService.NavigateToRoot when the OK button is clicked.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using Acr.UserDialogs;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInInProgressPage : ContentPage
    {
        private MoveInInProgressPageViewModel vm;

        public MoveInInProgressPage(string headline, string desc)
        {
            vm = new MoveInInProgressPageViewModel(this);
            BindingContext = vm;

            // The XAML labels exist only after InitializeComponent runs, so their text is set
            // after this call.
            InitializeComponent();
            lblHeadline.Text    = headline;

            FormattedString fs = new FormattedString();
            fs.Spans.Add(new Span() { Text = desc, ForegroundColor = Color.DarkGray, FontSize=20 });
            lblSummary.FormattedText = fs;
        }

        async void btnOk_Clicked(object sender, System.EventArgs e)
        {
            await NavigationService.NavigateToRoot();
        }
    }
}
