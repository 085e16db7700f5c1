/*
 * Builds this property list cell's view tree in code: an 11-row grid holding an image carousel
 * with overlay icons and a status badge, then price and room counts, address, move-in date,
 * insights, inspection count, and booking and apply buttons. Every element binds by name to the
 * cell's BindingContext. Carousel pages come from CreateCarouselItem, which reads the carouselView
 * field.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

using TorreLor.Model;
using TorreLor.View.ContentViews;
namespace TorreLor.ViewCells
{
    public partial class PropertyViewCell : ViewCell
    {
        // Built in InitializeComponent below; there is no PropertyViewCell.xaml to declare them.
        Xamarin.Forms.CarouselView carouselView;
        Image imgParking;
        Label lblParking;

        /// <summary>
        /// Casts an application-wide resource, so a missing key or wrong type throws.
        /// </summary>
        private static T StaticResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            var rootGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 0d
            };
            for (int row = 0; row < 11; row++)
            {
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            var rootTap = new TapGestureRecognizer();
            rootTap.SetBinding(TapGestureRecognizer.CommandProperty, "TapCommand");
            rootGrid.GestureRecognizers.Add(rootTap);

            var topLine = new BoxView
            {
                HeightRequest = 1d,
                Color = StaticResource<Color>("LightMediumGrey")
            };
            Grid.SetRow(topLine, 0);
            rootGrid.Children.Add(topLine);

            var earlyBirdGrid = new Grid
            {
                BackgroundColor = StaticResource<Color>("Maroon")
            };
            earlyBirdGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            earlyBirdGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            earlyBirdGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            earlyBirdGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            earlyBirdGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            earlyBirdGrid.SetBinding(VisualElement.IsVisibleProperty, "EarlyBirdListed");
            Grid.SetRow(earlyBirdGrid, 1);

            var earlyBirdImage = new Image
            {
                Source = "early_bird.png",
                WidthRequest = 30d
            };
            Grid.SetColumn(earlyBirdImage, 1);
            earlyBirdGrid.Children.Add(earlyBirdImage);

            var earlyBirdLabel = new Label
            {
                FontSize = 12d,
                HeightRequest = 40d,
                Text = "Early Bird Property",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(earlyBirdLabel, 2);
            earlyBirdGrid.Children.Add(earlyBirdLabel);
            rootGrid.Children.Add(earlyBirdGrid);

            var imagesGrid = new Grid
            {
                HeightRequest = 200d
            };
            Grid.SetRow(imagesGrid, 2);

            carouselView = new CarouselView
            {
                StyleId = "carouselView",
                EmptyView = new Image
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 200d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Source = "no_property_image.png"
                },
                ItemTemplate = new DataTemplate(CreateCarouselItem)
            };
            carouselView.SetBinding(ItemsView.ItemsSourceProperty, "Images");
            imagesGrid.Children.Add(carouselView);

            var videoImage = new Image
            {
                Margin = new Thickness(20d, 30d),
                HeightRequest = 30d,
                HorizontalOptions = LayoutOptions.Start,
                Source = "video_icon",
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 30d
            };
            videoImage.SetBinding(VisualElement.IsVisibleProperty, "IsVideoVisible");
            var videoTap = new TapGestureRecognizer();
            videoTap.SetBinding(TapGestureRecognizer.CommandProperty, "VideoCommand");
            videoImage.GestureRecognizers.Add(videoTap);
            imagesGrid.Children.Add(videoImage);

            var likeImage = new Image
            {
                Margin = new Thickness(20d, 30d),
                HeightRequest = 30d,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 30d
            };
            likeImage.SetBinding(Image.SourceProperty, new Binding("LikeState", converter: StaticResource<IValueConverter>("PropertyLikeStateImageConverter")));
            var likeTap = new TapGestureRecognizer();
            likeTap.SetBinding(TapGestureRecognizer.CommandProperty, "LikeCommand");
            likeImage.GestureRecognizers.Add(likeTap);
            imagesGrid.Children.Add(likeImage);

            var hideImage = new Image
            {
                Margin = new Thickness(20d, 30d),
                HeightRequest = 30d,
                HorizontalOptions = LayoutOptions.End,
                Opacity = 1d,
                Scale = 1d,
                Source = "hide_icon.png",
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 30d
            };
            var hideTap = new TapGestureRecognizer();
            hideTap.SetBinding(TapGestureRecognizer.CommandProperty, "HideCommand");
            hideImage.GestureRecognizers.Add(hideTap);
            var deletedTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("Deleted"),
                Value = "True"
            };
            deletedTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"show_icon.png" });
            hideImage.Triggers.Add(deletedTrigger);
            imagesGrid.Children.Add(hideImage);

            var statusLabel = new Label
            {
                FontSize = 12d,
                HeightRequest = 30d,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 60d
            };
            statusLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Status", converter: StaticResource<IValueConverter>("PropertyStatusBackgroundColorConverter")));
            statusLabel.SetBinding(Label.TextProperty, new Binding("Status", converter: StaticResource<IValueConverter>("PropertyStatusTextConverter")));
            imagesGrid.Children.Add(statusLabel);
            rootGrid.Children.Add(imagesGrid);

            var detailsGrid = new Grid
            {
                Padding = new Thickness(10d, 10d, 10d, 0d)
            };
            Grid.SetRow(detailsGrid, 3);
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30d) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20d) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10d) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20d) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10d) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20d) });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10d) });

            var priceLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 20d,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = StaticResource<Color>("DarkGrey"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            priceLabel.SetBinding(Label.TextProperty, "DisplayPrice");
            Grid.SetColumn(priceLabel, 0);
            detailsGrid.Children.Add(priceLabel);

            var bedImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 15d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = "bed_icon.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 18d
            };
            Grid.SetColumn(bedImage, 1);
            detailsGrid.Children.Add(bedImage);

            var bedsLabel = new Label
            {
                FontSize = 18d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = StaticResource<Color>("Grey"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            bedsLabel.SetBinding(Label.TextProperty, "Beds");
            Grid.SetColumn(bedsLabel, 2);
            detailsGrid.Children.Add(bedsLabel);

            var bathImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 15d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = "bath_icon.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 18d
            };
            Grid.SetColumn(bathImage, 3);
            detailsGrid.Children.Add(bathImage);

            var bathsLabel = new Label
            {
                FontSize = 18d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = StaticResource<Color>("Grey"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            bathsLabel.SetBinding(Label.TextProperty, "Baths");
            Grid.SetColumn(bathsLabel, 4);
            detailsGrid.Children.Add(bathsLabel);

            imgParking = new Image
            {
                StyleId = "imgParking",
                Aspect = Aspect.AspectFit,
                HeightRequest = 15d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = "car_icon.png",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 18d
            };
            Grid.SetRow(imgParking, 0);
            Grid.SetColumn(imgParking, 5);
            detailsGrid.Children.Add(imgParking);

            lblParking = new Label
            {
                StyleId = "lblParking",
                FontSize = 18d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = StaticResource<Color>("Grey"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            lblParking.SetBinding(Label.TextProperty, "Cars");
            Grid.SetRow(lblParking, 0);
            Grid.SetColumn(lblParking, 6);
            detailsGrid.Children.Add(lblParking);
            rootGrid.Children.Add(detailsGrid);

            var addressLabel = new Label
            {
                Margin = new Thickness(0d, 0d, 0d, 5d),
                Padding = new Thickness(10d, 0d),
                FontSize = 18d,
                TextColor = StaticResource<Color>("Grey")
            };
            addressLabel.SetBinding(Label.TextProperty, "Address");
            Grid.SetRow(addressLabel, 4);
            rootGrid.Children.Add(addressLabel);

            var moveInLabel = new Label
            {
                Padding = new Thickness(10d, 0d),
                FontAttributes = FontAttributes.Bold,
                FontSize = 14d,
                TextColor = StaticResource<Color>("DarkGrey"),
                VerticalTextAlignment = TextAlignment.Center
            };
            moveInLabel.SetBinding(Label.TextProperty, new Binding("DisplayAvailableDate", stringFormat: "Move in: {0}"));
            Grid.SetRow(moveInLabel, 5);
            rootGrid.Children.Add(moveInLabel);

            var insightsView = new PropertyInsightsView();
            Grid.SetRow(insightsView, 6);
            insightsView.SetBinding(PropertyInsightsView.PropertyProperty, "Property");
            insightsView.SetBinding(PropertyInsightsView.UpgradeInsightsCommandProperty, "UpgradeInsightsCommand");
            insightsView.SetBinding(VisualElement.IsVisibleProperty, new Binding("Property", converter: StaticResource<IValueConverter>("PropertyInsightsVisibleConverter")));
            rootGrid.Children.Add(insightsView);

            var inspectionCountLabel = new Label
            {
                Padding = new Thickness(10d, 0d),
                FontSize = 16d,
                HeightRequest = 40d,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            inspectionCountLabel.SetBinding(Label.FormattedTextProperty, new Binding("InspectionsAvailable", converter: StaticResource<IValueConverter>("InspectionCountPhraseConverter")));
            Grid.SetRow(inspectionCountLabel, 7);
            rootGrid.Children.Add(inspectionCountLabel);

            var buttonsGrid = new Grid();
            Grid.SetRow(buttonsGrid, 8);
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var bookingFrame = new Frame
            {
                Margin = new Thickness(10d, 0d, 10d, 10d),
                Padding = new Thickness(10d),
                HasShadow = false,
                HeightRequest = 30d
            };
            Grid.SetColumn(bookingFrame, 0);
            bookingFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
            bookingFrame.SetDynamicResource(Frame.BorderColorProperty, "SecondaryColor");
            var bookingTap = new TapGestureRecognizer();
            bookingTap.SetBinding(TapGestureRecognizer.CommandProperty, "BookingCommand");
            bookingFrame.GestureRecognizers.Add(bookingTap);

            var applyHiddenTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsApplyVisible"),
                Value = "False"
            };
            applyHiddenTrigger.Setters.Add(new Setter { Property = Grid.ColumnSpanProperty, Value = 2 });
            bookingFrame.Triggers.Add(applyHiddenTrigger);

            var noInspectionsFrameTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("InspectionsAvailable"),
                Value = "0"
            };
            noInspectionsFrameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            bookingFrame.Triggers.Add(noInspectionsFrameTrigger);

            var bookingStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10d
            };

            var restrictedImage = new Image
            {
                HeightRequest = 20d,
                Source = "restricted_access_icon_white.png",
                WidthRequest = 20d
            };
            restrictedImage.SetBinding(VisualElement.IsVisibleProperty, "RestrictedAccess");
            var noInspectionsImageTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("InspectionsAvailable"),
                Value = "0"
            };
            noInspectionsImageTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = (ImageSource)"restricted_access_icon.png" });
            restrictedImage.Triggers.Add(noInspectionsImageTrigger);
            bookingStack.Children.Add(restrictedImage);

            var bookingLabel = new Label
            {
                FontSize = 14d,
                HorizontalTextAlignment = TextAlignment.Center,
                MaxLines = 2,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };
            bookingLabel.SetBinding(Label.TextProperty, "BookInspection");
            var noInspectionsLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("InspectionsAvailable"),
                Value = "0"
            };
            noInspectionsLabelTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Culture.RequestInspection });
            noInspectionsLabelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("SecondaryColor") });
            bookingLabel.Triggers.Add(noInspectionsLabelTrigger);
            bookingStack.Children.Add(bookingLabel);

            bookingFrame.Content = bookingStack;
            buttonsGrid.Children.Add(bookingFrame);

            var applyFrame = new Frame
            {
                Margin = new Thickness(10d, 0d, 10d, 10d),
                Padding = new Thickness(10d),
                BackgroundColor = Color.White,
                BorderColor = StaticResource<Color>("Maroon"),
                HasShadow = false,
                HeightRequest = 30d
            };
            Grid.SetColumn(applyFrame, 1);
            applyFrame.SetBinding(VisualElement.IsVisibleProperty, "IsApplyVisible");
            var applyTap = new TapGestureRecognizer();
            applyTap.SetBinding(TapGestureRecognizer.CommandProperty, "ApplyCommand");
            applyFrame.GestureRecognizers.Add(applyTap);
            applyFrame.Content = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = 20d,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = "twoapply_icon.png"
            };
            buttonsGrid.Children.Add(applyFrame);
            rootGrid.Children.Add(buttonsGrid);

            var bottomLine = new BoxView
            {
                HeightRequest = 1d,
                Color = StaticResource<Color>("LightMediumGrey")
            };
            Grid.SetRow(bottomLine, 9);
            rootGrid.Children.Add(bottomLine);

            var separator = new BoxView
            {
                HeightRequest = 10d,
                Color = StaticResource<Color>("LightGrey")
            };
            Grid.SetRow(separator, 10);
            rootGrid.Children.Add(separator);

            View = rootGrid;
        }

        private object CreateCarouselItem()
        {
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                RowDefinitions = { new RowDefinition { Height = new GridLength(200) } }
            };

            var tapGesture = new TapGestureRecognizer();
            // A page's BindingContext is its image item, not the cell's model, so the tap command
            // is read through the carousel's BindingContext.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.TapCommand", source: this.carouselView));
            grid.GestureRecognizers.Add(tapGesture);

            var cachedImage = new CachedImage
            {
                StyleId = "cachedImage",
                Aspect = Aspect.AspectFill,
                HeightRequest = 200,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // "." binds the whole item, so each Images entry must be usable as a CachedImage
            // source.
            cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("."));
            grid.Children.Add(cachedImage);

            // Binding to the CachedImage, not the item, lets IsLoading show the spinner while that
            // image loads.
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
