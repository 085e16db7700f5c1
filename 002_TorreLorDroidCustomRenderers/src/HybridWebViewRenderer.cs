/*
 * Hosts a HybridWebView in a native WebView that the renderer creates itself, and loads the
 * element's Source when an element attaches. A nested client reports page start, page finish and
 * errors back to the element as navigation start and finish, refreshes the CanGoBack flag, and
 * decides which links leave the app. The element's GoBackRequested event drives native back
 * navigation. Its handler moves from the old element to the new one on change, and is removed on
 * dispose, when loading also stops.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(HybridWebViewRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, WebView>
    {
        /// <summary>
        /// Kept from construction because the native WebView is created later, in OnElementChanged.
        /// </summary>
        Context context;

        private class HybridWebViewClient : WebViewClient
        {
            HybridWebViewRenderer renderer;
            /// <summary>
            /// The last URL the WebView was allowed to load itself; it starts empty, so the first
            /// navigation never matches it.
            /// </summary>
            string lastUrl = "";

            public HybridWebViewClient(HybridWebViewRenderer renderer)
            {
                if (renderer == null)
                {
                    throw new ArgumentNullException("renderer");
                }
                this.renderer = renderer;
            } 

            [Obsolete]
            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
            {
                // Returning true cancels the load, so a renderer without an element loads nothing.
                if (renderer.Element == null)
                    return true;

                // URLs containing "/pdf", "mailto" or the maps address, compared in lower case, go
                // to the system through a view intent and stay out of the WebView.
                if (url.ToLower().Contains("/pdf") || url.ToLower().Contains("mailto") || url.ToLower().Contains("www.google.com/maps"))
                {
                    view.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));
                    return true;
                }
                else if (lastUrl.Equals(url))
                {
                    // Two requests in a row for the same URL send the second one to the system
                    // viewer instead of loading it here; this comparison is exact and
                    // case-sensitive.
                    view.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));
                    return true;
                }
                else
                {
                    // Any other URL is remembered, and returning false lets the WebView load it
                    // itself.
                    lastUrl = url;
                    return false;
                }
            }

            /// <summary>
            /// Same rules as the string overload, with the URL read from the request; both
            /// overloads share lastUrl.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
            {
                if (renderer.Element == null)
                    return true;

                string url = request.Url.ToString();
                if (url.ToLower().Contains("/pdf") || url.ToLower().Contains("mailto") || url.ToLower().Contains("www.google.com/maps"))
                {
                    view.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));
                    return true;
                }
                else if (lastUrl.Equals(url))
                {
                    view.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url)));
                    return true;
                }
                else
                {
                    lastUrl = url;
                    return false;
                }
            }

            public override void OnPageStarted(global::Android.Webkit.WebView view, string url, Bitmap favicon)
            {
                if (renderer?.Element == null)
                    return;

                // The client passes itself as sender, and the element is told the URL before the
                // base handler runs.
                renderer.Element.StartNavigation(this, url);
                base.OnPageStarted(view, url, favicon);
            }

            public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                // The bare asset-folder URL produces no navigation-finished report.
                if (renderer.Element == null || url == "file:///android_asset/")
                    return;

                renderer.UpdateCanGoBackForward();
                renderer.Element.FinishNavigation(this, null);
                base.OnPageFinished(view, url);
            }

            [Obsolete]
            public override void OnReceivedError(global::Android.Webkit.WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
            {
                // Errors end navigation as well, so the element gets FinishNavigation whether a
                // page succeeds or fails.
                renderer.UpdateCanGoBackForward();
                renderer.Element.FinishNavigation(this, null);
                base.OnReceivedError(view, errorCode, description, failingUrl);
            }

            public override void OnReceivedError(global::Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                if (renderer?.Element == null)
                    return;

                renderer.UpdateCanGoBackForward();
                renderer.Element.FinishNavigation(this, null);
                base.OnReceivedError(view, request, error);
            }
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // Releasing the renderer reference on dispose breaks the link from the native
                    // client back to the renderer.
                    renderer = null;
                }
            }
        }

        public HybridWebViewRenderer(Context context) : base(context)
        {
            this.context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            // The native WebView is created once per renderer, and later element changes reuse it.
            if (Control == null)
            {
                var webView = new WebView(context);
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.BuiltInZoomControls = true;
                webView.Settings.DisplayZoomControls = false;
                webView.Settings.LoadWithOverviewMode = true;
                webView.Settings.UseWideViewPort = true;

                webView.SetWebViewClient(new HybridWebViewClient(this));
                SetNativeControl(webView);
            }
            if (e.OldElement != null)
            {
                HybridWebView formsWebView = e.OldElement;
                formsWebView.GoBackRequested -= OnElementGoBackRequested;
            }
            if (e.NewElement != null)
            {
                e.NewElement.GoBackRequested += OnElementGoBackRequested;
                // The element's Source is turned into a URL string with ToString and loaded again
                // for every new element.
                Control.LoadUrl(Element.Source.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup runs only for managed disposal while an element is still attached. Loading
            // stops before the element handler is removed and the base class disposes the control.
            if (disposing && Element != null)
            {
                if (Control != null)
                {
                    Control.StopLoading();
                }
                Element.GoBackRequested -= OnElementGoBackRequested;
            }
            base.Dispose(disposing);
        }

        void OnElementGoBackRequested(object sender, EventArgs e)
        {
            // With no history, the call only refreshes CanGoBack.
            if (Control.CanGoBack())
            {
                Control.GoBack();
            }
            UpdateCanGoBackForward();
        }

        void UpdateCanGoBackForward()
        {
            if (Element == null || Control == null)
            {
                return;
            }
            // This runs after each finished or failed page and after each back request, so the
            // element's flag follows the native history.
            Element.CanGoBack = Control.CanGoBack();
        }
    }
}
