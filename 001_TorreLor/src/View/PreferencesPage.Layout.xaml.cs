/*
 * Builds the preferences page's visual tree in code. A two-row grid holds a scrolling stack of
 * status, price, preferences, location and early-bird sections above a search button. Controls
 * bind by property path to the page's BindingContext and take their colours and converters from
 * application resources.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.View.ContentViews;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
	public partial class PreferencesPage : ContentPage
	{
		StackLayout slMinPrice, slMaxPrice, SuburbsBindableLayout;
		CustomPicker MinPricePicker, MaxPricePicker;

		/// <summary>
		/// The busy view is added last, so it draws over both rows while IsBusy is true.
		/// </summary>
		private void InitializeComponent()
		{
			Title = "Preferences";
			ControlTemplate = StaticResource<ControlTemplate>("Page");
			Shell.SetFlyoutBehavior(this, FlyoutBehavior.Disabled);
			Shell.SetNavBarIsVisible(this, false);

			var pageGrid = new Grid
			{
				BackgroundColor = Color.White,
				RowSpacing = 0
			};
			pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var scroll = new ScrollView();
			Grid.SetRow(scroll, 0);

			var content = new StackLayout
			{
				Padding = new Thickness(10),
				Spacing = 0
			};

			// Status
			content.Children.Add(CreateSectionLabel("STATUS"));

			var statusFrame = new CustomFrame
			{
				Margin = new Thickness(0, 5, 0, 0),
				Padding = new Thickness(20, 10),
				BackgroundColor = Color.White,
				HasShadow = false,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				OutlineColor = StaticResource<Color>("Grey")
			};
			var statusTap = new TapGestureRecognizer();
			statusTap.SetBinding(TapGestureRecognizer.CommandProperty, "MoveInDateCommand");
			statusFrame.GestureRecognizers.Add(statusTap);

			var statusGrid = new Grid();
			statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			var moveInByLabel = new Label
			{
				FontSize = 14,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				TextColor = StaticResource<Color>("DarkGrey"),
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetRow(moveInByLabel, 0);
			Grid.SetColumn(moveInByLabel, 0);
			moveInByLabel.SetBinding(Label.TextProperty, "MoveInByDisplay");
			statusGrid.Children.Add(moveInByLabel);

			var moveInDatePicker = new CustomDatePicker();
			Grid.SetRow(moveInDatePicker, 0);
			Grid.SetColumn(moveInDatePicker, 1);
			moveInDatePicker.SetBinding(DatePicker.DateProperty, "MoveInDate");
			moveInDatePicker.Format = "dd/MM/yyyy";
			moveInDatePicker.SetValue(CustomDatePicker.HideBorderProperty, true);
			moveInDatePicker.HorizontalOptions = LayoutOptions.EndAndExpand;
			moveInDatePicker.SetBinding(VisualElement.IsVisibleProperty, "ShowDatePicker");
			moveInDatePicker.SetBinding(DatePicker.MaximumDateProperty, "DateMax");
			moveInDatePicker.SetBinding(DatePicker.MinimumDateProperty, "DateNow");
			moveInDatePicker.VerticalOptions = LayoutOptions.CenterAndExpand;
			statusGrid.Children.Add(moveInDatePicker);

			statusFrame.Content = statusGrid;
			content.Children.Add(statusFrame);

			// Price range
			content.Children.Add(CreateSectionLabel("PRICE RANGE"));

			var priceFrame = new CustomFrame
			{
				Margin = new Thickness(0, 5, 0, 0),
				Padding = new Thickness(10),
				BackgroundColor = Color.White,
				HasShadow = false,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				OutlineColor = StaticResource<Color>("Grey")
			};

			var priceGrid = new Grid();
			priceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
			priceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			slMinPrice = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};
			Grid.SetRow(slMinPrice, 0);
			Grid.SetColumn(slMinPrice, 0);

			MinPricePicker = new CustomPicker();
			MinPricePicker.SetValue(CustomPicker.HideBorderProperty, true);
			MinPricePicker.HorizontalOptions = LayoutOptions.CenterAndExpand;
			MinPricePicker.SetValue(CustomPicker.HorizontalTextAlignmentProperty, TextAlignment.Center);
			MinPricePicker.SetBinding(Picker.ItemsSourceProperty, "MinPriceOptions");
			MinPricePicker.SelectedIndexChanged += MinPricePicker_SelectedIndexChanged;
			MinPricePicker.SetBinding(Picker.SelectedItemProperty, new Binding("MinPrice", converter: StaticResource<IValueConverter>("MinPriceOptionsConverter")));
			MinPricePicker.VerticalOptions = LayoutOptions.CenterAndExpand;
			slMinPrice.Children.Add(MinPricePicker);
			priceGrid.Children.Add(slMinPrice);

			var toLabel = new Label
			{
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "to",
				TextColor = StaticResource<Color>("DarkGrey"),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(toLabel, 0);
			Grid.SetColumn(toLabel, 1);
			priceGrid.Children.Add(toLabel);

			slMaxPrice = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0
			};
			Grid.SetRow(slMaxPrice, 0);
			Grid.SetColumn(slMaxPrice, 2);

			MaxPricePicker = new CustomPicker();
			MaxPricePicker.SetValue(CustomPicker.HideBorderProperty, true);
			MaxPricePicker.HorizontalOptions = LayoutOptions.CenterAndExpand;
			MaxPricePicker.SetValue(CustomPicker.HorizontalTextAlignmentProperty, TextAlignment.Center);
			MaxPricePicker.SetBinding(Picker.ItemsSourceProperty, "MaxPriceOptions");
			MaxPricePicker.SelectedIndexChanged += MaxPricePicker_SelectedIndexChanged;
			MaxPricePicker.SetBinding(Picker.SelectedItemProperty, new Binding("MaxPrice", converter: StaticResource<IValueConverter>("MaxPriceOptionsConverter")));
			MaxPricePicker.VerticalOptions = LayoutOptions.CenterAndExpand;
			slMaxPrice.Children.Add(MaxPricePicker);
			priceGrid.Children.Add(slMaxPrice);

			priceFrame.Content = priceGrid;
			content.Children.Add(priceFrame);

			// Preferences
			content.Children.Add(CreateSectionLabel("PREFERENCES"));

			var preferencesFrame = new CustomFrame
			{
				Margin = new Thickness(0, 5, 0, 0),
				Padding = new Thickness(0, 10),
				BackgroundColor = Color.White,
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				OutlineColor = StaticResource<Color>("Grey")
			};
			var preferencesTap = new TapGestureRecognizer();
			preferencesTap.SetBinding(TapGestureRecognizer.CommandProperty, "PreferencesCommand");
			preferencesFrame.GestureRecognizers.Add(preferencesTap);

			var preferencesGrid = new Grid
			{
				ColumnSpacing = 0,
				RowSpacing = 0
			};
			preferencesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			preferencesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
			preferencesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			preferencesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			preferencesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			preferencesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
			preferencesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			preferencesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			preferencesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var moveInWithLabel = new Label
			{
				Margin = new Thickness(20, 0, 0, 3),
				FontSize = 16,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = StaticResource<Color>("DarkGrey"),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(moveInWithLabel, 0);
			Grid.SetColumn(moveInWithLabel, 0);
			Grid.SetColumnSpan(moveInWithLabel, 4);
			moveInWithLabel.SetBinding(Label.TextProperty, "MoveInWithDisplay");
			preferencesGrid.Children.Add(moveInWithLabel);

			var propertyTypesLabel = new Label
			{
				Margin = new Thickness(20, 0),
				FontSize = 12,
				HorizontalOptions = LayoutOptions.Center,
				TextColor = StaticResource<Color>("Grey"),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(propertyTypesLabel, 1);
			Grid.SetRowSpan(propertyTypesLabel, 2);
			Grid.SetColumn(propertyTypesLabel, 0);
			propertyTypesLabel.SetBinding(Label.TextProperty, "PropertyTypesPhrase");
			preferencesGrid.Children.Add(propertyTypesLabel);

			var separator = new BoxView
			{
				Margin = new Thickness(0, 2),
				WidthRequest = 1,
				Color = StaticResource<Color>("Grey")
			};
			Grid.SetRow(separator, 1);
			Grid.SetRowSpan(separator, 2);
			Grid.SetColumn(separator, 1);
			preferencesGrid.Children.Add(separator);

			preferencesGrid.Children.Add(CreateFeatureIcon("bed_icon.png", 2));
			preferencesGrid.Children.Add(CreateFeatureLabel("BedsCountPhrase", 2));

			preferencesGrid.Children.Add(CreateFeatureIcon("bath_icon.png", 3));
			preferencesGrid.Children.Add(CreateFeatureLabel("BathsCountPhrase", 3));

			var carIcon = CreateFeatureIcon("car_icon.png", 4);
			carIcon.SetBinding(VisualElement.IsVisibleProperty, "ShowParking");
			preferencesGrid.Children.Add(carIcon);
			var carsLabel = CreateFeatureLabel("CarsCountPhrase", 4);
			carsLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowParking");
			preferencesGrid.Children.Add(carsLabel);

			var keywordsLabel = new Label
			{
				Margin = new Thickness(20, 7, 15, 0),
				FontSize = 12,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(keywordsLabel, 3);
			Grid.SetColumn(keywordsLabel, 0);
			Grid.SetColumnSpan(keywordsLabel, 4);
			keywordsLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowKeywords");
			var keywordsText = new FormattedString();
			keywordsText.Spans.Add(new Span { Text = "Keywords: ", TextColor = StaticResource<Color>("DarkGrey") });
			var keywordsSpan = new Span { TextColor = StaticResource<Color>("Grey") };
			keywordsSpan.SetBinding(Span.TextProperty, "Keywords");
			keywordsText.Spans.Add(keywordsSpan);
			keywordsLabel.FormattedText = keywordsText;
			preferencesGrid.Children.Add(keywordsLabel);

			preferencesFrame.Content = preferencesGrid;
			content.Children.Add(preferencesFrame);

			// Location
			content.Children.Add(CreateSectionLabel("LOCATION"));

			SuburbsBindableLayout = new StackLayout
			{
				Padding = new Thickness(0, 5, 0, 10),
				Spacing = 10
			};
			SuburbsBindableLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Suburbs");
			var suburbTemplate = new DataTemplate();
			var suburbTemplateLoader = new SuburbTemplateLoader
			{
				parentValues = new object[] { suburbTemplate, SuburbsBindableLayout, content, scroll, pageGrid, this },
				root = this
			};
			((IDataTemplate)suburbTemplate).LoadTemplate = suburbTemplateLoader.LoadDataTemplate;
			BindableLayout.SetItemTemplate(SuburbsBindableLayout, suburbTemplate);
			content.Children.Add(SuburbsBindableLayout);

			var addSuburbFrame = new CustomFrame
			{
				Padding = new Thickness(10),
				BackgroundColor = Color.White,
				HasShadow = false
			};
			addSuburbFrame.SetDynamicResource(Frame.OutlineColorProperty, "SecondaryColor");
			var addSuburbTap = new TapGestureRecognizer();
			addSuburbTap.SetBinding(TapGestureRecognizer.CommandProperty, "AddSuburbCommand");
			addSuburbFrame.GestureRecognizers.Add(addSuburbTap);

			var addSuburbGrid = new Grid();
			addSuburbGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
			addSuburbGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
			addSuburbGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			addSuburbGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

			var addSuburbIcon = new Image
			{
				Aspect = Aspect.AspectFit,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 20
			};
			Grid.SetRow(addSuburbIcon, 0);
			Grid.SetColumn(addSuburbIcon, 0);
			addSuburbIcon.SetDynamicResource(Image.SourceProperty, "CirclePlusIcon");
			addSuburbGrid.Children.Add(addSuburbIcon);

			var addSuburbLabel = new Label
			{
				FontSize = 16,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Add Location",
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(addSuburbLabel, 0);
			Grid.SetColumn(addSuburbLabel, 1);
			addSuburbLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTextColor");
			addSuburbGrid.Children.Add(addSuburbLabel);

			addSuburbFrame.Content = addSuburbGrid;
			content.Children.Add(addSuburbFrame);

			// Early bird
			var earlyBirdGrid = new Grid
			{
				Margin = new Thickness(0, 10, 10, 0)
			};
			earlyBirdGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			earlyBirdGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			earlyBirdGrid.SetBinding(VisualElement.IsVisibleProperty, "IsEarlyBirdVisible");
			earlyBirdGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			earlyBirdGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var earlyBirdCheckBox = new CheckBox
			{
				Color = StaticResource<Color>("Grey")
			};
			Grid.SetRow(earlyBirdCheckBox, 0);
			Grid.SetColumn(earlyBirdCheckBox, 0);
			earlyBirdCheckBox.SetBinding(CheckBox.IsCheckedProperty, "EarlyBirdActivated");
			earlyBirdGrid.Children.Add(earlyBirdCheckBox);

			var earlyBirdLabel = new Label
			{
				FontSize = 16,
				TextColor = StaticResource<Color>("DarkGrey"),
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetRow(earlyBirdLabel, 0);
			Grid.SetColumn(earlyBirdLabel, 1);
			earlyBirdLabel.SetBinding(Label.TextProperty, "EarlyBirdNotifyText");
			earlyBirdGrid.Children.Add(earlyBirdLabel);

			var earlyBirdLogo = new Image
			{
				Margin = new Thickness(20, 0),
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.Center,
				Source = "ebas_logo"
			};
			Grid.SetRow(earlyBirdLogo, 1);
			Grid.SetColumn(earlyBirdLogo, 0);
			Grid.SetColumnSpan(earlyBirdLogo, 2);
			earlyBirdGrid.Children.Add(earlyBirdLogo);

			content.Children.Add(earlyBirdGrid);

			scroll.Content = content;
			pageGrid.Children.Add(scroll);

			// Search
			var searchButton = new Button
			{
				Margin = new Thickness(10),
				Padding = new Thickness(10)
			};
			Grid.SetRow(searchButton, 1);
			searchButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
			searchButton.SetValue(Button.BorderRadiusProperty, 4);
			searchButton.SetBinding(Button.CommandProperty, "SearchCommand");
			searchButton.FontSize = 16;
			searchButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			searchButton.Text = "Search";
			searchButton.TextColor = Color.White;
			pageGrid.Children.Add(searchButton);

			var busyView = new BusyView();
			Grid.SetRow(busyView, 0);
			Grid.SetRowSpan(busyView, 2);
			busyView.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
			pageGrid.Children.Add(busyView);

			Content = pageGrid;
		}

		/// <summary>
		/// A missing key, or a resource of another type, throws while the page is being built.
		/// </summary>
		private static T StaticResource<T>(string key)
		{
			return (T)Application.Current.Resources[key];
		}

		private static Label CreateSectionLabel(string text)
		{
			return new Label
			{
				FontSize = 12,
				HeightRequest = 40,
				HorizontalTextAlignment = TextAlignment.Start,
				Text = text,
				TextColor = StaticResource<Color>("DarkGrey"),
				VerticalTextAlignment = TextAlignment.End
			};
		}

		private static Image CreateFeatureIcon(string source, int column)
		{
			var icon = new Image
			{
				Aspect = Aspect.AspectFit,
				HeightRequest = 17,
				HorizontalOptions = LayoutOptions.Center,
				Source = source,
				VerticalOptions = LayoutOptions.Center
			};
			// Icons take row 1 and their labels take row 2.
			Grid.SetRow(icon, 1);
			Grid.SetColumn(icon, column);
			return icon;
		}

		private static Label CreateFeatureLabel(string textPath, int column)
		{
			var label = new Label
			{
				FontSize = 12,
				HorizontalOptions = LayoutOptions.Center,
				TextColor = StaticResource<Color>("Grey"),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(label, 2);
			Grid.SetColumn(label, column);
			label.SetBinding(Label.TextProperty, textPath);
			return label;
		}
	}
}
