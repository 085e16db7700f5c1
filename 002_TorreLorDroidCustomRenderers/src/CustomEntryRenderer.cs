/*
 * Renders CustomEntry on Android. After the base renderer builds the native edit text, it sets the
 * text size from FontSize in sp, maps HorizontalTextAlignment to gravity, clears the padding, and
 * removes the background when HideBorder is set. It also sets the current activity window's
 * soft-input mode from ResizeForKeyboard: AdjustResize plus
 * KeyboardScreenResizeHelper.assistActivity when true, AdjustNothing when false. On disposal the
 * mode is reset to AdjustUnspecified if the renderer's context is an activity. Exceptions in each
 * override are passed to LoggerService.TrackError.
 */
using Android.Content;
using TorreLor;
using TorreLor.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidColor = global::Android.Graphics.Color;
using AppCompatTextView = AndroidX.AppCompat.Widget.AppCompatTextView;
using TextAlignment = Xamarin.Forms.TextAlignment;
using Android.App;
using Android.Views;
using TorreLor.Services;
using System.Diagnostics;
using System;
using TorreLor.CustomRenderers;
using Plugin.CurrentActivity;

[assembly: ExportRenderer(typeof(CustomEntry), typeof(CustomEntryRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    internal class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null && Element != null)
                {
                    var entry = Element as CustomEntry;
                    Control.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)entry.FontSize);
                    // CenterVertical is the starting gravity, so Start and any value the switch
                    // doesn't match keep vertical centring with the default horizontal placement.
                    Control.Gravity = GravityFlags.CenterVertical;
                    switch (entry.HorizontalTextAlignment)
                    {
                        case TextAlignment.Start:
                            Control.Gravity = GravityFlags.CenterVertical;
                            break;
                        case TextAlignment.Center:
                            // Center centres the text on both axes, while End combines vertical
                            // centring with right alignment.
                            Control.Gravity = GravityFlags.Center;
                            break;
                        case TextAlignment.End:
                            Control.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
                            break;
                        default:
                            break;
                    }
                    Control.SetPadding(0, 0, 0, 0);

                    if (entry.HideBorder)
                    {
                        Control.SetBackground(null);
                    }

                    // The keyboard mode is set on the current activity from CrossCurrentActivity
                    // rather than on the renderer's Context; if there is no current activity the
                    // window is left as it is.
                    var context = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
                    if (context != null)
                    {
                        if (entry.ResizeForKeyboard)
                        {
                            // The soft-input mode belongs to the whole window, so each CustomEntry
                            // that renders overwrites it, and the most recently created entry
                            // decides for every view in that activity.
                            context.Window.SetSoftInputMode(SoftInput.AdjustResize);
                            KeyboardScreenResizeHelper.assistActivity(context);
                        }
                        else
                        {
                            context.Window.SetSoftInputMode(SoftInput.AdjustNothing);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Only adds error logging around the base attach; the behaviour is otherwise the base
        /// renderer's.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            try
            {


                base.OnAttachedToWindow();

            }
            catch (System.Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {

                // Here the renderer's own Context is used, and the window mode is reset only when
                // that context is an Activity. The reset happens before the base detach and
                // dispose calls.
                var activity = Context as Activity;
                if (activity != null)
                {
                    activity.Window.SetSoftInputMode(SoftInput.AdjustUnspecified);
                }

                base.OnDetachedFromWindow();
                base.Dispose(disposing);
            }
            catch (System.Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
