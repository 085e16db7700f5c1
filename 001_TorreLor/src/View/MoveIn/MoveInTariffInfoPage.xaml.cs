/*
 * Shows the move-in tariff details, using bottled-gas wording where it applies. The constructor
 * creates the view model as binding context, builds a viewer address for the price fact sheet, and
 * then shows either inline tariff text or the fact-sheet section. Two labels open that same
 * fact-sheet address in a web page. Links tapped in the inline text are passed to
 * App.WebViewOpenLinkInBrowser once loading has finished.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.ViewModel.MoveIn;
using TorreLor.Services;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInTariffInfoPage : ContentPage
    {
        MoveInTariffInfoPageViewModel vm;
        Uri pdfUri;

        public MoveInTariffInfoPage(MMIConnectionType connectionType, MMIPlanSettings planSettings, string tariffPdfURL)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            vm = new MoveInTariffInfoPageViewModel(this);
            BindingContext = vm;


            // The fact sheet is opened through the online viewer rather than loaded as a PDF
            // directly; the URL is encoded before it is appended, so any query string it has stays
            // part of the document address.
            pdfUri = new Uri("https://docs.google.com/gview?embedded=true&url=" + Uri.EscapeDataString(tariffPdfURL ?? string.Empty));

            // Must run before the named elements below (lblHeader, slFactSheet, wbTariffDesc and
            // others) are touched, because they are only assigned here.
            InitializeComponent();

            if (connectionType == MMIConnectionType.BottledGas)
            {
                vm.IsBottledGas = true;
                lblHeader.Text = "Additional Info";
            }

            // Null settings, or TariffInfo that is empty or only whitespace, leave only the
            // fact-sheet section visible.
            if (planSettings != null && !string.IsNullOrWhiteSpace(planSettings.TariffInfo))
            {
                slFactSheet.IsVisible = false;
                // TariffInfo is inserted as-is, so any markup it contains is rendered rather than
                // shown as text.
                wbTariffDesc.Source = new HtmlWebViewSource
                {
                    Html = "<html><body>" +
                    "<div style=\"font-size: small; font-family: 'Helvetica';\">" +  planSettings.TariffInfo + "</div>" +
                    "</body></html>"
                };
            }
            else
            {
                slTariffInfo.IsVisible = false;
            }

            AddGestures();
        }

        void AddGestures()
        {
            // Both labels open the same pdfUri built in the constructor.
            lblFactSheet.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => {
                    await NavigationService.NavigateTo(new MoveInWebViewPage("Price Fact Sheet", pdfUri), true);
                })
            });

            lblTariffInfoFactSheet.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await NavigationService.NavigateTo(new MoveInWebViewPage("Price Fact Sheet", pdfUri), true);
                })
            });
        }

        async void btnOk_Clicked(System.Object sender, System.EventArgs e)
        {
            await NavigationService.NavigateBack(true);
        }

        /// <summary>
        /// While vm.IsLoading is true, navigation stays in the web view. After that, link taps go
        /// to App.WebViewOpenLinkInBrowser.
        /// </summary>
        void wb_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (!vm.IsLoading)
            {
                App.WebViewOpenLinkInBrowser(e);
            }
        }

        void wb_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Ends the loading phase, so later navigations count as user link taps.
            vm.IsLoading = false;
        }
    }
}
