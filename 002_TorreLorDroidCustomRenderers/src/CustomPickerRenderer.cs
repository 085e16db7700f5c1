/*
 * Renders CustomPicker on Android on top of the AppCompat picker renderer, then restyles the
 * native control. HideBorder strips the background and padding and fixes the text at 14sp, centred
 * vertically. Center and End horizontal alignment then overwrite the gravity. An Image other than
 * empty or "Empty" becomes the background through a one-layer LayerDrawable. AddPickerStyles and
 * GetDrawable load that image via ResourceManager with the current activity and fit it to 60 by 40
 * pixels at the right. They scale the bitmap itself up to API 22 and size the layer above that.
 * Failures are logged through Logger.LogError and otherwise ignored.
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
using TorreLor.Extensions;
using Plugin.CurrentActivity;
using Android.App;
using TorreLor.Services;

[assembly: ExportRenderer(typeof(CustomPicker), typeof(CustomPickerRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    internal class CustomPickerRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {

        /// <summary>
        /// Resolved from CrossCurrentActivity on each access, so image lookups use the activity
        /// that is current when OnElementChanged runs.
        /// </summary>
        Context CurrentContext => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

        public CustomPickerRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            try
            {


                base.OnElementChanged(e);
                if (Control != null && Element != null)
                {
                    CustomPicker element = Element as CustomPicker;

                    // A Picker that isn't a CustomPicker keeps the base renderer's appearance
                    // untouched.
                    if (element == null)
                    {
                        return;
                    }

                    // This runs before the alignment checks, so its CenterVertical gravity
                    // survives only when the alignment is Start.
                    if(element.HideBorder)
                    {
                         Control.SetTextSize(ComplexUnitType.Sp, 14f);
        Control.SetBackground(null);
        Control.Gravity = GravityFlags.CenterVertical;
        Control.SetPadding(0,0,0,0);
                    }


                    // Center replaces the gravity with the horizontal flag alone, dropping the
                    // vertical centring set for HideBorder.
                    if (element.HorizontalTextAlignment == TextAlignment.Center)
        Control.Gravity = GravityFlags.CenterHorizontal;


    // End replaces the gravity with End plus vertical centring, while Start leaves whatever
    // gravity is already set.
    if (element.HorizontalTextAlignment == TextAlignment.End)
        Control.Gravity = GravityFlags.End | GravityFlags.CenterVertical;

                    if (!string.IsNullOrEmpty(element.Image) && element.Image != "Empty")
                    {

                        // Set after HideBorder, so the image background replaces the null
                        // background applied there.
                        Control.Background = AddPickerStyles(element.Image);
                    }
                }


            }
            catch (Exception ex)
            {
                Logger.LogError("CustomPickerRenderer Android", "OnElementChanged", ex);
            }

        }

        /// <summary>
        /// Builds a single-layer drawable whose 30-pixel right inset keeps the image clear of the
        /// control's right edge.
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
            // The per-layer size and gravity calls need API 23 or later. On those versions the
            // layer is fixed at 60 by 40 pixels, right-aligned and vertically centred; earlier
            // versions use the pre-scaled bitmap instead.
            if ((int)Build.VERSION.SdkInt > 22)
            {

                layerDrawable.SetLayerWidth(0, 60);
                layerDrawable.SetLayerHeight(0, 40);
                layerDrawable.SetLayerGravity(0, GravityFlags.Right | GravityFlags.CenterVertical);
            }
            return layerDrawable;
        }

        /// <summary>
        /// Casting the loaded resource to BitmapDrawable throws for any other drawable type, and
        /// that exception ends up in OnElementChanged's catch.
        /// </summary>
        private BitmapDrawable GetDrawable(string imagePath)
        {
            var imageDrawable = ResourceManager.GetDrawable(CurrentContext, imagePath);
            var bitmap = ((BitmapDrawable)imageDrawable).Bitmap;
            BitmapDrawable imageView;
            // Up to API 22 the bitmap is scaled to 60 by 40 here, and Right gravity on the
            // drawable places it in place of the layer gravity.
            if ((int)Build.VERSION.SdkInt <= 22)
            {
                imageView = new BitmapDrawable(Resources, Bitmap.CreateScaledBitmap(bitmap, 60, 40, true));
                imageView.Gravity = GravityFlags.Right;
            }
            else
            {

                // From API 23 an unscaled copy is used, because AddPickerStyles sizes the layer.
                imageView = new BitmapDrawable(Resources, Bitmap.CreateBitmap(bitmap));
            }

            return imageView;
        }



    }

}
