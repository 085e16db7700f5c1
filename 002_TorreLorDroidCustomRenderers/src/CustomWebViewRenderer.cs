/*
 * Configures the WebView behind a CustomWebView for scripts, file and content access, zooming and
 * overlay scrollbars. It also installs a chrome client that asks the user before a page may use
 * the camera or microphone. The renderer keeps its context as an Activity and hands it to that
 * client, which uses it to build and show the dialog.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;	
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;

[assembly: ExportRenderer(typeof(TorreLor.CustomRenderers.CustomWebView), typeof(CustomWebViewRenderer))]

namespace TorreLor.Droid.CustomRenderers
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Null when the renderer was created with a context that is not an Activity.
        /// </summary>
        Android.App.Activity  mContext;

        public CustomWebViewRenderer(Context context) : base(context)
        {
            mContext = context as Android.App.Activity;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.BuiltInZoomControls = false;
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowContentAccess = true;
                Control.Settings.AllowFileAccessFromFileURLs = true;
                Control.Settings.AllowUniversalAccessFromFileURLs = true;
                Control.ScrollBarStyle = Android.Views.ScrollbarStyles.OutsideOverlay;
                Control.ScrollbarFadingEnabled = false;
                Control.Settings.LoadWithOverviewMode = true;
                // This later assignment overrides the false set at the start, so built-in zoom
                // ends up enabled.
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.SetPluginState(WebSettings.PluginState.On);
                // Passing true clears the disk cache files as well as the in-memory cache.
                Control.ClearCache(true);
                Control.SetWebChromeClient(new MyWebClient(mContext));
            }
        }
    }

    public class MyWebClient : WebChromeClient
    {
        private Android.App.Activity  mContext;

        public MyWebClient(Android.App.Activity context)
        {
            mContext = context;
        }

        [Android.Annotation.TargetApiAttribute(Value = 21)] 
        public override void OnPermissionRequest(PermissionRequest request)
        {
            // Only video-capture and audio-capture resources are kept. A request for other
            // resources alone is denied at once, and a mixed request is offered for the capture
            // parts only.
            string[] allowed = System.Array.FindAll(request.GetResources(), r => r == PermissionRequest.ResourceVideoCapture || r == PermissionRequest.ResourceAudioCapture);
            if (allowed.Length == 0)
            {
                request.Deny();
                return;
            }
            // The dialog is built and shown on the activity's UI thread. It cannot be cancelled,
            // so it closes only through Allow or Deny, and each of those answers the request.
            mContext.RunOnUiThread(()=> {
                new Android.App.AlertDialog.Builder(mContext)
                    .SetTitle("Permission request")
                    .SetMessage(request.Origin + " wants to use: " + string.Join(", ", allowed))
                    .SetPositiveButton("Allow", (s, args) => request.Grant(allowed))
                    .SetNegativeButton("Deny", (s, args) => request.Deny())
                    .SetCancelable(false)
                    .Show();
            });
        }
        
    }
}
