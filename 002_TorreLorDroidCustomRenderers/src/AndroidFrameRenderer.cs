/*
 * Draws every Xamarin.Forms Frame through the default renderer and then strokes a rounded outline
 * in the Frame's BorderColor on top of it. Draw lets the base pass paint first so the outline
 * lands above the content, then DrawOutline builds a fresh path the size of the canvas on each
 * draw. Exceptions from either step are written to the console and swallowed, so a failed draw
 * leaves the view without an outline instead of stopping it.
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

[assembly: ExportRenderer(typeof(Frame), typeof(AndroidFrameRenderer))]
namespace TorreLor.Droid.CustomRenderers
{
    /// <summary>
    /// This class is use to draw the border color of Forms Frame.
    /// </summary>
    public class AndroidFrameRenderer : VisualElementRenderer<Frame>
    {
        /// <summary>
        /// Resolved on each access from the current-activity plugin, so it reflects whichever
        /// activity is current when drawing happens.
        /// </summary>
        private Context CurrentContext => CrossCurrentActivity.Current.Activity;
        public AndroidFrameRenderer(Context context) : base(context)
        {

        }

        public override void Draw(Canvas canvas)
        {
            try
            {
                base.Draw(canvas);
                DrawOutline(canvas);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private void DrawOutline(Canvas canvas)
        {
            try
            {
                // The 4-unit radius is converted from device-independent units to pixels; at a
                // density of 2 it becomes 8 pixels on both axes.
                var radius = 4f;
                var radiusX = CurrentContext.ApplicationContext.ToPixels(radius);
                var radiusY = CurrentContext.ApplicationContext.ToPixels(radius);
                var path = new Path();
                var direction = Path.Direction.Cw;
                // The path runs along the canvas edges, so half of the 2-pixel stroke falls
                // outside the canvas.
                var rect = new RectF(0, 0, canvas.Width, canvas.Height);
                path.AddRoundRect(rect, radiusX, radiusY, direction);
                var strokeWidth = 2f;
                var frame = Element;

                var paint = new Paint
                {
                    AntiAlias = true
                };

                paint.StrokeWidth = strokeWidth;
                paint.SetStyle(Paint.Style.Stroke);
                paint.Color = frame.BorderColor.ToAndroid();
                canvas.DrawPath(path, paint);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
