/*
 * Builds, in code, the card that the move-in plan list shows for each plan. Each card has a logo
 * column with a rotated "Sponsored" ribbon, a thin separator and a details column. Fields such as
 * LogoURL, BillEstimate and PlanName bind to each plan item. The duration text and the
 * IsBottledGas switch bind instead to the page's own BindingContext, so one page-level flag
 * changes every card at once. FindResource supplies the converter, preferring the page's resources
 * to the application's, and PlanItemTemplateLoader produces one card by creating a fresh template
 * and calling CreateContent on it.
 */
using FFImageLoading.Forms;
using TorreLor.Model;
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    public partial class MoveInPlanListPage : ContentPage
    {
        private DataTemplate CreatePlanItemTemplate()
        {
            // The factory runs each time the template creates content, so every card gets its own
            // controls and bindings rather than sharing instances.
            return new DataTemplate(() =>
            {
                // Looked up inside the factory, so the resource must exist when a card is built;
                // the cast fails if the resource is not an IValueConverter.
                var inverseBoolConverter = (IValueConverter)FindResource("InverseBoolConverter");

                var logoImage = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 90,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    CacheDuration = TimeSpan.FromDays(1)
                };
                // A plain path resolves against the card's BindingContext, which is the plan item,
                // and the loaded logo is cached for one day.
                logoImage.SetBinding(CachedImage.SourceProperty, "LogoURL");
                Grid.SetColumn(logoImage, 0);
                Grid.SetRow(logoImage, 0);

                // The -45 rotation and the negative translations tilt the ribbon across the
                // top-left corner of the logo cell, which it shares with the logo.
                var sponsoredLabel = new Label
                {
                    Text = "Sponsored",
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.End,
                    TextColor = Color.White,
                    WidthRequest = 100,
                    HeightRequest = 50,
                    Rotation = -45,
                    TranslationX = -45,
                    TranslationY = -20,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start
                };
                sponsoredLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
                // The ribbon appears only for plans whose PlanSettings.Sponsored is true.
                sponsoredLabel.SetBinding(VisualElement.IsVisibleProperty, "PlanSettings.Sponsored");
                Grid.SetColumn(sponsoredLabel, 0);
                Grid.SetRow(sponsoredLabel, 0);

                var separator = new BoxView
                {
                    Color = Colors.LightGrey,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(separator, 1);
                Grid.SetRow(separator, 0);

                var durationLabel = new Label
                {
                    TextColor = Colors.Grey,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 10
                };
                // With source: this, the path is resolved against the page, so
                // "BindingContext.DurationFormat" reads the page's view model rather than the
                // plan.
                durationLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.DurationFormat", source: this));

                var durationLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center,
                    Children = { durationLabel }
                };
                // The duration row, the bill estimate and the GST note show only when the page's
                // IsBottledGas is false, through the inverse converter.
                durationLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsBottledGas", converter: inverseBoolConverter, source: this));

                var billEstimateLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = 24,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(3, -3, 3, 0),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                billEstimateLabel.SetBinding(Label.TextProperty, "BillEstimate");
                billEstimateLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
                billEstimateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsBottledGas", converter: inverseBoolConverter, source: this));

                var gstLabel = new Label
                {
                    Text = "inc. GST",
                    TextColor = Colors.Grey,
                    FontSize = 10,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                gstLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsBottledGas", converter: inverseBoolConverter, source: this));

                var planNameLabel = new Label
                {
                    TextColor = Color.White,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(3, 10, 3, 20),
                    HeightRequest = 40,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                planNameLabel.SetBinding(Label.TextProperty, "PlanName");
                planNameLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
                // This binding has no converter, so the plan name shows only when IsBottledGas is
                // true. Exactly one of the two groups is visible on any card.
                planNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsBottledGas", source: this));

                // The white boxes at the top and bottom pad the details and can stretch to fill
                // spare height.
                var detailsLayout = new StackLayout
                {
                    Margin = new Thickness(0),
                    Children =
                    {
                        new BoxView { Color = Color.White, HeightRequest = 20, VerticalOptions = LayoutOptions.FillAndExpand },
                        durationLayout,
                        billEstimateLabel,
                        gstLabel,
                        planNameLabel,
                        new BoxView { Color = Color.White, HeightRequest = 20, VerticalOptions = LayoutOptions.FillAndExpand }
                    }
                };
                Grid.SetColumn(detailsLayout, 2);
                Grid.SetRow(detailsLayout, 0);

                // The logo column is 100 wide, with the 90-wide image centred in it. The separator
                // column is 2 wide, and the details take the rest.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    Padding = new Thickness(0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(100) },
                        new ColumnDefinition { Width = new GridLength(2) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // Children are drawn in the order they are added, so the ribbon, added after the
                // logo in the same cell, is drawn above it.
                grid.Children.Add(logoImage);
                grid.Children.Add(sponsoredLabel);
                grid.Children.Add(separator);
                grid.Children.Add(detailsLayout);

                var innerFrame = new Frame
                {
                    BackgroundColor = Color.White,
                    CornerRadius = 3,
                    HasShadow = false,
                    Padding = new Thickness(7, 10),
                    Content = grid
                };

                // The grey outer frame, with padding 1 around the white inner frame, shows as a
                // one-unit grey border. IsClippedToBounds trims the rotated ribbon to the rounded
                // corners.
                var outerFrame = new Frame
                {
                    BorderColor = Colors.Grey,
                    BackgroundColor = Colors.Grey,
                    CornerRadius = 5,
                    HasShadow = false,
                    Padding = new Thickness(1),
                    IsClippedToBounds = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = innerFrame
                };

                var container = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(30, 15),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = { outerFrame }
                };

                // The view is wrapped in a ViewCell, a Cell type, because a list's item template
                // needs a cell.
                return new ViewCell { View = container };
            });
        }

        private object FindResource(string key)
        {
            // A key defined on the page wins over the same key in the application, and a null page
            // dictionary skips straight to the application.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The indexer is used here, so a key found in neither dictionary fails at this lookup.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds one plan card for the plan list, through CreatePlanItemTemplate.
        /// </summary>
        private class PlanItemTemplateLoader
        {
            internal object[] parentValues;
            internal MoveInPlanListPage root;

            internal object LoadDataTemplate()
            {
                // Each call builds a new DataTemplate and creates a single card from it, so the
                // returned object is that card's ViewCell.
                return root.CreatePlanItemTemplate().CreateContent();
            }
        }
    }
}
