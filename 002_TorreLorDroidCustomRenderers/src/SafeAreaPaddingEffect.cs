/*
 * Sets the top padding of a Forms Layout when the effect is attached so its content starts below
 * the status bar. The height is read in pixels from the system "status_bar_height" dimension and
 * divided by the display density to give Forms units. If that resource is missing, the layout
 * already has a top padding, or the height is zero, the top padding is set to 25 instead. Elements
 * that aren't layouts are left unchanged, and exceptions are swallowed.
 */
using System;
using Android.Views;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidView = global::Android.Views.View;

namespace TorreLor.Droid.CustomRenderers
{
    public class SafeAreaPaddingEffect : PlatformEffect
    {
        /// <summary>
        /// Thickness is a struct, so this holds a copy of the layout's padding that must be
        /// assigned back to take effect.
        /// </summary>
        Thickness padding;
        protected override void OnAttached()
        {
            try
            {
                if (Element is Layout formElement)
                {
                    padding = formElement.Padding;

                    var topPadding = 0;
                    int resourceId = global::Android.Content.Res.Resources.System.GetIdentifier("status_bar_height", "dimen", "android");
                    if (resourceId > 0 && padding.Top == 0)
                    {
                        float density = global::Android.Content.Res.Resources.System.DisplayMetrics.Density;
                        topPadding = global::Android.Content.Res.Resources.System.GetDimensionPixelSize(resourceId);
                        if (topPadding > 0)
                        {
                            // Example: 72 pixels at density 3 gives a top padding of 24.
                            padding.Top = topPadding / density;
                            formElement.Padding = padding;
                            return;
                        }

                    }

                    // The fallback also runs when the layout already had a non-zero top padding,
                    // replacing it with 25.
                    padding.Top = 25;
                    formElement.Padding = padding;
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Does nothing, so the padding set in OnAttached stays on the layout after the effect is
        /// removed.
        /// </summary>
        protected override void OnDetached()
        {

        }
    }
}
