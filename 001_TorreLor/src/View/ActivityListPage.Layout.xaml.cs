using TorreLor.CustomRenderers;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.View
{
    public partial class ActivityListPage : ContentPage
    {
        private ScrollView svMenuBar;
        private AbsoluteLayout alGroup, alAll, alShortList, alRequested, alBooked, alInspected, alApplied, alCancelled;
        private Label lblInspected;
        private ListView ActivityListView;
        private ContentViews.BookingView cvBookingView;
        private ContentViews.NoteOnPropertyView cvNoteOnPropertyView;

        /// <summary>
        /// The loading stack and the list share row 2, with IsLoading and its inverse choosing
        /// which one shows.
        /// </summary>
        private void InitializeComponent()
        {
            object FindResource(string key)
            {
                if (Resources != null && Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            Label CreateTabLabel(string text)
            {
                var label = new Label
                {
                    FontSize = 13,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center
                };
                if (text != null)
                    label.Text = text;
                AbsoluteLayout.SetLayoutBounds(label, new Rectangle(0, 55, 1, 20));
                AbsoluteLayout.SetLayoutFlags(label, AbsoluteLayoutFlags.WidthProportional);
                return label;
            }

            Image CreateTabImage()
            {
                var image = new Image { Aspect = Aspect.AspectFit, WidthRequest = 50 };
                AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0.5, 5, 50, 50));
                AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.XProportional);
                return image;
            }

            AbsoluteLayout CreateTab(ActivityTab tab, string text, out Label tabLabel)
            {
                var layout = new AbsoluteLayout { HeightRequest = 85, WidthRequest = 70 };

                var tap = new TapGestureRecognizer { CommandParameter = tab };
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "UpdateSelectedTab");
                layout.GestureRecognizers.Add(tap);

                var image = CreateTabImage();
                image.SetBinding(Image.SourceProperty, new Binding("SelectedTab",
                    converter: (IValueConverter)FindResource("ActivityMenuSelectedItemImageConverter"),
                    converterParameter: tab));
                layout.Children.Add(image);

                tabLabel = CreateTabLabel(text);
                tabLabel.SetBinding(Label.TextColorProperty, new Binding("SelectedTab",
                    converter: (IValueConverter)FindResource("ActivityMenuSelectedItemTextColorConverter"),
                    converterParameter: tab));
                layout.Children.Add(tabLabel);

                return layout;
            }

            ControlTemplate = (ControlTemplate)FindResource("MenuPage");

            var contentGrid = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(85) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Tab bar
            svMenuBar = new ScrollView { Orientation = ScrollOrientation.Horizontal };
            Grid.SetRow(svMenuBar, 0);
            Grid.SetColumn(svMenuBar, 0);

            var menuStack = new StackLayout
            {
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };

            alGroup = new AbsoluteLayout { HeightRequest = 85, WidthRequest = 70 };
            alGroup.SetBinding(VisualElement.IsVisibleProperty, "ShowGroupOption");
            var groupTap = new TapGestureRecognizer();
            groupTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleGroupActivity");
            alGroup.GestureRecognizers.Add(groupTap);
            var groupImage = CreateTabImage();
            groupImage.SetBinding(Image.SourceProperty, "GroupActivityImage");
            alGroup.Children.Add(groupImage);
            var groupLabel = CreateTabLabel("Group");
            groupLabel.SetBinding(Label.TextColorProperty, "GroupActivityTextColor");
            alGroup.Children.Add(groupLabel);
            menuStack.Children.Add(alGroup);

            alAll = CreateTab(ActivityTab.All, "All", out _);
            menuStack.Children.Add(alAll);

            var unreadTab = CreateTab(ActivityTab.Unread, "Unread", out _);
            menuStack.Children.Add(unreadTab);

            alShortList = CreateTab(ActivityTab.Shortlist, "Shortlisted", out _);
            menuStack.Children.Add(alShortList);

            alRequested = CreateTab(ActivityTab.Waiting, "Requested", out _);
            menuStack.Children.Add(alRequested);

            alBooked = CreateTab(ActivityTab.Registered, "Booked", out _);
            menuStack.Children.Add(alBooked);

            alInspected = CreateTab(ActivityTab.Inspected, null, out var inspectedLabel);
            lblInspected = inspectedLabel;
            menuStack.Children.Add(alInspected);

            alApplied = CreateTab(ActivityTab.Applied, "Applied", out _);
            alApplied.SetBinding(VisualElement.IsVisibleProperty, "IsShowApplyIcon");
            menuStack.Children.Add(alApplied);

            alCancelled = CreateTab(ActivityTab.Cancelled, "Cancelled", out _);
            menuStack.Children.Add(alCancelled);

            svMenuBar.Content = menuStack;
            contentGrid.Children.Add(svMenuBar);

            // Selected tab caption
            var captionStack = new StackLayout
            {
                Padding = new Thickness(10, 3),
                BackgroundColor = Colors.LightGrey,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(captionStack, 1);
            Grid.SetColumn(captionStack, 0);
            var captionLabel = new Label
            {
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Colors.DarkGrey,
                VerticalOptions = LayoutOptions.Center
            };
            captionLabel.SetBinding(Label.TextProperty, new Binding("SelectedTab",
                converter: (IValueConverter)FindResource("ActivityMenuSelectedItemTextConverter")));
            captionStack.Children.Add(captionLabel);
            contentGrid.Children.Add(captionStack);

            // Loading state
            var loadingStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(loadingStack, 2);
            Grid.SetColumn(loadingStack, 0);
            loadingStack.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var loadingRow = new StackLayout
            {
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            var loadingIndicator = new ActivityIndicator
            {
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "SecondaryColor");
            loadingRow.Children.Add(loadingIndicator);

            var loadingLabel = new Label
            {
                FontSize = 16,
                Text = "Loading Activity",
                VerticalTextAlignment = TextAlignment.Center
            };
            loadingLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
            loadingRow.Children.Add(loadingLabel);

            loadingStack.Children.Add(loadingRow);
            contentGrid.Children.Add(loadingStack);

            // Activity list
            ActivityListView = new ListView
            {
                BackgroundColor = Colors.LightGrey,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            Grid.SetRow(ActivityListView, 2);
            Grid.SetColumn(ActivityListView, 0);
            ActivityListView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading",
                converter: (IValueConverter)FindResource("InverseBoolConverter")));
            ActivityListView.ItemTapped += ActivityListView_ItemTapped;
            ActivityListView.ItemTemplate = (DataTemplate)FindResource("PropertyActivityTemplateSelector");
            ActivityListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "FilteredActivityList");
            ActivityListView.SetBinding(ListView.RefreshCommandProperty, "RefreshActivity");
            ActivityListView.SeparatorVisibility = SeparatorVisibility.None;
            ActivityListView.VerticalOptions = LayoutOptions.FillAndExpand;

            var footerFrame = new CustomFrame
            {
                Margin = new Thickness(0, 0, 0, 10),
                BackgroundColor = Color.White,
                HasShadow = false
            };
            var loadMoreTap = new TapGestureRecognizer();
            loadMoreTap.SetBinding(TapGestureRecognizer.CommandProperty, "LoadMoreData");
            footerFrame.GestureRecognizers.Add(loadMoreTap);

            var footerStack = new StackLayout();

            var periodStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            var loadingMoreIndicator = new ActivityIndicator { HeightRequest = 20 };
            loadingMoreIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoadingMore");
            loadingMoreIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoadingMore");
            periodStack.Children.Add(loadingMoreIndicator);

            var activityIcon = new Image { WidthRequest = 20 };
            activityIcon.SetDynamicResource(Image.SourceProperty, "ActivityIcon");
            periodStack.Children.Add(activityIcon);

            var periodLabel = new Label
            {
                FontSize = 12,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            periodLabel.SetBinding(Label.TextProperty, new Binding("PeriodStart",
                stringFormat: "Showing activity since {0: ddd, dd MMM }"));
            periodStack.Children.Add(periodLabel);

            footerStack.Children.Add(periodStack);

            var loadMoreLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Load more",
                TextDecorations = TextDecorations.Underline
            };
            loadMoreLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
            footerStack.Children.Add(loadMoreLabel);

            footerFrame.Content = footerStack;
            ActivityListView.Footer = footerFrame;
            contentGrid.Children.Add(ActivityListView);

            // Root
            var rootGrid = new Grid();
            rootGrid.Children.Add(contentGrid);

            cvBookingView = new ContentViews.BookingView { IsVisible = false };
            rootGrid.Children.Add(cvBookingView);

            cvNoteOnPropertyView = new ContentViews.NoteOnPropertyView { IsVisible = false };
            rootGrid.Children.Add(cvNoteOnPropertyView);

            Content = rootGrid;
        }
    }
}
