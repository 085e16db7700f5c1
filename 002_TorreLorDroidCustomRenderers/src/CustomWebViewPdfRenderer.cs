/*
 * Shows a local file in a WebView by loading a viewer page bundled in the app's assets and passing
 * the file path in its query string. The file is loaded when a new element attaches, and loaded
 * again whenever the element's Uri property changes. File access is switched on in the native
 * settings first so the asset page can open another file URL.
 */
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using System;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomWebViewPdf), typeof(CustomWebViewPdfRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    public class CustomWebViewPdfRenderer : WebViewRenderer
    {
        #region Internal Classes

        internal class PdfWebChromeClient : WebChromeClient
        {
            public string Uri { private get; set; }
            public string FileName { private get; set; }
        }

        #endregion

        #region Constructors

        public CustomWebViewPdfRenderer(Context context) : base(context)
		{
		}

        #endregion

        #region Overrides

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var customWebView = Element as CustomWebViewPdf;
                // Both settings are set before LoadFile, because the viewer page is itself a file
                // URL that reads another file URL.
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowUniversalAccessFromFileURLs = true;

                LoadFile(customWebView.Uri);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Returns the tail from the last slash onward, slash included: "/docs/a.pdf" gives
        /// "/a.pdf". A null uri, one without a slash, or one whose last slash is at index 0 gives
        /// an empty string.
        /// </summary>
        private static string GetFileNameFromUri(string uri)
        {
            var lastIndexOf = uri?.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
            if ((lastIndexOf > 0) != true)
                return string.Empty;
            return uri.Substring((int)lastIndexOf, uri.Length - (int)lastIndexOf);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == CustomWebViewPdf.UriProperty.PropertyName)
            {				
                var customWebView = Element as CustomWebViewPdf;
                LoadFile(customWebView.Uri);
            }
        }

        #endregion

        #region Helper Methods

        private void LoadFile(string uri)
        {
            // Null, empty or whitespace paths are ignored, and the current page stays loaded.
            if (string.IsNullOrWhiteSpace(uri))
                return;

            var file = "file:///android_asset/pdfjs/web/viewer.html?file=" + "file://" + uri;
            Control.LoadUrl(file);
        }

        #endregion
    }
}
