/*
 * When fired, sets the Source of the target, which must be an Image, from the imagePath string.
 */
using Xamarin.Forms;

namespace TorreLor.Helpers
{
    public class ImageTriggerAction : TriggerAction<VisualElement>
    {
        public ImageTriggerAction()
        {
        }

        public string imagePath { get; set; }
        protected override void Invoke(VisualElement visual)
        {
            (visual as Xamarin.Forms.Image).Source = imagePath;
        }
    }
}
