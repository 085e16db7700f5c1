/*
 * Builds the move-in summary page entirely in code instead of from XAML. A scrolling column shows
 * an image, congratulation text, and applicant and contact details, followed by electricity,
 * natural gas and bottled gas sections. The bottom 60-unit row of the root grid stacks a footer, a
 * Done button and a loading row. The IsLoading binding shows either the button or the spinner.
 * Value labels start empty, and the date of birth, identification and utility sections start
 * hidden.
 */
using FFImageLoading.Forms;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    public partial class MoveInConnectionSummaryPage : ContentPage
    {
        private CachedImage imgConnected;
        private Label lblName;
        private Label lblDob;
        private Label lblID;
        private Label lblAddress;
        private Label lblEmail;
        private Label lblMobile;
        private Label lblElectricityProvider;
        private Label lblElectricityConnectionDate;
        private StackLayout slElectricity;
        private Label lblGasProvider;
        private Label lblGasConnectionDate;
        private StackLayout slGas;
        private Label lblBottledGasProvider;
        private Label lblBottledGasConnectionDate;
        private StackLayout slBottledGas;

        public MoveInConnectionSummaryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Application resources must hold "Page" and "InverseBoolConverter". A missing key makes
        /// the dictionary indexer throw while the page is being constructed.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Summary";
            ControlTemplate = (ControlTemplate)Application.Current.Resources["Page"];

            imgConnected = new CachedImage
            {
                Margin = new Thickness(0, 40, 0, 10),
                Source = "mmi_connected.png",
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            imgConnected.SetBinding(VisualElement.HeightRequestProperty, "ImageHeight");

            var lblCongratulations = new Label
            {
                Text = "Congratulations!",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblCongratulations.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

            var lblDidIt = new Label
            {
                Text = "You did it.",
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblDidIt.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

            var lblLookOut = new Label
            {
                Text = "Please look out for your confirmation email from Move Me In.",
                FontSize = 18,
                Margin = new Thickness(20, 30, 20, 0),
                HorizontalTextAlignment = TextAlignment.Start
            };

            var separator = new BoxView
            {
                HeightRequest = 2,
                Margin = new Thickness(20, 40, 20, 20),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetDynamicResource(BoxView.ColorProperty, "PrimaryColor");

            var lblDetails = new Label
            {
                Text = "Your connection details",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(20, 20, 20, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };

            var lblApplicant = CreateHeadingLabel("APPLICANT");

            lblName = CreateValueLabel(18, new Thickness(0, 1, 0, 0));
            lblDob = CreateValueLabel(20, new Thickness(0, 1, 0, 0));
            lblDob.IsVisible = false;

            var lblDobCaption = CreateCaptionLabel("DATE OF BIRTH", 18, new Thickness(0));
            lblDobCaption.IsVisible = false;

            var applicantGrid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(20, 10, 20, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            applicantGrid.Children.Add(CreateCaptionLabel("NAME", 16, new Thickness(0)), 0, 0);
            applicantGrid.Children.Add(lblDobCaption, 1, 0);
            applicantGrid.Children.Add(lblName, 0, 1);
            applicantGrid.Children.Add(lblDob, 1, 1);

            var lblIdCaption = CreateCaptionLabel("IDENTIFICATION", 18, new Thickness(20, 20, 20, 0));
            lblIdCaption.IsVisible = false;
            lblID = CreateValueLabel(20, new Thickness(20, 1, 0, 0));
            lblID.IsVisible = false;

            lblAddress = CreateValueLabel(18, new Thickness(20, 1, 0, 0));
            lblEmail = CreateValueLabel(18, new Thickness(20, 1, 0, 0));
            lblMobile = CreateValueLabel(18, new Thickness(20, 1, 0, 0));

            lblElectricityProvider = CreateValueLabel(18, new Thickness(20, 1, 0, 0));
            lblElectricityConnectionDate = CreateValueLabel(18, new Thickness(20, 1, 0, 0));
            slElectricity = CreateUtilitySection("ELECTRICITY", lblElectricityProvider, lblElectricityConnectionDate);

            lblGasProvider = CreateValueLabel(18, new Thickness(20, 1, 0, 0));
            lblGasConnectionDate = CreateValueLabel(18, new Thickness(20, 1, 0, 0));
            slGas = CreateUtilitySection("NATURAL GAS", lblGasProvider, lblGasConnectionDate);

            lblBottledGasProvider = CreateValueLabel(18, new Thickness(20, 1, 0, 0));
            lblBottledGasConnectionDate = CreateValueLabel(18, new Thickness(20, 1, 0, 0));
            slBottledGas = CreateUtilitySection("BOTTLED GAS", lblBottledGasProvider, lblBottledGasConnectionDate);

            var bottomSpacer = new BoxView
            {
                Color = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 20
            };

            var contentLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    imgConnected,
                    lblCongratulations,
                    lblDidIt,
                    lblLookOut,
                    separator,
                    lblDetails,
                    lblApplicant,
                    applicantGrid,
                    lblIdCaption,
                    lblID,
                    CreateCaptionLabel("ADDRESS", 16, new Thickness(20, 10, 20, 0)),
                    lblAddress,
                    CreateCaptionLabel("EMAIL", 16, new Thickness(20, 10, 20, 0)),
                    lblEmail,
                    CreateCaptionLabel("MOBILE", 16, new Thickness(20, 10, 20, 0)),
                    lblMobile,
                    slElectricity,
                    slGas,
                    slBottledGas,
                    bottomSpacer
                }
            };

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Content = contentLayout
            };

            var footer = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            footer.SetDynamicResource(BoxView.ColorProperty, "SecondaryColor");

            var btnDone = new Button
            {
                Text = "Done",
                TextColor = Color.White,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            btnDone.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
            btnDone.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsLoading", converter: (IValueConverter)Application.Current.Resources["InverseBoolConverter"]));
            btnDone.SetValue(Button.BorderRadiusProperty, 0);
            btnDone.Clicked += btnDone_Clicked;

            var activityIndicator = new ActivityIndicator
            {
                Color = Color.White
            };
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var loadingLayout = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    activityIndicator,
                    new Label
                    {
                        Text = "Loading",
                        TextColor = Color.White,
                        FontSize = 16,
                        VerticalTextAlignment = TextAlignment.Center
                    }
                }
            };
            loadingLayout.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var rootGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(60) }
                }
            };
            rootGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
            rootGrid.Children.Add(scrollView, 0, 0);
            rootGrid.Children.Add(footer, 0, 1);
            rootGrid.Children.Add(btnDone, 0, 1);
            rootGrid.Children.Add(loadingLayout, 0, 1);

            Content = rootGrid;
        }

        /// <summary>
        /// The colour tracks the PrimaryColor resource, so a theme change restyles every heading,
        /// including the utility section titles.
        /// </summary>
        private static Label CreateHeadingLabel(string text)
        {
            var label = new Label
            {
                Text = text,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(20, 30, 20, 0)
            };
            label.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            return label;
        }

        /// <summary>
        /// Captions use a fixed grey and centre their text vertically, which lines them up with the
        /// values in the same applicant grid row.
        /// </summary>
        private static Label CreateCaptionLabel(string text, double fontSize, Thickness margin)
        {
            return new Label
            {
                Text = text,
                TextColor = Colors.Grey,
                FontSize = fontSize,
                Margin = margin,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        private static Label CreateValueLabel(double fontSize, Thickness margin)
        {
            return new Label
            {
                FontSize = fontSize,
                Margin = margin,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        /// <summary>
        /// Each section starts hidden and stacks, in order, the heading, provider caption, provider
        /// value, date caption and date value.
        /// </summary>
        private static StackLayout CreateUtilitySection(string title, Label providerLabel, Label connectionDateLabel)
        {
            return new StackLayout
            {
                IsVisible = false,
                Spacing = 0,
                Children =
                {
                    CreateHeadingLabel(title),
                    CreateCaptionLabel("PROVIDER", 16, new Thickness(20, 10, 20, 0)),
                    providerLabel,
                    CreateCaptionLabel("CONNECTION DATE", 16, new Thickness(20, 10, 20, 0)),
                    connectionDateLabel
                }
            };
        }
    }
}
