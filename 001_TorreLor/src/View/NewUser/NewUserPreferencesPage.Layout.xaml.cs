/*
 * Builds the preferences page's whole view tree in code: a header, a scrolling list of min/max
 * range rows for bedrooms, bathrooms and parking, a property type summary, and a bottom bar. All
 * data comes through bindings to paths such as MinBeds, PropertySearchTypes and IsLoading on the
 * binding context. InitializeComponent assembles the controls that the static factory methods
 * create for section labels, count pickers, tappable captions and framed range grids. IsLoading
 * drives both the Confirm button, through an inverse converter, and the loading bar, so only one
 * of them is visible at a time.
 */
using System;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.View.NewUser
{
    public partial class NewUserPreferencesPage : ContentPage
    {
        #region Layout

        /// <summary>
        /// Unlike most controls built below, these six pickers and the parking and property type
        /// containers are kept as fields.
        /// </summary>
        CustomPicker MinBedsPicker, MaxBedsPicker, MinBathsPicker, MaxBathsPicker, MinCarsPicker, MaxCarsPicker;
        StackLayout slParking;
        CustomFrame frPropertyType;

        /// <summary>
        /// The column arguments of 0 and 2 match the min and max columns that CreateRangeFrame
        /// defines.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Edit Preferences";
            ControlTemplate = (ControlTemplate)Application.Current.Resources["Page"];

            var headerLabel = new Label
            {
                Text = "Edit your preferences",
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(20, 20, 20, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            headerLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

            MinBedsPicker = CreateCountPicker("MinCountOptions", "MinBeds", "MinCountOptionsConverter", MinBedsPicker_SelectedIndexChanged, 0);
            MaxBedsPicker = CreateCountPicker("MaxCountOptions", "MaxBeds", "MaxCountOptionsConverter", MaxBedsPicker_SelectedIndexChanged, 2);
            MinBathsPicker = CreateCountPicker("MinCountOptions", "MinBaths", "MinCountOptionsConverter", MinBathsPicker_SelectedIndexChanged, 0);
            MaxBathsPicker = CreateCountPicker("MaxCountOptions", "MaxBaths", "MaxCountOptionsConverter", MaxBathsPicker_SelectedIndexChanged, 2);
            MinCarsPicker = CreateCountPicker("MinCountOptions", "MinCars", "MinCountOptionsConverter", MinCarsPicker_SelectedIndexChanged, 0);
            MaxCarsPicker = CreateCountPicker("MaxCountOptions", "MaxCars", "MaxCountOptionsConverter", MaxCarsPicker_SelectedIndexChanged, 2);

            var preferencesLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 0)
            };
            preferencesLayout.Children.Add(CreateSectionLabel("BEDROOMS"));
            preferencesLayout.Children.Add(CreateRangeFrame(MinBedsPicker, MaxBedsPicker));
            preferencesLayout.Children.Add(CreateSectionLabel("BATHROOMS"));
            preferencesLayout.Children.Add(CreateRangeFrame(MinBathsPicker, MaxBathsPicker));

            slParking = new StackLayout { Spacing = 0 };
            slParking.Children.Add(CreateSectionLabel("PARKING"));
            slParking.Children.Add(CreateRangeFrame(MinCarsPicker, MaxCarsPicker));
            preferencesLayout.Children.Add(slParking);

            preferencesLayout.Children.Add(CreateSectionLabel("PROPERTY TYPE"));

            var propertyTypesLabel = new Label
            {
                TextColor = Colors.DarkGrey,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            propertyTypesLabel.SetBinding(Label.TextProperty, new Binding("PropertySearchTypes",
                converter: (IValueConverter)Application.Current.Resources["PropertyTypeListToStringConverter"]));

            frPropertyType = new CustomFrame
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(10),
                BackgroundColor = Color.White,
                HasShadow = false,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                OutlineColor = Colors.Grey,
                Content = propertyTypesLabel
            };
            preferencesLayout.Children.Add(frPropertyType);

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = preferencesLayout
            };

            var btnConfirm = new Button
            {
                Text = "Confirm",
                TextColor = Color.White,
                BorderRadius = 0,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            btnConfirm.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
            btnConfirm.Clicked += btnConfirm_Clicked;
            btnConfirm.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading",
                converter: (IValueConverter)Application.Current.Resources["InverseBoolConverter"]));

            var loadingIndicator = new ActivityIndicator { Color = Color.White };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var loadingLabel = new Label
            {
                Text = "Loading",
                TextColor = Color.White,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center
            };

            var loadingContent = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            loadingContent.Children.Add(loadingIndicator);
            loadingContent.Children.Add(loadingLabel);

            var loadingBar = new StackLayout
            {
                Spacing = 0,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            loadingBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
            loadingBar.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            loadingBar.Children.Add(loadingContent);

            var rootLayout = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootLayout.Children.Add(headerLabel);
            rootLayout.Children.Add(scrollView);
            rootLayout.Children.Add(btnConfirm);
            rootLayout.Children.Add(loadingBar);

            Content = rootLayout;
        }

        private static Label CreateSectionLabel(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Colors.DarkGrey,
                FontSize = 12,
                HeightRequest = 40,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.End
            };
        }

        /// <summary>
        /// The handler is attached before the SelectedItem binding is set, so it also sees
        /// selection changes that the binding pushes in.
        /// </summary>
        private static CustomPicker CreateCountPicker(string optionsPath, string valuePath, string converterKey, EventHandler selectedIndexChanged, int column)
        {
            var picker = new CustomPicker();
            picker.SetBinding(Picker.ItemsSourceProperty, optionsPath);
            picker.SelectedIndexChanged += selectedIndexChanged;
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(valuePath,
                converter: (IValueConverter)Application.Current.Resources[converterKey]));
            picker.SetValue(CustomPicker.HideBorderProperty, true);
            picker.SetValue(CustomPicker.HorizontalTextAlignmentProperty, TextAlignment.Center);
            // Row 1 is the picker row of the range grid; row 0 holds the caption.
            Grid.SetColumn(picker, column);
            Grid.SetRow(picker, 1);
            return picker;
        }

        /// <summary>
        /// Tapping the caption runs FocusPickerCommand from the binding context.
        /// </summary>
        private static Label CreateRangeCaption(string text, CustomPicker picker, int column)
        {
            var caption = new Label
            {
                Text = text,
                TextColor = Color.Gray,
                FontSize = 8,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(caption, column);
            Grid.SetRow(caption, 0);

            // The picker itself is the command parameter, so the command knows which picker the
            // tapped caption belongs to.
            var focusTap = new TapGestureRecognizer { CommandParameter = picker };
            focusTap.SetBinding(TapGestureRecognizer.CommandProperty, "FocusPickerCommand");
            caption.GestureRecognizers.Add(focusTap);
            return caption;
        }

        private static CustomFrame CreateRangeFrame(CustomPicker minPicker, CustomPicker maxPicker)
        {
            var grid = new Grid { RowSpacing = 0 };
            // The 15-unit caption row sits above a star row that takes the remaining height for
            // the pickers.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The two star columns split the width equally around a fixed 20-unit middle column
            // that holds the separator.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(CreateRangeCaption("MIN", minPicker, 0));
            grid.Children.Add(minPicker);

            var separator = new BoxView
            {
                Color = Colors.Grey,
                WidthRequest = 15,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(separator, 1);
            Grid.SetRow(separator, 1);
            grid.Children.Add(separator);

            grid.Children.Add(CreateRangeCaption("MAX", maxPicker, 2));
            grid.Children.Add(maxPicker);

            return new CustomFrame
            {
                Margin = new Thickness(0, 5, 0, 0),
                Padding = new Thickness(10, 0, 10, 10),
                BackgroundColor = Color.White,
                HasShadow = false,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                OutlineColor = Colors.Grey,
                Content = grid
            };
        }

        #endregion
    }
}
