/*
 * Renders CustomDatePicker on Android by restyling the native control after the base renderer
 * creates it. When HideBorder is set, the background and padding are removed and the text is fixed
 * at 14sp, centred vertically. The Forms TextAlignment is mapped to an Android text alignment.
 * When Image is neither empty nor "Empty", the background becomes a one-layer LayerDrawable
 * holding that image. AddPickerStyles builds that layer and GetDrawable loads the bitmap through
 * ResourceManager using the current activity. Both fit the image to 60 by 40 pixels at the right,
 * scaling the bitmap itself up to API 22 and sizing the layer above it. Setup errors are logged
 * through Logger.LogError and go no further.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using TorreLor;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidColor = global::Android.Graphics.Color;
using AppCompatTextView = AndroidX.AppCompat.Widget.AppCompatTextView;
using BitmapDrawable = global::Android.Graphics.Drawables.BitmapDrawable;
using LayerDrawable = global::Android.Graphics.Drawables.LayerDrawable;
using ImageView = global::Android.Widget.ImageView;
using Rect = global::Android.Graphics.Rect;
using TextAlignment = Xamarin.Forms.TextAlignment;
using Plugin.CurrentActivity;
using TorreLor.Extensions;
using Android.App;
using TorreLor.Services;

[assembly: ExportRenderer(typeof(CustomDatePicker), typeof(CustomDatePickerRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    internal class CustomDatePickerRenderer : DatePickerRenderer
    {
        /// <summary>
        /// Read on every access from CrossCurrentActivity, so drawables are resolved against
        /// whichever activity is current at that moment rather than the renderer's constructor
        /// context.
        /// </summary>
        Context CurrentContext => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
        public CustomDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            try
            {


                base.OnElementChanged(e);
                if (Control != null && Element != null)
                {
                    // The renderer is exported for CustomDatePicker only. Were Element another
                    // DatePicker type, element would be null and the next line would throw into
                    // the catch block below.
                    CustomDatePicker element = Element as CustomDatePicker;
                    if (element.HideBorder)
                    {
                        // Clearing the background removes the native border drawing, and zero
                        // padding lets the text sit at the control's edges.
                        Control.SetBackground(null);
                        Control.SetPadding(0, 0, 0, 0);
                        Control.Gravity = GravityFlags.CenterVertical;
                        Control.SetTextSize(ComplexUnitType.Sp, 14f);
                    }

                    // Center, and any value not listed, falls to Android's Gravity mode, which
                    // aligns text by the view's gravity (CenterVertical when HideBorder was set).
                    switch (element.TextAlignment)
                    {
                        case TextAlignment.Start:
                            Control.TextAlignment = Android.Views.TextAlignment.TextStart;
                            break;
                        case TextAlignment.End:
                            Control.TextAlignment = Android.Views.TextAlignment.TextEnd;
                            break;
                        case TextAlignment.Center:
                        default:
                            Control.TextAlignment = Android.Views.TextAlignment.Gravity;
                            break;
                    }

                    // "Empty" is treated the same as a missing image name, so neither replaces the
                    // background.
                    if (!string.IsNullOrEmpty(element.Image) && element.Image != "Empty")
                    {

                        // This runs after the HideBorder step, so an image background replaces the
                        // null background set there.
                        Control.Background = AddPickerStyles(element.Image);
                    }
                }


            }
            catch (Exception ex)
            {
                Logger.LogError("CustomDatePickerRenderer Android", "OnElementChanged", ex);
            }

        }

        /// <summary>
        /// Wraps the image in a single-layer LayerDrawable. The 30-pixel right inset keeps the
        /// image 30 pixels in from the control's right edge.
        /// </summary>
        public LayerDrawable AddPickerStyles(string imagePath)
        {
            Drawable[] layers = new Drawable[1];

            Drawable _drawable = GetDrawable(imagePath);

            layers[0] = _drawable;

            LayerDrawable layerDrawable = new LayerDrawable(layers);

            // set margin of the LayerDrawable
            layerDrawable.SetLayerInset(
                0, // index of the drawable to adjust [our background image]
                0, // number of pixels to add to the left bound [our background image padding left]
                0,  // number of pixels to add to the top bound [our background image padding top]
                30, // number of pixels to add to the right bound [our background image padding right]
                0  // number of pixels to add to the bottom bound [our background image padding bottom]
            );
            // SetLayerWidth, SetLayerHeight and SetLayerGravity need API 23 or later. Here the
            // layer is fixed at 60 by 40 pixels and pinned right and vertically centred; older
            // devices rely on the pre-scaled bitmap from GetDrawable instead.
            if ((int)Build.VERSION.SdkInt > 22)
            {

                layerDrawable.SetLayerWidth(0, 60);
                layerDrawable.SetLayerHeight(0, 40);
                layerDrawable.SetLayerGravity(0, GravityFlags.Right | GravityFlags.CenterVertical);
            }
            return layerDrawable;
        }

        /// <summary>
        /// The cast to BitmapDrawable throws when the resource is some other drawable type, and
        /// that exception reaches the catch in OnElementChanged.
        /// </summary>
        private BitmapDrawable GetDrawable(string imagePath)
        {
            var imageDrawable = ResourceManager.GetDrawable(CurrentContext, imagePath);
            var bitmap = ((BitmapDrawable)imageDrawable).Bitmap;
            BitmapDrawable imageView;
            // Up to API 22 the bitmap is scaled to 60 by 40 with filtering, and the drawable's own
            // Right gravity takes the place of the layer gravity that can't be set on these
            // versions.
            if ((int)Build.VERSION.SdkInt <= 22)
            {
                imageView = new BitmapDrawable(Resources, Bitmap.CreateScaledBitmap(bitmap, 60, 40, true));
                imageView.Gravity = GravityFlags.Right;
            }
            else
            {

                // From API 23 an unscaled copy is used, because the layer size calls in
                // AddPickerStyles do the sizing.
                imageView = new BitmapDrawable(Resources, Bitmap.CreateBitmap(bitmap));
            }

            return imageView;
        }



    }


}
