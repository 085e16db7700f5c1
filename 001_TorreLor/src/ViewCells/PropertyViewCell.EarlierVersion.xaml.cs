/*
 * Builds a list cell whose carousel shows each item as a 200-high tile: an image bound to the
 * item, a centred loading spinner and a tap that runs a command. The constructor loads the markup
 * and looks up the named controls before setting the item template, because CreateCarouselItem
 * reads carouselView.
 */
using FFImageLoading.Forms;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.ViewCells
{
    public partial class PropertyViewCell : ViewCell
    {
        public PropertyViewCell()
        {
            this.__InitComponentRuntime();
            // The DataTemplate calls CreateCarouselItem once for each tile it needs, so every item
            // gets its own grid, image and spinner.
            this.carouselView.ItemTemplate = new DataTemplate(this.CreateCarouselItem);
        }

        private void __InitComponentRuntime()
        {
            this.LoadFromXaml(typeof(PropertyViewCell));
            carouselView = this.FindByName<CarouselView>("carouselView");
            imgParking = this.FindByName<Image>("imgParking");
            lblParking = this.FindByName<Label>("lblParking");
        }

        private object CreateCarouselItem()
        {
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                RowDefinitions = { new RowDefinition { Height = new GridLength(200) } }
            };

            var tapGesture = new TapGestureRecognizer();
            // The source is the carousel, so TapCommand comes from the carousel's BindingContext,
            // not from the tapped item.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.TapCommand", source: this.carouselView));
            grid.GestureRecognizers.Add(tapGesture);

            var cachedImage = new CachedImage
            {
                StyleId = "cachedImage",
                Aspect = Aspect.AspectFill,
                HeightRequest = 200,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // "." binds to the item itself, so each carousel item must work as an image source.
            cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("."));
            grid.Children.Add(cachedImage);

            // The spinner's BindingContext is the image, so IsLoading reads the image's own
            // loading state.
            var loadingIndicator = new ActivityIndicator
            {
                BindingContext = cachedImage,
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 24,
                Color = (Color)Application.Current.Resources["Orange"]
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            grid.Children.Add(loadingIndicator);

            return grid;
        }
    }
}
