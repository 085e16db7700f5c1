using System;
using TorreLor.Converters;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyActivityItemView : ContentView
    {
        #region Bindable Properties
        /// <summary>
        /// Registers PropertyActivityItem as a one-way bindable property with a null default. Its
        /// change callback, OnPropertyActivityItemChanged, is what copies each new item into vm and
        /// rebuilds the whole layout.
        /// </summary>
        public static BindableProperty PropertyActivityItemProperty =
          BindableProperty.Create(nameof(PropertyActivityItem), typeof(PropertyActivityItemModel), typeof(PropertyActivityItemView),
          null, BindingMode.OneWay, null, OnPropertyActivityItemChanged, null, null, null);

        /// <summary>
        /// Holds the item that every Build method reads through vm.PropertyActivityItem. It is
        /// filled only by OnPropertyActivityItemChanged. Any Build method run before the first
        /// non-null item arrives would dereference a null item.
        /// </summary>
        PropertyActivityItemViewViewModel vm;

        #endregion
        /// <summary>
        /// CLR wrapper around the bindable property. Setting it from code or from a binding goes
        /// through SetValue, so the change callback runs and the view is rebuilt.
        /// </summary>
        public PropertyActivityItemModel PropertyActivityItem
        {
            // Reads the value stored by the bindable property system, not vm.PropertyActivityItem.
            // The two hold the same reference after a non-null assignment, but a later null
            // assignment changes only this one.
            get { return (PropertyActivityItemModel)base.GetValue(PropertyActivityItemProperty); }
            set { base.SetValue(PropertyActivityItemProperty, value); }
        }

        /// <summary>
        /// Builds no content here. Content stays whatever the XAML defines until a non-null
        /// PropertyActivityItem is assigned and BuildItem replaces it.
        /// </summary>
        public PropertyActivityItemView()
        {
            // The view model is created before InitializeComponent. If the XAML assigned
            // PropertyActivityItem during InitializeComponent, the change callback would then find
            // a non-null vm to store the item in.
            vm = new PropertyActivityItemViewViewModel();
            InitializeComponent();
        }

        /// <summary>
        /// Picks one builder from the item's ActivityType. Each builder constructs a fresh Grid and
        /// assigns it to Content, so the previous layout is discarded on every rebuild. An
        /// ActivityType with no case here leaves Content unchanged.
        /// </summary>
        void BuildItem()
        {
            // Shortlisted items are drawn by BuildNewProperty. Every other case maps to the
            // builder with the matching name.
            switch (vm.PropertyActivityItem.ActivityType)
            {
                case PropertyActivityItemType.ApplicationUpdate:
                    BuildApplicaitonUpdate();
                    break;
                case PropertyActivityItemType.Shortlisted:
                    BuildNewProperty();
                    break;
                case PropertyActivityItemType.PendingRating:
                    BuildPendingRating();
                    break;
                case PropertyActivityItemType.PropertyRemoved:
                    BuildPropertyRemoved();
                    break;
                case PropertyActivityItemType.MoveIn:
                    BuildMoveIn();
                    break;
                case PropertyActivityItemType.ROLEvent:
                    BuildROLEvent();
                    break;
            }
        }

        /// <summary>
        /// Lays out a rating prompt in two rows over a star-width column and a fixed 130-unit
        /// column. Row 0 is 40 units high and holds an app icon with the app name on the left and
        /// the elapsed time on the right. Row 1 sizes to its content and holds the question text
        /// and the thumbnail. Unlike the other builders, it adds no bed/bath/car counts and no
        /// footer row.
        /// </summary>
        void BuildPendingRating()
        {
            Grid itemGrid = new Grid
            {
                Padding = new Thickness(0, 20),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(130, GridUnitType.Absolute) },
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(40, GridUnitType.Absolute) },
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Auto) }
                }
            };
            // Status Row - Row 0
            StackLayout statusStack = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {

                    new Image
                    {
                        // The "MainIcon" application resource is turned into a string with
                        // ToString and used as the image source. The lookup happens each time this
                        // builder runs.
                        Source = (string)Application.Current.Resources["MainIcon"].ToString(),
                        HeightRequest = 20,
                        WidthRequest = 20,
                        Aspect = Aspect.AspectFit

                    },
                    new Label
                    {
                        Text = Model.Culture.ApplicationName,
                        TextColor = Model.Colors.DarkGrey,
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.Center
                    }
                }
            };
            // Grid.Children.Add takes the column first and then the row. (statusStack, 0, 0)
            // therefore places the stack in column 0, row 0, and (timeElapsedLabel, 1, 0) in the
            // next statement targets column 1, row 0.
            itemGrid.Children.Add(statusStack, 0, 0);

            // TimeSinceDate is shown as supplied by the model, right-aligned in the fixed 130-unit
            // column.
            Label timeElapsedLabel = new Label
            {
                Text = vm.PropertyActivityItem.TimeSinceDate,
                TextColor = Colors.LightMediumGrey,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // The elapsed-time label goes in column 1, row 0, to the right of the status stack.
            itemGrid.Children.Add(timeElapsedLabel, 1, 0);

            // Address Row - Row 1
            Label ratingLabel = new Label
            {
                Text = $"What did you think of {vm.PropertyActivityItem.PropDetail.Address}?",
                TextColor = Colors.DarkGrey,
                FontSize = 16
            };
            // The question text is built from PropDetail.Address, so this builder needs a non-null
            // PropDetail.
            itemGrid.Children.Add(ratingLabel, 0, 1);

            // The FFImageLoading CachedImage loads the thumbnail URL. It shows the white
            // placeholder while loading and the no-image placeholder on failure.
            // DownsampleToViewSize decodes the bitmap at roughly the view's size instead of full
            // resolution. The 120-unit request sits right-aligned inside the 130-unit column.
            FFImageLoading.Forms.CachedImage propertyImage = new FFImageLoading.Forms.CachedImage
            {
                Source = vm.PropertyActivityItem.PropDetail.MainImageThumbnailURL,
                WidthRequest = 120,
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                LoadingPlaceholder = "white_background.png",
                ErrorPlaceholder = "no_property_image.png",
                HorizontalOptions = LayoutOptions.End
            };

            // The thumbnail shares row 1 with the text, so row 1's Auto height is the taller of
            // the two.
            itemGrid.Children.Add(propertyImage, 1, 1);

            // Replaces the view's entire content. Any earlier layout from another activity type is
            // dropped here.
            this.Content = itemGrid;
        }

        /// <summary>
        /// Application-update layout with three rows: a 40-unit status row, an auto-height details
        /// row and a fixed 20-unit footer. It uses the same star plus 130-unit column pair as the
        /// other builders.
        /// </summary>
        void BuildApplicaitonUpdate()
        {
            Grid itemGrid = new Grid
            {
                Padding = new Thickness(0, 20),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(130, GridUnitType.Absolute) },
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(40, GridUnitType.Absolute) },
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition{Height = new GridLength(20, GridUnitType.Absolute) }
                }
            };
            // The badge colour comes from this converter. Its Convert result is cast to string and
            // parsed with Color.FromHex, so the converter must return a hex colour string for
            // StatusID. A non-string result would fail the cast.
            AppStatusBGColorConverter statusColorConverter = new AppStatusBGColorConverter();
            // Status Row - Row 0
            StackLayout statusStack = new StackLayout
            {
                BackgroundColor = Color.FromHex((string)statusColorConverter.Convert(vm.PropertyActivityItem.StatusID, typeof(Color), null, null)),
                Padding = new Thickness(10, 5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Children = {
                    new Label
                    {
                        // The badge text is the model's StatusName, in white 12-point text over
                        // the converted colour.
                        Text = vm.PropertyActivityItem.StatusName,
                        TextColor = Color.White,
                        FontSize = 12
                    }
                }
            };
            // The status badge goes in column 0, row 0. Its Start alignment keeps it only as wide
            // as its text instead of filling the column.
            itemGrid.Children.Add(statusStack, 0, 0);

            // Same elapsed-time label as the other layouts, placed in column 1 of the header row.
            Label timeElapsedLabel = new Label
            {
                Text = vm.PropertyActivityItem.TimeSinceDate,
                TextColor = Colors.LightMediumGrey,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // The elapsed-time label goes in column 1, row 0, to the right of the status badge.
            itemGrid.Children.Add(timeElapsedLabel, 1, 0);

            // Address Row - Row 1
            StackLayout propertyInfoStack = new StackLayout
            {
                Spacing = 0
            };
            // The first details line shows PropDetail.DisplayAvailableDate after a fixed "Move in:
            // " prefix, in bold.
            Label moveInLabel = new Label
            {
                Text = $"Move in: {vm.PropertyActivityItem.PropDetail.DisplayAvailableDate}",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            // The details stack has zero spacing, so its lines stack tightly in the order they are
            // added: move-in, price, address, then counts.
            propertyInfoStack.Children.Add(moveInLabel);

            // The price is a single label that truncates at the tail when it is wider than the
            // star column.
            Label priceLabel = new Label
            {
                Text = vm.PropertyActivityItem.PropDetail.DisplayPrice,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            propertyInfoStack.Children.Add(priceLabel);

            // The address uses the custom MultiLineLabel with Lines set to 2 and tail truncation,
            // so long addresses get two lines rather than one.
            MultiLineLabel addressLabel = new MultiLineLabel
            {
                Text = vm.PropertyActivityItem.PropDetail.Address,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                Lines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The address goes into the details stack after the move-in and price lines.
            propertyInfoStack.Children.Add(addressLabel);

            // The bed, bath and car icon row is produced by the shared helper. It reads the same
            // PropDetail, so it also needs a non-null PropDetail.
            Grid bedBathCarGrid = BuildBedBathCarGrid();

            // The counts grid is the last child of the details stack.
            propertyInfoStack.Children.Add(bedBathCarGrid);
            // The whole details stack occupies column 0, row 1, beside the thumbnail in column 1.
            itemGrid.Children.Add(propertyInfoStack, 0, 1);

            // Same cached thumbnail setup as in the pending-rating layout, with the same
            // placeholders and downsampling.
            FFImageLoading.Forms.CachedImage propertyImage = new FFImageLoading.Forms.CachedImage
            {
                Source = vm.PropertyActivityItem.PropDetail.MainImageThumbnailURL,
                WidthRequest = 120,
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                LoadingPlaceholder = "white_background.png",
                ErrorPlaceholder = "no_property_image.png",
                HorizontalOptions = LayoutOptions.End,
            };

            // The thumbnail goes in column 1, row 1, beside the details stack.
            itemGrid.Children.Add(propertyImage, 1, 1);

            // DateAddedUTC is converted to local time and formatted as "d MMM": the day without a
            // leading zero, then the culture's abbreviated month name. ToLocalTime treats an
            // Unspecified-kind value as UTC and leaves a Local-kind value as it is.
            Label updatedLabel = new Label
            {
                Text = $"Last application update {vm.PropertyActivityItem.DateAddedUTC.ToLocalTime().ToString("d MMM")}",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            // The footer label goes in row 2, the fixed 20-unit row.
            itemGrid.Children.Add(updatedLabel, 0, 2);
            // The span is set after the child is added. It lets the footer run across both columns
            // instead of being clipped to the star column.
            Grid.SetColumnSpan(updatedLabel, 2);

            // Replaces the view's whole content with the finished grid.
            Content = itemGrid;

        }

        /// <summary>
        /// Event layout. Unlike the other builders, it adds its row definitions one at a time as it
        /// goes. Row 0 is a single horizontal stack spanning both columns. Row 1 holds the details
        /// and thumbnail. Row 2 is either the inspection button row or a dated status line,
        /// depending on StatusID.
        /// </summary>
        void BuildROLEvent()
        {
            Grid itemGrid = new Grid
            {
                Padding = new Thickness(0, 20),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(130, GridUnitType.Absolute) },
                }
            };
            // This converter gets the event time, converted with ToUniversalTime, on its
            // InspectionDateUTC property before Convert is called for the badge below.
            EnquiryStatusColorConverter statusColorConverter = new EnquiryStatusColorConverter();
            // ToUniversalTime shifts a Local or Unspecified EventDate by the device offset. The
            // label tests further down compare the unconverted EventDate with DateTime.Now
            // instead.
            statusColorConverter.InspectionDateUTC = vm.PropertyActivityItem.EventDate.ToUniversalTime();
            // This row definition is added before row 0's content. It gives the header the same
            // fixed 40-unit height the other layouts declare up front.
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
            // Status Row - Row 0
            StackLayout statusAndTimeStack = new StackLayout
            { 
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The badge colour is cast straight to Color here, unlike the application-update
            // layout, which parses a hex string. Each converter must return the type its caller
            // casts to.
            StackLayout statusStack = new StackLayout
            {
                BackgroundColor = (Color)statusColorConverter.Convert(vm.PropertyActivityItem.StatusID, typeof(Color), null, null),
                 Padding = new Thickness(10, 5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Children = {
                    new Label
                    {
                        // The badge reads the culture's Inspected text when StatusID is at least
                        // 430 and below 520 and EventDate has already passed; otherwise it shows
                        // StatusName. For example, StatusID 450 with a past event shows Inspected,
                        // 450 with a future event shows StatusName, and 520 always shows
                        // StatusName.
                        Text = vm.PropertyActivityItem.StatusID >= 430 && vm.PropertyActivityItem.StatusID < 520 && vm.PropertyActivityItem.EventDate < DateTime.Now ? Model.Culture.Inspected : vm.PropertyActivityItem.StatusName,
                        TextColor = Color.White,
                        FontSize = 12
                    }
                }
            };
            // The status badge is added first, so it sits on the left of the horizontal header
            // stack.
            statusAndTimeStack.Children.Add(statusStack);
            // EndAndExpand lets this label take the leftover width of the horizontal stack and sit
            // at its right edge. That gives the same left-badge, right-time look as the two-column
            // header in the other layouts.
            Label timeElapsedLabel = new Label
            {
                Text = vm.PropertyActivityItem.TimeSinceDate,
                TextColor = Colors.LightMediumGrey,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The elapsed-time label is the second and last child of the header stack.
            statusAndTimeStack.Children.Add(timeElapsedLabel);

            // The whole header stack goes in column 0, row 0.
            itemGrid.Children.Add(statusAndTimeStack, 0, 0);
            // Spanning both columns gives the combined header the full row width, since the time
            // label is inside the stack rather than in column 1.
            Grid.SetColumnSpan(statusAndTimeStack, 2);

            // Address Row - Row 1
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // Zero spacing keeps the details lines tight, matching the other layouts.
            StackLayout propertyInfoStack = new StackLayout
            {
                Spacing = 0
            };
            // The first details line is the same bold "Move in: " label with DisplayAvailableDate
            // as in the other layouts.
            Label moveInLabel = new Label
            {
                Text = $"Move in: {vm.PropertyActivityItem.PropDetail.DisplayAvailableDate}",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            // The move-in line is the first child of the details stack.
            propertyInfoStack.Children.Add(moveInLabel);

            // The price label truncates at the tail when it is wider than the star column.
            Label priceLabel = new Label
            {
                Text = vm.PropertyActivityItem.PropDetail.DisplayPrice,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The price follows the move-in line in the details stack.
            propertyInfoStack.Children.Add(priceLabel);

            // The address uses the two-line MultiLineLabel with tail truncation, as elsewhere.
            MultiLineLabel addressLabel = new MultiLineLabel
            {
                Text = vm.PropertyActivityItem.PropDetail.Address,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                Lines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The address is added after the price.
            propertyInfoStack.Children.Add(addressLabel);

            // The shared counts grid again reads PropDetail for beds, baths and cars.
            Grid bedBathCarGrid = BuildBedBathCarGrid();

            // The counts grid is the last child of the details stack.
            propertyInfoStack.Children.Add(bedBathCarGrid);
            // The details stack goes in column 0, row 1, and the thumbnail in column 1 of the same
            // row.
            itemGrid.Children.Add(propertyInfoStack, 0, 1);

            // Same cached thumbnail with loading and error placeholders as the other layouts.
            FFImageLoading.Forms.CachedImage propertyImage = new FFImageLoading.Forms.CachedImage
            {
                Source = vm.PropertyActivityItem.PropDetail.MainImageThumbnailURL,
                WidthRequest = 120,
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                LoadingPlaceholder = "white_background.png",
                ErrorPlaceholder = "no_property_image.png",
                HorizontalOptions = LayoutOptions.End,
            };

            // The thumbnail goes in column 1, row 1.
            itemGrid.Children.Add(propertyImage, 1, 1);

            // Should append bottom Rows here, depending on status id
            if (vm.PropertyActivityItem.StatusID < 430)
            {
                // For StatusID below 430, row 2 is auto-sized so it can hold the button frames,
                // which carry a 10-unit top margin. BuildButtonRow puts its two children into row
                // 2 of this grid.
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                // The button row is chosen from the inspection count in PropDetail, not from
                // StatusID.
                BuildButtonRow(itemGrid);
            }
            else
            {
                // For StatusID 430 and above, row 2 is a fixed 20-unit strip holding a single
                // dated status line.
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });
                // This date is DateAddedUTC in local time. It is not the EventDate that the header
                // badge tests, so the badge and this line can disagree.
                DateTime statusDate = vm.PropertyActivityItem.DateAddedUTC.ToLocalTime();
                // Inside this branch StatusID is already at least 430. Below 520, with a past
                // statusDate, the line reads the Inspected text plus " on " and the date;
                // otherwise it reads StatusName plus " on " and the date. For example, StatusID
                // 480 added yesterday gives "<Inspected> on <d MMM>", and 600 gives "<StatusName>
                // on <d MMM>".
                Label updatedLabel = new Label
                {
                    Text = vm.PropertyActivityItem.StatusID < 520 && statusDate < DateTime.Now ? $"{Model.Culture.Inspected} on {statusDate.ToString("d MMM")}" : $"{vm.PropertyActivityItem.StatusName} on {statusDate.ToString("d MMM")}" ,
                    TextColor = Colors.DarkGrey,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold
                };

                // The dated status line goes in row 2, column 0.
                itemGrid.Children.Add(updatedLabel, 0, 2);
                // The dated status line spans both columns, like the footers in the other layouts.
                Grid.SetColumnSpan(updatedLabel, 2);
            }

            // Replaces the view's whole content with the event grid.
            this.Content = itemGrid;
        }

        /// <summary>
        /// Shortlisted layout: a teal badge with StatusName, the standard details and thumbnail
        /// row, and an always-present auto-height row 2 filled by BuildButtonRow.
        /// </summary>
        void BuildNewProperty()
        {
            Grid itemGrid = new Grid
            {
                Padding = new Thickness(0, 20),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(130, GridUnitType.Absolute) },
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(40, GridUnitType.Absolute) },
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Auto) }
                }
            };
            // Status Row - Row 0
            StackLayout statusStack = new StackLayout
            {
                BackgroundColor = Model.Colors.Teal,
                Padding = new Thickness(10, 5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Children = {
                    new Label
                    {
                        // The teal badge shows StatusName unchanged. There is no converter here,
                        // so the colour does not depend on StatusID.
                        Text = vm.PropertyActivityItem.StatusName,
                        TextColor = Color.White,
                        FontSize = 12
                    }
                }
            };
            // The teal badge goes in column 0, row 0.
            itemGrid.Children.Add(statusStack, 0, 0);

            // Same elapsed-time label as the other layouts, right-aligned in the fixed column.
            Label timeElapsedLabel = new Label
            {
                Text = vm.PropertyActivityItem.TimeSinceDate,
                TextColor = Colors.LightMediumGrey,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // The elapsed-time label goes in column 1, row 0.
            itemGrid.Children.Add(timeElapsedLabel, 1, 0);

            // Address Row - Row 1
            StackLayout propertyInfoStack = new StackLayout
            {
                Spacing = 0
            };
            // The bold "Move in: " line reads DisplayAvailableDate from PropDetail.
            Label moveInLabel = new Label
            {
                Text = $"Move in: {vm.PropertyActivityItem.PropDetail.DisplayAvailableDate}",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            // The move-in line is the first child of the details stack.
            propertyInfoStack.Children.Add(moveInLabel);

            // The price label truncates at the tail like the others.
            Label priceLabel = new Label
            {
                Text = vm.PropertyActivityItem.PropDetail.DisplayPrice,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The price follows the move-in line.
            propertyInfoStack.Children.Add(priceLabel);

            // Two-line address with tail truncation.
            MultiLineLabel addressLabel = new MultiLineLabel
            {
                Text = vm.PropertyActivityItem.PropDetail.Address,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                Lines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The address is added after the price.
            propertyInfoStack.Children.Add(addressLabel);

            // The shared counts grid is appended below the address.
            Grid bedBathCarGrid = BuildBedBathCarGrid();

            // The counts grid is the last child of the details stack.
            propertyInfoStack.Children.Add(bedBathCarGrid);
            // The details stack goes in column 0, row 1.
            itemGrid.Children.Add(propertyInfoStack, 0, 1);

            // Same cached thumbnail with placeholders and downsampling as the other layouts.
            FFImageLoading.Forms.CachedImage propertyImage = new FFImageLoading.Forms.CachedImage
            {
                Source = vm.PropertyActivityItem.PropDetail.MainImageThumbnailURL,
                WidthRequest = 120,
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                LoadingPlaceholder = "white_background.png",
                ErrorPlaceholder = "no_property_image.png",
                HorizontalOptions = LayoutOptions.End,
            };

            // The thumbnail goes in column 1, row 1.
            itemGrid.Children.Add(propertyImage, 1, 1);

            // Row 2 was declared Auto above, so the frame margins and label heights decide its
            // size.
            BuildButtonRow(itemGrid);

            // Replaces the view's whole content with the shortlisted grid.
            this.Content = itemGrid;
        }

        /// <summary>
        /// Removed-property layout: a red badge with a fixed "Removed" label, the standard details
        /// and thumbnail row, and a 20-unit footer with the removal date.
        /// </summary>
        void BuildPropertyRemoved()
        {
            Grid itemGrid = new Grid
            {
                Padding = new Thickness(0, 20),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(130, GridUnitType.Absolute) },
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(40, GridUnitType.Absolute) },
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition{Height = new GridLength(20, GridUnitType.Absolute) }
                }
            };
            // Status Row - Row 0
            StackLayout statusStack = new StackLayout
            {
                BackgroundColor = Model.Colors.Red,
                Padding = new Thickness(10, 5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Children = {
                    new Label
                    {
                        // The badge text is fixed, and StatusName is not shown in this layout.
                        Text = "Removed",
                        TextColor = Color.White,
                        FontSize = 12
                    }
                }
            };
            // The red badge goes in column 0, row 0.
            itemGrid.Children.Add(statusStack, 0, 0);

            // The elapsed time is shown as supplied, right-aligned in column 1.
            Label timeElapsedLabel = new Label
            {
                Text = vm.PropertyActivityItem.TimeSinceDate,
                TextColor = Colors.LightMediumGrey,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // The elapsed-time label goes in column 1, row 0.
            itemGrid.Children.Add(timeElapsedLabel, 1, 0);

            // Address Row - Row 1
            StackLayout propertyInfoStack = new StackLayout
            {
                Spacing = 0
            };
            // The details start with the usual bold move-in date line.
            Label moveInLabel = new Label
            {
                Text = $"Move in: {vm.PropertyActivityItem.PropDetail.DisplayAvailableDate}",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            // The move-in line is the first child of the details stack.
            propertyInfoStack.Children.Add(moveInLabel);

            // The price label truncates at the tail.
            Label priceLabel = new Label
            {
                Text = vm.PropertyActivityItem.PropDetail.DisplayPrice,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The price follows the move-in line.
            propertyInfoStack.Children.Add(priceLabel);

            // Two-line address with tail truncation.
            MultiLineLabel addressLabel = new MultiLineLabel
            {
                Text = vm.PropertyActivityItem.PropDetail.Address,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                Lines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The address is added after the price.
            propertyInfoStack.Children.Add(addressLabel);

            // The shared counts grid is appended below the address.
            Grid bedBathCarGrid = BuildBedBathCarGrid();

            // The counts grid is the last child of the details stack.
            propertyInfoStack.Children.Add(bedBathCarGrid);
            // The details stack goes in column 0, row 1.
            itemGrid.Children.Add(propertyInfoStack, 0, 1);

            // Same cached thumbnail with placeholders and downsampling as the other layouts.
            FFImageLoading.Forms.CachedImage propertyImage = new FFImageLoading.Forms.CachedImage
            {
                Source = vm.PropertyActivityItem.PropDetail.MainImageThumbnailURL,
                WidthRequest = 120,
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                LoadingPlaceholder = "white_background.png",
                ErrorPlaceholder = "no_property_image.png",
                HorizontalOptions = LayoutOptions.End,
            };

            // The thumbnail goes in column 1, row 1.
            itemGrid.Children.Add(propertyImage, 1, 1);

            // The footer formats DateAddedUTC in local time as "d MMM" after the fixed "Removed on
            // " prefix.
            Label updatedLabel = new Label
            {
                Text = $"Removed on {vm.PropertyActivityItem.DateAddedUTC.ToLocalTime().ToString("d MMM")}",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            // The footer goes in the fixed 20-unit row 2.
            itemGrid.Children.Add(updatedLabel, 0, 2);
            // The footer spans both columns so it can use the full row width.
            Grid.SetColumnSpan(updatedLabel, 2);

            // Replaces the view's whole content with the removed-property grid.
            this.Content = itemGrid;
        }

        /// <summary>
        /// Move-in layout: a red badge with fixed text, and a first details line showing the local
        /// time the item was added instead of the available date. The footer has fixed wording.
        /// </summary>
        void BuildMoveIn()
        {
            Grid itemGrid = new Grid
            {
                Padding = new Thickness(0, 20),
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(130, GridUnitType.Absolute) },
                },
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(40, GridUnitType.Absolute) },
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition{Height = new GridLength(20, GridUnitType.Absolute) }
                }
            };
            // Status Row - Row 0
            StackLayout statusStack = new StackLayout
            {
                BackgroundColor = Model.Colors.Red,
                Padding = new Thickness(10, 5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Children = {
                    new Label
                    {
                        // The badge text is fixed, so StatusName is not shown here.
                        Text = "Move In Processed",
                        TextColor = Color.White,
                        FontSize = 12
                    }
                }
            };
            // The red badge goes in column 0, row 0.
            itemGrid.Children.Add(statusStack, 0, 0);

            // Same elapsed-time label as the other layouts, in column 1 of the header row.
            Label timeElapsedLabel = new Label
            {
                Text = vm.PropertyActivityItem.TimeSinceDate,
                TextColor = Colors.LightMediumGrey,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // The elapsed-time label goes in column 1, row 0.
            itemGrid.Children.Add(timeElapsedLabel, 1, 0);

            // Address Row - Row 1
            StackLayout propertyInfoStack = new StackLayout
            {
                Spacing = 0
            };
            // The format gives the day, the short month, a literal "at", then the hour without a
            // leading zero, minutes and the AM/PM designator, for example "… at 9:05AM". Replace
            // then strips every period from the result, including any the culture puts in its
            // month abbreviation or designator.
            Label moveInLabel = new Label
            {
                Text = vm.PropertyActivityItem.DateAddedUTC.ToLocalTime().ToString("d MMM 'at' h:mmtt").Replace(".", ""),
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };

            // This time line stands in for the move-in date line that the other layouts put first.
            propertyInfoStack.Children.Add(moveInLabel);

            // The price label truncates at the tail.
            Label priceLabel = new Label
            {
                Text = vm.PropertyActivityItem.PropDetail.DisplayPrice,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The price follows the time line.
            propertyInfoStack.Children.Add(priceLabel);

            // Two-line address with tail truncation.
            MultiLineLabel addressLabel = new MultiLineLabel
            {
                Text = vm.PropertyActivityItem.PropDetail.Address,
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                Lines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The address is added after the price.
            propertyInfoStack.Children.Add(addressLabel);

            // The shared counts grid is appended below the address.
            Grid bedBathCarGrid = BuildBedBathCarGrid();

            // The counts grid is the last child of the details stack.
            propertyInfoStack.Children.Add(bedBathCarGrid);
            // The details stack goes in column 0, row 1.
            itemGrid.Children.Add(propertyInfoStack, 0, 1);

            // Same cached thumbnail with placeholders and downsampling as the other layouts.
            FFImageLoading.Forms.CachedImage propertyImage = new FFImageLoading.Forms.CachedImage
            {
                Source = vm.PropertyActivityItem.PropDetail.MainImageThumbnailURL,
                WidthRequest = 120,
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                LoadingPlaceholder = "white_background.png",
                ErrorPlaceholder = "no_property_image.png",
                HorizontalOptions = LayoutOptions.End,
            };

            // The thumbnail goes in column 1, row 1.
            itemGrid.Children.Add(propertyImage, 1, 1);

            // The footer text is fixed and truncates at the tail, since row 2 is only 20 units
            // high.
            Label updatedLabel = new Label
            {
                Text = "All your activity was deactivated",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The footer goes in the fixed 20-unit row 2.
            itemGrid.Children.Add(updatedLabel, 0, 2);
            // The footer spans both columns.
            Grid.SetColumnSpan(updatedLabel, 2);

            // Replaces the view's whole content with the move-in grid.
            this.Content = itemGrid;
        }

        /// <summary>
        /// Returns a new one-row grid of six fixed columns that alternate a 20-unit icon slot and a
        /// 10-unit count slot: bed at 0 and 1, bath at 2 and 3, car at 4 and 5. Every call creates
        /// new controls, so each layout gets its own instance.
        /// </summary>
        Grid BuildBedBathCarGrid()
        {
            Grid bedBathCarGrid = new Grid
            {
                Padding = new Thickness(0, 5, 0, 10),
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) }
                    }
            };

            // Bed Icon and Total - Column 0 & 1
            Image bedIcon = new Image
            {
                Source = (string)"bed_icon.png",
                WidthRequest = 18,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center
            };
            // The bed icon goes in column 0, the first 20-unit slot.
            bedBathCarGrid.Children.Add(bedIcon, 0, 0);
            // The count is the value's ToString output, placed in the 10-unit column right after
            // its icon.
            Label bedsLabel = new Label
            {
                Text = vm.PropertyActivityItem.PropDetail.Beds.ToString(),
                TextColor = Model.Colors.DarkGrey,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };
            // The bed count goes in column 1, next to its icon.
            bedBathCarGrid.Children.Add(bedsLabel, 1, 0);

            // Bath Icon and Total - Column 2 & 3
            Image bathIcon = new Image
            {
                Source = (string)"bath_icon.png",
                WidthRequest = 18,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The bath icon goes in column 2, centred horizontally, unlike the bed icon.
            bedBathCarGrid.Children.Add(bathIcon, 2, 0);

            Label bathsLabel = new Label
            {
                Text = vm.PropertyActivityItem.PropDetail.Baths.ToString(),
                TextColor = Model.Colors.DarkGrey,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };
            // The bath count goes in column 3.
            bedBathCarGrid.Children.Add(bathsLabel, 3, 0);

            Image carIcon = new Image
            {
                Source = (string)"car_icon.png",
                WidthRequest = 18,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // The car icon goes in column 4.
            bedBathCarGrid.Children.Add(carIcon, 4, 0);

            Label carsLabel = new Label
            {
                Text = vm.PropertyActivityItem.PropDetail.Cars.ToString(),
                TextColor = Model.Colors.DarkGrey,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center
            };
            // The car count goes in column 5, the last column.
            bedBathCarGrid.Children.Add(carsLabel, 5, 0);

            // The caller adds the returned grid as the last child of its details stack.
            return bedBathCarGrid;
        }

        /// <summary>
        /// Fills row 2 of the given grid, column 0 with a text summary and column 1 with a tappable
        /// bordered frame. The caller must have prepared row 2 for it. InspectionsAvailable decides
        /// the branch: exactly 0 gives "No times available" with a red Request Times frame, and any
        /// other value gives the count with a Book frame in the secondary colour.
        /// </summary>
        void BuildButtonRow(Grid grid)
        {
            //days with times available
            var actualInspectionsAvaible = vm.PropertyActivityItem.PropDetail.InspectionsAvailable;
            // Only an exact 0 takes this branch. Every other value, whatever its size, shows the
            // count and the booking action.
            if (actualInspectionsAvaible == 0)
            {
                // This label sits in column 0 when no inspection times are available.
                var days0Label = new Label()
                {
                    Text = "No times available",
                    TextColor = Model.Colors.DarkGrey,
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center
                };
                // The "No times available" label goes in column 0, row 2.
                grid.Children.Add(days0Label, 0, 2);


                // A borderless-shadow frame with a red border acts as the button. Its tap gesture,
                // not a Button control, raises the event.
                CustomFrame requestTimesRow = new CustomFrame()
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Padding = 10,
                    HasShadow = false,
                    BorderColor = Colors.Red,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.End,
                    GestureRecognizers = {
                                    new TapGestureRecognizer {
                                        // The lambda reads vm.PropertyActivityItem when tapped,
                                        // not when built. It passes PropDetail as the sender and
                                        // null as the event args, so handlers must cast sender to
                                        // get the property. The null-conditional Invoke does
                                        // nothing when there are no subscribers.
                                        Command = new Command ( () => RequestTimes?.Invoke(vm.PropertyActivityItem.PropDetail, null) )
                                    }
                                },
                    Content = new Label
                    {
                        Text = "Request Times",
                        TextColor = Colors.Red,
                        FontSize = 14
                    }
                };
                // The Request Times frame goes in column 1, row 2, right-aligned in the 130-unit
                // column.
                grid.Children.Add(requestTimesRow, 1, 2);
            }
            else
            {
                // The count and its wording are two labels side by side. Only the second one
                // truncates, so the number stays visible when space runs short.
                StackLayout daysWithTimesStack = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Spacing = 5,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center,
                    Children = {
                                        new Label
                                        {
                                            // The count is shown as is in bold. The label after it
                                            // uses "days" only when the count is above 1, so 1
                                            // gives "1 day with times available" and 3 gives "3
                                            // days with times available".
                                            Text = $"{actualInspectionsAvaible}",
                                            TextColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                                            FontSize = 14,
                                            FontAttributes = FontAttributes.Bold,
                                            LineBreakMode = LineBreakMode.NoWrap
                                        },
                                        new Label
                                        {
                                            Text = $"{( actualInspectionsAvaible > 1 ? "days" : "day" )} with times available",
                                            TextColor = Colors.DarkGrey,
                                            FontSize = 14,
                                            LineBreakMode = LineBreakMode.TailTruncation
                                        }
                                    }
                };
                // The count and wording stack goes in column 0, row 2.
                grid.Children.Add(daysWithTimesStack, 0, 2);

                // The Book frame's border and text both use the same colour call as the count
                // label, so the three stay in step.
                CustomFrame bookInspectionRow = new CustomFrame()
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Padding = 10,
                    HasShadow = false,
                    BorderColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    GestureRecognizers = {
                                    new TapGestureRecognizer {
                                        // Tapping raises ShowBookingView with PropDetail as the
                                        // sender and null args. It sends the item current at tap
                                        // time and is skipped when no handler is attached.
                                        Command = new Command ( () => ShowBookingView?.Invoke(vm.PropertyActivityItem.PropDetail, null) )
                                    }
                                },
                    Content = new Label
                    {
                        Text = $"Book {Model.Culture.Inspection.ToLower()}",
                        TextColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                        FontSize = 14
                    }
                };
                // The Book frame goes in column 1, row 2.
                grid.Children.Add(bookInspectionRow, 1, 2);
            }

        }

        /// <summary>
        /// Property-changed callback for PropertyActivityItemProperty. A null new value returns
        /// early, so vm keeps the previous item and the old layout stays on screen. Otherwise the
        /// item is stored in vm before BuildItem runs, because every builder reads from vm rather
        /// than from the bindable property.
        /// </summary>
        static void OnPropertyActivityItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null)
                return;

            PropertyActivityItemView view = (PropertyActivityItemView)bindable;
            // The item must be in vm before BuildItem runs on the next line, since every builder
            // reads it from there.
            view.vm.PropertyActivityItem = (PropertyActivityItemModel)newValue;

            view.BuildItem();
        }
        /// <summary>
        /// Raised by the Book frame's tap. The sender is the tapped item's PropDetail, not this
        /// view, and the EventArgs are null.
        /// </summary>
        public event EventHandler ShowBookingView;
        /// <summary>
        /// Raised by the Request Times frame's tap when no inspection days are available. The
        /// sender is PropDetail and the args are null.
        /// </summary>
        public event EventHandler RequestTimes;
    }
}
