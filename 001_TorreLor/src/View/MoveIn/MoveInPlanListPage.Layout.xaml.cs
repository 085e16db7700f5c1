/*
 * Builds the plan list page's view tree in code: a grid with a white content area over a 60-unit
 * bottom bar. The plan ListView's header holds hidden billing, gas-usage and bottled-gas panels,
 * and its footer holds hints. Labels and disabled sliders show values bound from the
 * BindingContext.
 */
using System.Collections.Generic;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using PlacesSearchBar;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    public partial class MoveInPlanListPage : ContentPage
    {
        private MoveInPlanListPage Page;
        private Label lblHeadline;
        private Label lblNoPlans;
        private StackLayout slPlans;
        private ListView PlanItemListView;
        private StackLayout slBillingOpitons;
        private CustomFrame frPeopleAtProp;
        private Label lblPeopleAtProp;
        private CustomFrame frDuration;
        private Label lblDuration;
        private StackLayout slGasEstimatedConsumption;
        private Label lblGasEstimatedDuration;
        private CustomSlider GasEstimatedDurationSlider;
        private CustomSlider GasEstimatedConsumptionSlider;
        private StackLayout slBottledGasHeader;
        private Label lblConfirmedBottledGas;
        private StackLayout slCompliancePlate;
        private Label lblCompliancePlate;
        private CustomSlider NoOfBottledGasSlider;
        private StackLayout slFooter;
        private Label lblDisclaimer;
        private Label lblFooter;
        private Label lblVicLink;
        private Button btnSkip;
        private Button btnCancel;

        /// <summary>
        /// Skip and Cancel never show together, since Cancel binds to the inverse of ShowSkip; both
        /// hide while IsLoading, when the spinner fills that row.
        /// </summary>
        private void InitializeComponent()
        {
            Page = this;
            Title = "Connections";
            ControlTemplate = (ControlTemplate)Application.Current.Resources["Page"];

            var grid = new Grid { RowSpacing = 0 };
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var content = new StackLayout { Spacing = 0, BackgroundColor = Color.White };
            Grid.SetColumnSpan(content, 2);
            Grid.SetColumn(content, 0);
            Grid.SetRow(content, 0);

            lblHeadline = new Label
            {
                Margin = new Thickness(0, 20, 0, 5),
                HorizontalTextAlignment = TextAlignment.Center
            };
            content.Children.Add(lblHeadline);

            lblNoPlans = new Label
            {
                Text = "There are currently no plans available.",
                TextColor = Colors.Grey,
                FontSize = 16,
                Margin = new Thickness(20),
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            content.Children.Add(lblNoPlans);

            slPlans = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                IsVisible = true
            };

            PlanItemListView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = false,
                SeparatorVisibility = SeparatorVisibility.None
            };
            PlanItemListView.ItemSelected += PlanItemListView_ItemSelected;

            // List header
            var header = new StackLayout { Spacing = 0 };

            slBillingOpitons = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 10, 20, 0),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var billingOptionsRow = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            frPeopleAtProp = new CustomFrame
            {
                Margin = new Thickness(5),
                Padding = new Thickness(20, 2),
                BackgroundColor = Color.White,
                HasShadow = false,
                OutlineColor = Colors.Grey
            };
            lblPeopleAtProp = new Label
            {
                TextColor = Colors.Grey,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            lblPeopleAtProp.SetBinding(Label.TextProperty, "FormatPeopleAtProp");
            frPeopleAtProp.Content = lblPeopleAtProp;
            billingOptionsRow.Children.Add(frPeopleAtProp);

            frDuration = new CustomFrame
            {
                Margin = new Thickness(5),
                Padding = new Thickness(20, 2),
                BackgroundColor = Color.White,
                HasShadow = false,
                OutlineColor = Colors.Grey
            };
            lblDuration = new Label
            {
                TextColor = Colors.Grey,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            lblDuration.SetBinding(Label.TextProperty, "Duration");
            frDuration.Content = lblDuration;
            billingOptionsRow.Children.Add(frDuration);

            slBillingOpitons.Children.Add(billingOptionsRow);
            header.Children.Add(slBillingOpitons);

            slGasEstimatedConsumption = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(30, 15, 30, 0),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var billFrequencyRow = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            billFrequencyRow.Children.Add(new Label
            {
                Text = "Bill frequency: ",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            lblGasEstimatedDuration = new Label
            {
                Text = "Monthly",
                TextColor = Colors.DarkGrey,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            billFrequencyRow.Children.Add(lblGasEstimatedDuration);
            slGasEstimatedConsumption.Children.Add(billFrequencyRow);

            var durationSliderRow = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 100
            };
            GasEstimatedDurationSlider = new CustomSlider
            {
                Margin = new Thickness(10, 5, 10, 15),
                Maximum = 3,
                Minimum = 0,
                IsEnabled = false
            };
            GasEstimatedDurationSlider.SetDynamicResource(CustomSlider.TrackColorProperty, "SecondaryColor");
            GasEstimatedDurationSlider.SetBinding(Slider.ValueProperty, "Duration");
            GasEstimatedDurationSlider.ValueChanged += GasEstimatedDurationSlider_ValueChanged;
            durationSliderRow.Children.Add(GasEstimatedDurationSlider);
            slGasEstimatedConsumption.Children.Add(durationSliderRow);

            var estimateRow = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            estimateRow.Children.Add(new Label
            {
                Text = "Bill estimate based on: ",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            var estimateLabel = new Label
            {
                TextColor = Colors.DarkGrey,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            estimateLabel.SetBinding(Label.TextProperty, new Binding("GasEstimatedConsumption", stringFormat: "{0} Mj/day"));
            estimateRow.Children.Add(estimateLabel);
            slGasEstimatedConsumption.Children.Add(estimateRow);

            GasEstimatedConsumptionSlider = new CustomSlider
            {
                Margin = new Thickness(10, 5, 10, 15),
                Maximum = 400,
                Minimum = 1,
                IsEnabled = false
            };
            GasEstimatedConsumptionSlider.SetDynamicResource(CustomSlider.TrackColorProperty, "SecondaryColor");
            GasEstimatedConsumptionSlider.SetBinding(Slider.ValueProperty, "GasEstimatedConsumption");
            GasEstimatedConsumptionSlider.ValueChanged += GasEstimatedConsumptionSlider_ValueChanged;
            slGasEstimatedConsumption.Children.Add(GasEstimatedConsumptionSlider);
            header.Children.Add(slGasEstimatedConsumption);

            slBottledGasHeader = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 10, 20, 15),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            lblConfirmedBottledGas = new Label
            {
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                Margin = new Thickness(0)
            };
            slBottledGasHeader.Children.Add(lblConfirmedBottledGas);

            slCompliancePlate = new StackLayout
            {
                Padding = new Thickness(20, 10, 20, 0),
                IsVisible = false,
                Spacing = 0
            };

            var compliancePlateRow = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            compliancePlateRow.Children.Add(new Label
            {
                Text = "Compliance Plate Number: ",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            lblCompliancePlate = new Label
            {
                TextColor = Colors.DarkGrey,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            compliancePlateRow.Children.Add(lblCompliancePlate);
            slCompliancePlate.Children.Add(compliancePlateRow);

            var bottleCountRow = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 10, 20, 0),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            bottleCountRow.Children.Add(new Label
            {
                Text = "Number of gas bottles on site: ",
                TextColor = Colors.DarkGrey,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            var bottleCountLabel = new Label
            {
                TextColor = Colors.DarkGrey,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            bottleCountLabel.SetBinding(Label.TextProperty, "NoOfBottledGas");
            bottleCountRow.Children.Add(bottleCountLabel);
            slCompliancePlate.Children.Add(bottleCountRow);

            NoOfBottledGasSlider = new CustomSlider
            {
                Margin = new Thickness(10, 5, 10, 0),
                Maximum = 8,
                Minimum = 1,
                IsEnabled = false
            };
            NoOfBottledGasSlider.SetDynamicResource(CustomSlider.TrackColorProperty, "SecondaryColor");
            NoOfBottledGasSlider.SetBinding(Slider.ValueProperty, "NoOfBottledGas");
            NoOfBottledGasSlider.ValueChanged += NoOfBottledGasSlider_ValueChanged;
            slCompliancePlate.Children.Add(NoOfBottledGasSlider);

            slBottledGasHeader.Children.Add(slCompliancePlate);
            header.Children.Add(slBottledGasHeader);
            PlanItemListView.Header = header;

            // List footer
            slFooter = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 10, 20, 20),
                IsVisible = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            lblDisclaimer = new Label
            {
                TextColor = Colors.Grey,
                Text = "Above are estimates based on the Australian Energy Regulator's average electricity usages of household sizes. Your charge may vary depending on the actual usage.",
                FontSize = 12,
                Margin = new Thickness(0),
                IsVisible = false,
                HorizontalTextAlignment = TextAlignment.Start
            };
            slFooter.Children.Add(lblDisclaimer);
            lblFooter = new Label
            {
                TextColor = Colors.DarkGrey,
                Text = "If you do not want to select, please click the skip button below.",
                FontSize = 14,
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                HorizontalTextAlignment = TextAlignment.Start
            };
            slFooter.Children.Add(lblFooter);
            PlanItemListView.Footer = slFooter;

            var itemTemplate = new DataTemplate();
            var itemTemplateLoader = new PlanItemTemplateLoader
            {
                parentValues = new object[] { itemTemplate, PlanItemListView, slPlans, content, grid, this },
                root = this
            };
            ((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
            PlanItemListView.ItemTemplate = itemTemplate;

            slPlans.Children.Add(PlanItemListView);
            content.Children.Add(slPlans);

            var energyMessageDivider = new BoxView
            {
                Color = Colors.LightMediumGrey,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            energyMessageDivider.SetBinding(VisualElement.IsVisibleProperty, "HasEnergyMessage");
            content.Children.Add(energyMessageDivider);

            var energyMessage = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Colors.LightGrey,
                Padding = new Thickness(5, 0)
            };
            energyMessage.SetBinding(VisualElement.IsVisibleProperty, "HasEnergyMessage");
            energyMessage.Children.Add(new Label
            {
                TextColor = Colors.Grey,
                Text = "For information about choosing an energy retailer visit",
                BackgroundColor = Colors.LightGrey,
                FontSize = 12,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            });
            lblVicLink = new Label
            {
                Text = "compare.switchon.vic.gov.au",
                BackgroundColor = Colors.LightGrey,
                FontSize = 12,
                Margin = new Thickness(0, 0, 0, 20),
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblVicLink.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
            energyMessage.Children.Add(lblVicLink);
            content.Children.Add(energyMessage);

            grid.Children.Add(content);

            var buttonBackground = new BoxView { VerticalOptions = LayoutOptions.FillAndExpand };
            buttonBackground.SetDynamicResource(BoxView.ColorProperty, "SecondaryColor");
            Grid.SetColumnSpan(buttonBackground, 2);
            Grid.SetColumn(buttonBackground, 0);
            Grid.SetRow(buttonBackground, 1);
            grid.Children.Add(buttonBackground);

            var inverseBoolConverter = (IValueConverter)Application.Current.Resources["InverseBoolConverter"];

            var buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            buttons.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", converter: inverseBoolConverter));
            Grid.SetColumnSpan(buttons, 2);
            Grid.SetColumn(buttons, 0);
            Grid.SetRow(buttons, 1);

            btnSkip = new Button
            {
                Text = "Skip",
                TextColor = Color.White,
                FontSize = 16,
                BorderRadius = 0,
                Margin = new Thickness(1),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            btnSkip.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
            btnSkip.Clicked += btnSkip_Clicked;
            btnSkip.SetBinding(VisualElement.IsVisibleProperty, "ShowSkip");
            buttons.Children.Add(btnSkip);

            btnCancel = new Button
            {
                Text = "Cancel",
                TextColor = Color.White,
                FontSize = 16,
                BorderRadius = 0,
                Margin = new Thickness(1),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            btnCancel.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
            btnCancel.Clicked += btnCancel_Clicked;
            btnCancel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSkip", converter: inverseBoolConverter));
            buttons.Children.Add(btnCancel);
            grid.Children.Add(buttons);

            var loading = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            loading.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            Grid.SetColumnSpan(loading, 2);
            Grid.SetColumn(loading, 0);
            Grid.SetRow(loading, 1);

            var activityIndicator = new ActivityIndicator { Color = Color.White };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            loading.Children.Add(activityIndicator);
            loading.Children.Add(new Label
            {
                Text = "Loading",
                TextColor = Color.White,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center
            });
            grid.Children.Add(loading);

            Content = grid;
        }
    }
}
