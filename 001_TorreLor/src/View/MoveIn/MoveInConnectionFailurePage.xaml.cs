/*
 * Shows a failure page whose summary label displays the given message followed by a retry prompt,
 * and whose OK button navigates back.
 */
using TorreLor.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class MoveInConnectionFailurePage : ContentPage
    {
        public MoveInConnectionFailurePage(string message)
        {
            InitializeComponent();

            var formattedString = new FormattedString();
            
            // Together with the next span's leading newline, this puts three line breaks between
            // the message and the prompt; a null message concatenates as empty text.
            formattedString.Spans.Add(new Span { Text = message + " \n\n" });
            formattedString.Spans.Add(new Span { Text = "\n"+"please try again" });
            lblSummary.FormattedText = formattedString;
        }

        private async void btnOk_Clicked(object sender, EventArgs e)
        {
           await NavigationService.NavigateBack(true);
        }
    }
}
