/*
 * Shows one property activity item as an email-style notification page. The item's sender, logo,
 * time, subject and HTML body fill the page's controls, and the binding context is a navigation
 * view model built around this page.
 */
using TorreLor.Model;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MyActivity
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPage : ContentPage
    {
        public EmailPage(PropertyActivityItemModel paItem)
        {
            Title = "Notification";
            // Must run before the named controls are touched, because the XAML load creates them.
            InitializeComponent();

            var bnpvm = new BaseNavigationPageViewModel(this);
            BindingContext = bnpvm;

            // With a null item, the page shows only what the XAML defines.
            if (paItem != null)
            {
                // For agent-contacted items, the user's own email replaces the agent logo as the
                // sender.
                if (paItem.ActivityType == PropertyActivityItemType.AgentContacted)
                {
                    imgLogo.IsVisible = false;
                    lblFrom.IsVisible = true;
                    lblFrom.Text = App.User.Email;
                }

                // The null-conditional chain gives a null source when the item has no details or
                // no agent.
                imgLogo.Source = paItem.PropDetail?.Agent?.LogoURL;
                lblTimeSince.Text = paItem.TimeSinceDate;
                lblSubject.Text = paItem.EmailSubject;

                // The body is wrapped in a div with class "fenlatia" so these styles apply only to the
                // message content.
                var html = "<html><body>" +
                           "<style type=\"text/css\"> " +
                           ".fenlatia, " +
                           ".fenlatia table { " +
                           "font-family: Arial; " +
                           "font-size: 11pt; " +
                           "color: #333333; " +
                           "} " +
                           ".fenlatia p, " +
                           ".fenlatia ul, " +
                           ".fenlatia li, " +
                           ".fenlatia ol { " +
                           "margin-top: 0; " +
                           "margin-bottom: 0; " +
                           "} " +
                           "</style>" +
                           "<div class=\"fenlatia\">" + paItem.EmailBody + "</div>" +
                           "</body></html>";
                // The body is joined in as raw markup, so its own tags render inside the styled
                // div.
                wvEmailContent.Source = new HtmlWebViewSource { Html = html };
            }
        }
    }
}
