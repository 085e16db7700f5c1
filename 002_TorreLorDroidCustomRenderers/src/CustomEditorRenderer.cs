/*
 * Adjusts the native editor when a CustomEditor attaches. With HideBorder it drops the background,
 * sets 14sp text and zero padding. It also sets the hosting activity window's soft-input mode from
 * ResizeForKeyboard.
 */
using Android.Content;
using Android.OS;
using Android.App;
using Android.Views;
using Android.Widget;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using System.ComponentModel;
using Android.Graphics;
using AndroidX.AppCompat.Widget;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomEditor), typeof(CustomEditorRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null && Element != null)
            {
                var element = (CustomEditor)Element;

                if (element.HideBorder)
                {
                    Control.SetBackground(null);
                    Control.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                    Control.SetPadding(0, 0, 0, 0);
                }

                // The cast yields null when the renderer's context is not an Activity, and the
                // window mode is then left as it was.
                var context = Context as Activity;
                if (context != null)
                {
                    if (element.ResizeForKeyboard)
                    {
                        // AdjustResize plus the helper lets the content shrink when the keyboard
                        // opens; each call attaches a new helper with its own layout listener.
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
    }
}
