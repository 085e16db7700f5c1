/*
 * Renders a HtmlFormattedLabel's Text as HTML markup in the native text view when the element
 * attaches.
 */
using Android.Content;
using Android.Text;
using Android.Widget;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(HtmlFormattedLabel), typeof(HtmlFormattedLabelRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    public class HtmlFormattedLabelRenderer : LabelRenderer
    {
        public HtmlFormattedLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            var formattedLabel = (HtmlFormattedLabel)Element;
            // With no element or null text, the native label keeps whatever the base renderer set.
            if (formattedLabel?.Text == null)
            {
                return;
            }

            Android.OS.BuildVersionCodes currentVersionCode = Android.OS.Build.VERSION.SdkInt;
            // From Android N the parse mode must be given; legacy mode separates block elements
            // with blank lines. Earlier versions use the single-argument overload.
            if (currentVersionCode >= Android.OS.BuildVersionCodes.N)
            {
                // A Spannable buffer keeps the styling spans produced by the HTML parse.
                Control.SetText(Html.FromHtml(formattedLabel.Text.ToString(), FromHtmlOptions.ModeLegacy),
                           TextView.BufferType.Spannable);
            }
            else
            {
                Control.SetText(Html.FromHtml(formattedLabel.Text.ToString()), TextView.BufferType.Spannable);
            }
        }
    }
}
