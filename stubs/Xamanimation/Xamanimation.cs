// Stand-in for the Xamanimation package (not served here): only the members the app calls.
// The two animations run with Xamarin.Forms' own ScaleTo and TranslateTo.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamanimation
{
    public abstract class AnimationBase
    {
        internal abstract Task RunAsync(VisualElement target);
    }

    /// <summary>A heartbeat: the element grows, shrinks back, beats once more and settles at its own scale.</summary>
    public class HeartAnimation : AnimationBase
    {
        internal override async Task RunAsync(VisualElement target)
        {
            var scale = target.Scale;
            await target.ScaleTo(scale * 1.3, 150, Easing.CubicOut);
            await target.ScaleTo(scale, 150, Easing.CubicIn);
            await target.ScaleTo(scale * 1.15, 100, Easing.CubicOut);
            await target.ScaleTo(scale, 100, Easing.CubicIn);
        }
    }

    /// <summary>A jump: the element rises and lands back where it was.</summary>
    public class JumpAnimation : AnimationBase
    {
        internal override async Task RunAsync(VisualElement target)
        {
            var x = target.TranslationX;
            var y = target.TranslationY;
            await target.TranslateTo(x, y - 20, 150, Easing.CubicOut);
            await target.TranslateTo(x, y, 150, Easing.BounceOut);
            target.TranslationY = y; // the bounce easing ends a hair short of its end value
        }
    }

    public static class AnimationExtensions
    {
        public static Task Animate(this VisualElement visualElement, AnimationBase animation)
        {
            if (visualElement == null) throw new ArgumentNullException(nameof(visualElement));
            if (animation == null) throw new ArgumentNullException(nameof(animation));
            return animation.RunAsync(visualElement);
        }
    }
}
