/*
 * Tints the track of a CustomSlider's native seek bar with the element's TrackColor when the
 * element attaches.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;
using AndroidX.AppCompat.Widget;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomSlider), typeof(CustomSliderRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    class CustomSliderRenderer : SliderRenderer
    {
        public CustomSliderRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Slider> e)
        {
            base.OnElementChanged(e);
            if (Control != null && Element != null)
            {
                var element = (CustomSlider)Element;
                // A TrackColor equal to the default Color value is treated as unset and leaves the
                // platform's track drawable untouched.
                if (element.TrackColor != default(Xamarin.Forms.Color))
                {
                    // SrcIn keeps the drawable's shape and alpha but paints it entirely in the
                    // track color.
                    Control.ProgressDrawable.SetColorFilter(new PorterDuffColorFilter(element.TrackColor.ToAndroid(), PorterDuff.Mode.SrcIn));
                }
            }
        }
    }
}
