/*
 * Renders CustomRangeSlider on Android by extending the range slider renderer. Once an element is
 * attached it makes sure a native RangeSliderControl exists. When TrackColor differs from the
 * default colour, it sets the active track colour and tints both thumb bitmaps with it. Each thumb
 * bitmap is wrapped in a BitmapDrawable with a SrcIn colour filter, and ConvertToBitmap draws that
 * drawable into a new bitmap of the same size, which replaces the control's thumb image.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using TorreLor;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.RangeSlider.Forms;
using AndroidColor = global::Android.Graphics.Color;
using Path = System.IO.Path;
using FormsColor = global::Xamarin.Forms.Color;

[assembly: ExportRenderer(typeof(CustomRangeSlider), typeof(CustomRangeSliderRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    public class CustomRangeSliderRenderer : RangeSliderRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.RangeSlider.Forms.RangeSlider> e)
        {
            base.OnElementChanged(e);

            if (Element != null)
            {
                // A native control is created here only when the base renderer left Control null,
                // so the colour code below always has a control to work on.
                if (Control == null)
                {
                    Xamarin.RangeSlider.RangeSliderControl rangeSlider = new Xamarin.RangeSlider.RangeSliderControl(Context);
                    SetNativeControl(rangeSlider);
                }

                var element = (CustomRangeSlider)Element;
                // A TrackColor equal to default(Color) leaves the track and thumb colours as the
                // control set them.
                if (element.TrackColor != default(FormsColor))
                {

                    Control.ActiveColor = element.TrackColor.ToAndroid();
                    // SrcIn keeps the thumb's alpha and replaces its colour with the track colour,
                    // so the thumb shape stays and only its colour changes. One filter is shared
                    // by the normal and pressed thumbs.
                    PorterDuffColorFilter filter = new PorterDuffColorFilter(element.TrackColor.ToAndroid(), PorterDuff.Mode.SrcIn);
                    BitmapDrawable color1 = new BitmapDrawable(Context.Resources, Control.ThumbImage);
                    color1.SetColorFilter(filter);
                    Control.ThumbImage = ConvertToBitmap(color1, Control.ThumbImage);
                    BitmapDrawable color2 = new BitmapDrawable(Context.Resources, Control.ThumbPressedImage);
                    color2.SetColorFilter(filter);
                    Control.ThumbPressedImage = ConvertToBitmap(color2, Control.ThumbPressedImage);

                }


            }
        }

        /// <summary>
        /// Rasterises a drawable into a new ARGB_8888 bitmap the size of the given bitmap; the 8888
        /// format keeps the thumb's transparent pixels.
        /// </summary>
        private static Bitmap ConvertToBitmap(Drawable drawable, Bitmap bitmap)
        {
            // Create a bitmap the same size as the original bitmap.
            Bitmap returnBitmap = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);

            // Create a canvas that draws into the new bitmap.
            Canvas canvas = new Canvas(returnBitmap);

            // Matching the bounds to the source bitmap's size draws the drawable one-to-one, with
            // no scaling.
            drawable.SetBounds(0, 0, bitmap.Width, bitmap.Height);

            drawable.Draw(canvas);

            // Return.
            return returnBitmap;
        }




    }

}
