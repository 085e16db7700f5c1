/*
 * Turns touch input on a GestureFrame into swipe callbacks on the element. Touch and
 * generic-motion events from the native view are fed into a GestureDetector built around a
 * CustomGestureListener. The listener's four swipe events are forwarded to the matching methods of
 * the Forms element. Handlers are attached when there was no previous element and detached when
 * the element is removed. The same listener and detector serve the renderer for its whole life.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using TorreLor.CustomRenderers;
using TorreLor.Droid.CustomRenderers;
using Plugin.CurrentActivity;
using System;
using GD = global::Android.Graphics.Drawables.GradientDrawable;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Runtime;
using Android.Views;
using System.Runtime.CompilerServices;

[assembly: ExportRenderer(typeof(GestureFrame),typeof(GestureFrameRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    /// <summary>
    /// This class is use to get swipe event for form Frame control in Xamarin.Form
    /// </summary>
    public class GestureFrameRenderer : Xamarin.Forms.Platform.Android.FrameRenderer
    {
        private Context CurrentContext => CrossCurrentActivity.Current.Activity;

        private readonly CustomGestureListener listener;
        private readonly GestureDetector detector;

        public GestureFrameRenderer(Context context) : base(context)
        {            
            // The listener is created first because the detector takes it at construction,
            // together with the renderer's context.
            this.listener = new CustomGestureListener();
            this.detector = new GestureDetector(context, listener);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            base.OnElementChanged(e);
          
            // Removal detaches every handler. The attach block below runs only when there was no
            // previous element, so swapping one element for another keeps the existing
            // subscriptions and does not add a second set.
            if (e.NewElement == null)
            {
                base.GenericMotion -= OnGenericMotionEvent;
                base.Touch -= OnTouchEvent;

                listener.OnSwipeDown -= OnSwipeDown;
                listener.OnSwipeUp -= OnSwipeUp;
                listener.OnSwipeLeft -= OnSwipeLeft;
                listener.OnSwipeRight -= OnSwipeRight;

            }
            if (e.OldElement == null)
            {
                base.GenericMotion += OnGenericMotionEvent;
                base.Touch += OnTouchEvent;

                listener.OnSwipeDown += OnSwipeDown;
                listener.OnSwipeUp += OnSwipeUp;
                listener.OnSwipeLeft += OnSwipeLeft;
                listener.OnSwipeRight += OnSwipeRight;
            }
        }

        private void OnGenericMotionEvent(object sender, GenericMotionEventArgs e)
        {
            // Both input handlers pass the raw motion event to the detector, which reports
            // recognised gestures to the listener.
            this.detector.OnTouchEvent(e.Event);
        }

        private void OnTouchEvent(object sender, TouchEventArgs e)
        {
            this.detector.OnTouchEvent(e.Event);
        }

        private void OnSwipeDown(object sender, EventArgs e)
        {
            // Each swipe handler reads the element at call time, so it reaches whichever
            // GestureFrame the renderer holds at that moment.
            var element = base.Element as GestureFrame;
            element.OnSwipeDown();
        }

        private void OnSwipeUp(object sender, EventArgs e)
        {
            var element = base.Element as GestureFrame;
            element.OnSwipeUp();
        }

        private void OnSwipeLeft(object sender, EventArgs e)
        {
            var element = base.Element as GestureFrame;
            element.OnSwipeLeft();
        }

        private void OnSwipeRight(object sender, EventArgs e)
        {
            var element = base.Element as GestureFrame;
            element.OnSwipeRight();
        }
    }
}
