/*
 * Shows one tip. The headline, description and icon go straight into controls. The web view plays
 * the video URL for video tips; for other tips it wraps the image URL in a small HTML page. The
 * tip is then saved through App.TipService on a background task, and the web view source is
 * released when the page disappears.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Tips
{
    public partial class TipPage : ContentPage
    {
        #region Variables
        private ViewModel.BaseNavigationPageViewModel vm;
        #endregion

        #region Initialization
        public TipPage(TipModel tip)
        {
            vm = new ViewModel.BaseNavigationPageViewModel(this);
            BindingContext = vm;
            Title = "Tips";
            InitializeComponent();
            imgTipIcon.Source = tip.IconURL;
            lblHeadline.Text = tip.Headline;
            lblDescription.Text = tip.Description;
            if (tip.Type == TipType.Video)
            {
                TipWebView.Source = tip.VideoURL;
            }
            else
            {
                // The image is centred and fills the view's height, and its width follows the
                // image's aspect ratio.
                var html = "<html><body><style type=\"text/css\"> html, body { padding: 0; margin: 0; } </style><div style=\"width: 100%; height: 100%;\"><img src=\"" + tip.ImageURL + "\" style=\"display: block; height: 100%; width: auto; margin: auto;\" /></div></body></html>";
                TipWebView.Source = new HtmlWebViewSource
                {
                    Html = html
                };
            }

            // The page does not await this save, so construction finishes before the save
            // completes.
            Task.Run(async () =>
            {
                await App.TipService.SaveAndUpdateTip(tip);
            });
        }
        protected override void OnDisappearing()
        {
            TipWebView.Source = null;
        }
        #endregion
    }
}
