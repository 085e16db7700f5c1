/*
 * A list cell that, whenever its binding context changes, returns its carousel to the first item,
 * so new data starts at the first item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyViewCell : ViewCell
    {
        public PropertyViewCell()
        {
            InitializeComponent ();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ResetCarouselPosition();
        }

        private void ResetCarouselPosition()
        {
            if (carouselView == null || carouselView.Position == 0)
            {
                return;
            }

            // Turning off animation and hiding the carousel makes the jump to 0 instant and
            // unseen; both are switched back on afterwards.
            carouselView.IsScrollAnimated = carouselView.IsVisible = false;
            carouselView.Position = 0;
            carouselView.IsScrollAnimated = carouselView.IsVisible = true;
        }

    }
}
