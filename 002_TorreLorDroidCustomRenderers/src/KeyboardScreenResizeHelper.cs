/*
 * Keeps the activity's root content view sized to the part of the window the keyboard leaves
 * visible. A helper attaches to the first child of the content frame and checks on every global
 * layout pass. It changes the child's height only when the visible height differs from the last
 * height it applied.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Exception = System.Exception;


namespace TorreLor.Droid.CustomRenderers
{
    /// <summary>
    /// This class is to handle, the keyboard overlap to view through screen resize.
    /// </summary>
    public class KeyboardScreenResizeHelper
    {
        private View mChildOfContent;
        /// <summary>
        /// Starts at 0, so the first layout pass always sets the height.
        /// </summary>
        private int usableHeightPrevious;
        private FrameLayout.LayoutParams frameLayoutParams;

        public static void assistActivity(Activity activity)
        {
            // The instance is not stored; it stays reachable through the layout listener it
            // registers, and each call adds another such listener.
            new KeyboardScreenResizeHelper(activity);
        }

        private KeyboardScreenResizeHelper(Activity activity)
        {
            FrameLayout content = (FrameLayout)activity.FindViewById(Android.Resource.Id.Content);
            mChildOfContent = content.GetChildAt(0);
            mChildOfContent.ViewTreeObserver.GlobalLayout += delegate (System.Object sender, EventArgs e) { PossiblyResizeChildOfContent(); };
            frameLayoutParams = (FrameLayout.LayoutParams)mChildOfContent.LayoutParameters;
        }

        private void PossiblyResizeChildOfContent()
        {
            int usableHeightNow = computeUsableHeight();
            if (usableHeightNow != usableHeightPrevious)
            {
                int rootViewHeight = mChildOfContent.RootView.Height;
                int heightDifference = rootViewHeight - usableHeightNow;

                // The difference cancels out, so the height set equals usableHeightNow: a root of
                // 2000 and a visible bottom of 1200 give a difference of 800 and a height of 1200.
                frameLayoutParams.Height = rootViewHeight - heightDifference;

                // The new height takes effect only after a layout is requested.
                mChildOfContent.RequestLayout();
                usableHeightPrevious = usableHeightNow;
            }
        }

        private int computeUsableHeight()
        {
            Rect r = new Rect();
            mChildOfContent.GetWindowVisibleDisplayFrame(r);

            // Below API 21 the visible height is bottom minus top, which leaves out the status
            // bar. From API 21 the bottom edge alone is used, so the top area counts toward the
            // height.
            if ((int)Android.OS.Build.VERSION.SdkInt < 21)
            {
                return (r.Bottom - r.Top);
            }
            else
            {
                return r.Bottom;
            }
        }
    }
}
