/*
 * Builds the Xamarin.Forms layout in code for a page where the user chooses which of three
 * services (electricity, natural gas, bottled gas) to disconnect. InitializeComponent creates a
 * two-row grid: a scrollable form on top and a 60-unit footer below, where the Next button and a
 * loading indicator sit in the same cell. Each service gets a toggle frame and a details block
 * (date, provider and account number). Static helpers build these controls and bind them by
 * property path against the page's BindingContext. The "Page" template, converters and colour keys
 * come from Application.Current.Resources, so they must be registered before the page is
 * constructed.
 */
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.ViewModel.MoveIn;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
	public partial class MoveInDisconnectServicesPage : ContentPage
	{
		/// <summary>
		/// Each service uses the same six fields: toggle frame, date frame, date picker, provider
		/// frame, provider picker and account entry; the account frame itself is not kept.
		/// </summary>
		CustomFrame frDisconnectElectricity;
		CustomFrame frDisconnectElectricityDate;
		CustomDatePicker dpDisconnectElectricityDate;
		CustomFrame frElectricityProvider;
		CustomPicker bpElectricityProvider;
		CustomEntry eElectricityAccNo;
		CustomFrame frDisconnectNaturalGas;
		CustomFrame frDisconnectNaturalGasDate;
		CustomDatePicker dpDisconnectNaturalGasDate;
		CustomFrame frNaturalGasProvider;
		CustomPicker bpNaturalGasProvider;
		CustomEntry eNaturalGasAccNo;
		CustomFrame frDisconnectBottledGas;
		CustomFrame frDisconnectBottledGasDate;
		CustomDatePicker dpDisconnectBottledGasDate;
		CustomFrame frBottledGasProvider;
		CustomPicker bpBottledGasProvider;
		CustomEntry eBottledGasAccNo;
		Button btnNext;

		public MoveInDisconnectServicesPage()
		{
			// InitializeComponent has to run first so the controls and bindings exist; the `as`
			// cast then gives null if BindingContext is not that view model type.
			InitializeComponent();
			vm = BindingContext as MoveInDisconnectServicesPageViewModel;

			this.Title = "Disconnections";
		}

		/// <summary>
		/// The footer row holds three overlapping children: the coloured BoxView, the Next button
		/// and the loading layout. IsLoading decides which one shows: the button binds through
		/// InverseBoolConverter and the spinner binds directly. Every child spans both columns, so
		/// the 40-unit first column never narrows them.
		/// </summary>
		void InitializeComponent()
		{
			Title = "Disconnections";
			ControlTemplate = (ControlTemplate)FindResource("Page");

			var mainGrid = new Grid { RowSpacing = 0 };
			mainGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
			mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			var scrollView = new ScrollView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White
			};
			Grid.SetColumnSpan(scrollView, 2);
			Grid.SetColumn(scrollView, 0);
			Grid.SetRow(scrollView, 0);

			var content = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(20, 20, 20, 40),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var heading = new Label
			{
				Text = "Choose Your Disconnections",
				FontSize = 20,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.End
			};
			heading.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
			content.Children.Add(heading);

			// Electricity
			frDisconnectElectricity = CreateToggleFrame("Disconnect Electricity", "DisconnectElectricity");
			content.Children.Add(frDisconnectElectricity);
			dpDisconnectElectricityDate = CreateDatePicker("DisconnectElectricityDate");
			frDisconnectElectricityDate = CreateFieldFrame(CreateDropDownGrid(dpDisconnectElectricityDate));
			bpElectricityProvider = CreateProviderPicker("ElectricityProviderList", "ElectricityProvider");
			frElectricityProvider = CreateFieldFrame(CreateDropDownGrid(bpElectricityProvider));
			eElectricityAccNo = CreateAccountEntry("ElectricityAccNo");
			content.Children.Add(CreateDetailsLayout("DisconnectElectricity", "Electricity",
				frDisconnectElectricityDate, frElectricityProvider, CreateFieldFrame(eElectricityAccNo)));

			// Natural gas
			frDisconnectNaturalGas = CreateToggleFrame("Disconnect Natural Gas", "DisconnectNaturalGas");
			content.Children.Add(frDisconnectNaturalGas);
			dpDisconnectNaturalGasDate = CreateDatePicker("DisconnectNaturalGasDate");
			frDisconnectNaturalGasDate = CreateFieldFrame(CreateDropDownGrid(dpDisconnectNaturalGasDate));
			bpNaturalGasProvider = CreateProviderPicker("NaturalGasProviderList", "NaturalGasProvider");
			frNaturalGasProvider = CreateFieldFrame(CreateDropDownGrid(bpNaturalGasProvider));
			eNaturalGasAccNo = CreateAccountEntry("NaturalGasAccNo");
			content.Children.Add(CreateDetailsLayout("DisconnectNaturalGas", "Natural Gas",
				frDisconnectNaturalGasDate, frNaturalGasProvider, CreateFieldFrame(eNaturalGasAccNo)));

			// Bottled gas
			frDisconnectBottledGas = CreateToggleFrame("Disconnect Bottled Gas", "DisconnectBottledGas");
			content.Children.Add(frDisconnectBottledGas);
			dpDisconnectBottledGasDate = CreateDatePicker("DisconnectBottledGasDate");
			frDisconnectBottledGasDate = CreateFieldFrame(CreateDropDownGrid(dpDisconnectBottledGasDate));
			bpBottledGasProvider = CreateProviderPicker("BottledGasProviderList", "BottledGasProvider");
			frBottledGasProvider = CreateFieldFrame(CreateDropDownGrid(bpBottledGasProvider));
			eBottledGasAccNo = CreateAccountEntry("BottledGasAccNo");
			content.Children.Add(CreateDetailsLayout("DisconnectBottledGas", "Bottled Gas",
				frDisconnectBottledGasDate, frBottledGasProvider, CreateFieldFrame(eBottledGasAccNo)));

			scrollView.Content = content;
			mainGrid.Children.Add(scrollView);

			var footer = new BoxView { VerticalOptions = LayoutOptions.FillAndExpand };
			footer.SetDynamicResource(BoxView.ColorProperty, "SecondaryColor");
			Grid.SetColumnSpan(footer, 2);
			Grid.SetColumn(footer, 0);
			Grid.SetRow(footer, 1);
			mainGrid.Children.Add(footer);

			btnNext = new Button
			{
				Text = "Next",
				TextColor = Color.White,
				HeightRequest = 60,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End
			};
			btnNext.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
			btnNext.SetValue(Button.BorderRadiusProperty, 0);
			btnNext.SetBinding(VisualElement.IsVisibleProperty,
				new Binding("IsLoading", converter: (IValueConverter)FindResource("InverseBoolConverter")));
			btnNext.Clicked += btnNext_Clicked;
			btnNext.SetBinding(VisualElement.IsEnabledProperty, new Binding("EnableBtnNext"));
			Grid.SetColumnSpan(btnNext, 2);
			Grid.SetColumn(btnNext, 0);
			Grid.SetRow(btnNext, 1);
			mainGrid.Children.Add(btnNext);

			var loadingLayout = new StackLayout
			{
				Spacing = 10,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			loadingLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
			Grid.SetColumnSpan(loadingLayout, 2);
			Grid.SetColumn(loadingLayout, 0);
			Grid.SetRow(loadingLayout, 1);

			var indicator = new ActivityIndicator { Color = Color.White };
			indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
			indicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
			loadingLayout.Children.Add(indicator);

			loadingLayout.Children.Add(new Label
			{
				Text = "Loading",
				TextColor = Color.White,
				FontSize = 16,
				VerticalTextAlignment = TextAlignment.Center
			});
			mainGrid.Children.Add(loadingLayout);

			Content = mainGrid;
		}

		static object FindResource(string key)
		{
			// The ResourceDictionary indexer throws KeyNotFoundException for an unknown key, so a
			// missing resource fails while the page is being built.
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// The frame starts hidden. Its image shows the bool at selectedPath through
		/// BoolSelectedImageConverter, and the same path also controls whether
		/// CreateDetailsLayout's block is visible.
		/// </summary>
		static CustomFrame CreateToggleFrame(string text, string selectedPath)
		{
			var frame = new CustomFrame
			{
				OutlineColor = Colors.Grey,
				Padding = new Thickness(10),
				Margin = new Thickness(0, 20, 0, 0),
				BackgroundColor = Color.White,
				IsVisible = false,
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var grid = new Grid { RowSpacing = 0 };
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			// The fixed 60-unit column keeps the 26x26 image centred, whatever the label length.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

			var label = new Label
			{
				Text = text,
				TextColor = Colors.DarkGrey,
				FontSize = 14,
				Margin = new Thickness(10, 0, 0, 0),
				HeightRequest = 40,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(label, 0);
			Grid.SetRow(label, 0);
			grid.Children.Add(label);

			var image = new Image
			{
				WidthRequest = 26,
				HeightRequest = 26,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			image.SetBinding(Image.SourceProperty, new Binding(selectedPath,
				converter: (IValueConverter)FindResource("BoolSelectedImageConverter"),
				converterParameter: "True"));
			Grid.SetColumn(image, 1);
			Grid.SetRow(image, 0);
			grid.Children.Add(image);

			frame.Content = grid;
			return frame;
		}

		/// <summary>
		/// The whole block is visible only while the bool at visiblePath is true. With service
		/// "Electricity", the first label reads "Disconnect Electricity Date *".
		/// </summary>
		static StackLayout CreateDetailsLayout(string visiblePath, string service,
			CustomFrame dateFrame, CustomFrame providerFrame, CustomFrame accountFrame)
		{
			var layout = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(0, 0, 0, 0)
			};
			layout.SetBinding(VisualElement.IsVisibleProperty, new Binding(visiblePath));

			layout.Children.Add(CreateFieldLabel($"Disconnect {service} Date *"));
			layout.Children.Add(dateFrame);
			layout.Children.Add(CreateFieldLabel($"Select Your {service} Provider *"));
			layout.Children.Add(providerFrame);
			layout.Children.Add(CreateFieldLabel($"{service} Provider Account Number *"));
			layout.Children.Add(accountFrame);
			return layout;
		}

		static Label CreateFieldLabel(string text)
		{
			return new Label
			{
				Text = text,
				TextColor = Colors.DarkGrey,
				FontSize = 14,
				Margin = new Thickness(0, 20, 5, 0),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.End
			};
		}

		/// <summary>
		/// With HeightRequest 40 and padding 10 on every side, the content gets roughly 20 units of
		/// height.
		/// </summary>
		static CustomFrame CreateFieldFrame(Xamarin.Forms.View content)
		{
			return new CustomFrame
			{
				OutlineColor = Colors.Grey,
				HasShadow = false,
				Padding = new Thickness(10),
				Margin = new Thickness(0, 5, 0, 0),
				HeightRequest = 40,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				Content = content
			};
		}

		/// <summary>
		/// The input fills the star column, and the arrow sits in a fixed 50-unit column; the arrow
		/// is only an image with no tap handler.
		/// </summary>
		static Grid CreateDropDownGrid(Xamarin.Forms.View input)
		{
			var grid = new Grid { RowSpacing = 0 };
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

			Grid.SetColumn(input, 0);
			Grid.SetRow(input, 0);
			grid.Children.Add(input);

			var arrow = new Image
			{
				Source = "arrow_down_grey.png",
				WidthRequest = 20,
				HeightRequest = 11,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(arrow, 1);
			Grid.SetRow(arrow, 0);
			grid.Children.Add(arrow);

			return grid;
		}

		static CustomDatePicker CreateDatePicker(string datePath)
		{
			var picker = new CustomDatePicker
			{
				Format = "dd/MM/yyyy",
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// The two-way binding writes the picked date back to the view model. All three pickers
			// share DisconnectMinDate as their lower limit.
			picker.SetBinding(DatePicker.DateProperty, new Binding(datePath, BindingMode.TwoWay));
			picker.SetValue(CustomDatePicker.HideBorderProperty, true);
			picker.SetValue(CustomDatePicker.TextAlignmentProperty, TextAlignment.Start);
			picker.SetBinding(DatePicker.MinimumDateProperty, new Binding("DisconnectMinDate"));
			return picker;
		}

		static CustomPicker CreateProviderPicker(string listPath, string selectedPath)
		{
			var picker = new CustomPicker { HorizontalOptions = LayoutOptions.FillAndExpand };
			// SelectedItem is two-way, so a choice is written back to selectedPath, and the picker
			// can only show a value that is present in the list.
			picker.SetBinding(Picker.ItemsSourceProperty, new Binding(listPath));
			picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedPath, BindingMode.TwoWay));
			picker.SetValue(CustomPicker.HideBorderProperty, true);
			return picker;
		}

		static CustomEntry CreateAccountEntry(string textPath)
		{
			var entry = new CustomEntry
			{
				FontSize = 14,
				TextColor = Colors.DarkGrey,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// The two-way binding pushes each edit back to textPath; HideBorder leaves the
			// surrounding CustomFrame as the visible outline.
			entry.SetBinding(Entry.TextProperty, new Binding(textPath, BindingMode.TwoWay));
			entry.SetValue(CustomEntry.HideBorderProperty, true);
			return entry;
		}
	}
}
