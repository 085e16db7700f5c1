/*
 * Builds the whole page in code: a service list with a logo header, a dimming overlay, a loading
 * spinner and a hidden address dialog. All four sit in one grid, so each later child draws over
 * the earlier ones. Visibility and enabled state come from bindings to the binding context, such
 * as IsLoading, IsAddressPicker, IsManualAddress and IsDialogProcessing.
 */
using FFImageLoading.Forms;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.View
{
    public partial class MoveMeInPage : ContentPage
    {
        private ListView listView;
        /// <summary>
        /// Starts hidden and has no visibility binding, so it appears only when code sets
        /// IsVisible.
        /// </summary>
        private Frame frAddressDialog;
        private ContentView cvClose;
        private CustomFrame frPropertyList;
        private CustomPicker cpPropertyList;
        private Image imgAddressPickerArrowDown;
        private CustomFrame frAddress;
        private StackLayout slCancelManualAddress;
        private CustomEntry ceStreetNumber;
        private CustomEntry ceStreet;
        private CustomEntry ceSuburb;
        private CustomEntry ceState;
        private CustomEntry cePostcode;
        private Button btnContinue;

        private void InitializeComponent()
        {
            Title = "Move Me In";
            ControlTemplate = (ControlTemplate) Application.Current.Resources["MenuPage"];
            var inverseBoolConverter = (IValueConverter) Application.Current.Resources["InverseBoolConverter"];

            #region SERVICE LIST

            var logo = new CachedImage
            {
                Source = "mmi_logo_v2.png",
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(80, 20, 80, 0),
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            logo.SetBinding(VisualElement.HeightRequestProperty, "MmiLogoHeight");

            var headline = new Label
            {
                FontSize = 20,
                Margin = new Thickness(0, 0, 0, 20),
                HorizontalTextAlignment = TextAlignment.Center
            };
            headline.SetBinding(Label.TextProperty, "MoveMeInHeadline");
            headline.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

            var connectLabel = new Label
            {
                Text = "WHAT WOULD YOU LIKE TO CONNECT?",
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start
            };
            connectLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

            var connectSection = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Colors.LightGrey,
                Padding = new Thickness(30, 20),
                Children = {connectLabel}
            };

            var listHeader = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {logo, headline, connectSection}
            };

            var serviceTemplate = new ConnectionServiceTemplate {root = this};

            listView = new ListView
            {
                StyleId = "listView",
                HasUnevenRows = true,
                BackgroundColor = Colors.LightGrey,
                SeparatorVisibility = SeparatorVisibility.None,
                Header = listHeader,
                Footer = new BoxView
                {
                    Color = Colors.LightGrey,
                    HeightRequest = 20
                },
                ItemTemplate = new DataTemplate(serviceTemplate.LoadDataTemplate)
            };
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ConnectionServiceList");
            listView.ItemSelected += ListView_ItemSelected;

            #endregion

            #region DIMMING AND LOADING

            var dimming = new BoxView
            {
                Color = new Color(0, 0, 0, 0.6)
            };
            dimming.SetBinding(VisualElement.IsVisibleProperty, "DimmingBg");

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "SecondaryColor");
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            var loadingLayout = new StackLayout
            {
                BackgroundColor = new Color(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {loadingIndicator}
            };
            loadingLayout.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

            #endregion

            #region ADDRESS DIALOG

            cvClose = new ContentView
            {
                StyleId = "cvClose",
                Margin = new Thickness(0, 5, 2, 0),
                WidthRequest = 35,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                Content = new Image
                {
                    Source = "circle_plus_orange.png",
                    Rotation = 45,
                    WidthRequest = 25,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };

            var dialogTitle = new Label
            {
                Text = "Tell us about your new place?",
                TextColor = Colors.DarkGrey,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 5)
            };

            var dialogSeparator = new BoxView
            {
                Color = Colors.LightGrey,
                Margin = new Thickness(0, 20, 0, 0),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            cpPropertyList = new CustomPicker
            {
                StyleId = "cpPropertyList",
                ItemDisplayBinding = new Binding("Value"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            cpPropertyList.SetBinding(Picker.ItemsSourceProperty, "PropertyAddressList");
            cpPropertyList.SetValue(CustomPicker.HideBorderProperty, true);
            cpPropertyList.SelectedIndexChanged += cpPropertyList_SelectedIndexChanged;

            imgAddressPickerArrowDown = new Image
            {
                StyleId = "imgAddressPickerArrowDown",
                Source = "arrow_down_grey.png",
                WidthRequest = 20,
                HeightRequest = 11,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 0),
                InputTransparent = true
            };

            frPropertyList = new CustomFrame
            {
                StyleId = "frPropertyList",
                OutlineColor = Colors.Grey,
                HasShadow = false,
                Padding = new Thickness(10),
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Content = new Grid
                {
                    Children = {cpPropertyList, imgAddressPickerArrowDown}
                }
            };

            var addressPickerSection = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new Label
                    {
                        Text = "SELECT ADDRESS OF NEW PROPERTY",
                        TextColor = Colors.DarkGrey,
                        FontSize = 12,
                        VerticalTextAlignment = TextAlignment.End
                    },
                    frPropertyList
                }
            };
            addressPickerSection.SetBinding(VisualElement.IsVisibleProperty, "IsAddressPicker");

            var fullAddressLabel = new Label
            {
                TextColor = Colors.DarkGrey,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            fullAddressLabel.SetBinding(Label.TextProperty, "FullAddress");

            frAddress = new CustomFrame
            {
                StyleId = "frAddress",
                OutlineColor = Colors.Grey,
                HasShadow = false,
                Padding = new Thickness(10),
                Margin = new Thickness(0, 10, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Content = fullAddressLabel
            };

            var selectedAddressSection = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new Label
                    {
                        Text = "ADDRESS OF NEW PROPERTY",
                        TextColor = Colors.DarkGrey,
                        FontSize = 12,
                        VerticalTextAlignment = TextAlignment.End
                    },
                    frAddress
                }
            };
            selectedAddressSection.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAddressPicker", converter: inverseBoolConverter));

            var addressSelectionLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(10, 20, 10, 10),
                Children = {addressPickerSection, selectedAddressSection}
            };
            addressSelectionLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsManualAddress", converter: inverseBoolConverter));

            slCancelManualAddress = new StackLayout
            {
                StyleId = "slCancelManualAddress",
                Spacing = 0,
                Padding = new Thickness(10, 10, 0, 10),
                Children =
                {
                    new Image
                    {
                        Source = "circle_plus_orange.png",
                        WidthRequest = 20,
                        Aspect = Aspect.AspectFit,
                        Rotation = 45,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center
                    }
                }
            };

            var manualAddressHeader = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Label
                    {
                        Text = "ADDRESS OF NEW PROPERTY",
                        TextColor = Colors.DarkGrey,
                        FontSize = 12,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalTextAlignment = TextAlignment.End,
                        HeightRequest = 40
                    },
                    slCancelManualAddress
                }
            };

            CustomEntry CreateAddressEntry(string styleId, string placeholder)
            {
                var entry = new CustomEntry
                {
                    StyleId = styleId,
                    Placeholder = placeholder,
                    FontSize = 14,
                    TextColor = Colors.DarkGrey,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                entry.SetValue(CustomEntry.HideBorderProperty, true);
                entry.Focused += ManualAddressEntry_Focused;
                entry.Unfocused += ManualAddressEntry_Unfocused;
                return entry;
            }

            CustomFrame CreateAddressFrame(CustomEntry entry, int row, int column, int columnSpan)
            {
                var frame = new CustomFrame
                {
                    OutlineColor = Colors.Grey,
                    HasShadow = false,
                    Padding = new Thickness(10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Margin = new Thickness(0, 5, 0, 0),
                    Content = entry
                };
                Grid.SetRow(frame, row);
                Grid.SetColumn(frame, column);
                if (columnSpan > 1)
                    Grid.SetColumnSpan(frame, columnSpan);
                return frame;
            }

            ceStreetNumber = CreateAddressEntry("ceStreetNumber", "#");

            ceStreet = CreateAddressEntry("ceStreet", "Street");
            ceStreet.TextChanged += CustomEntry_CapitaliseText;

            ceSuburb = CreateAddressEntry("ceSuburb", "Suburb");
            ceSuburb.TextChanged += CustomEntry_CapitaliseText;

            ceState = CreateAddressEntry("ceState", "State");
            ceState.TextChanged += CustomEntry_CapitaliseText;

            cePostcode = CreateAddressEntry("cePostcode", "Postcode");
            cePostcode.Keyboard = Keyboard.Numeric;

            var manualAddressGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star}
                },
                Children =
                {
                    CreateAddressFrame(ceStreetNumber, 0, 0, 1),
                    CreateAddressFrame(ceStreet, 0, 1, 2),
                    CreateAddressFrame(ceSuburb, 1, 0, 3),
                    CreateAddressFrame(ceState, 2, 0, 2),
                    CreateAddressFrame(cePostcode, 2, 2, 1)
                }
            };

            var manualAddressLayout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(10, 0, 10, 10),
                Children = {manualAddressHeader, manualAddressGrid}
            };
            manualAddressLayout.SetBinding(VisualElement.IsVisibleProperty, "IsManualAddress");

            btnContinue = new Button
            {
                StyleId = "btnContinue",
                Text = "Continue",
                TextColor = Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            btnContinue.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
            btnContinue.Clicked += btnContinue_Clicked;
            btnContinue.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsDialogProcessing", converter: inverseBoolConverter));

            var processingIndicator = new ActivityIndicator
            {
                Color = Color.White,
                Scale = 0.8
            };
            processingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsDialogProcessing");
            processingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsDialogProcessing");

            var processingLayout = new StackLayout
            {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    processingIndicator,
                    new Label
                    {
                        Text = "Processing",
                        TextColor = Color.White,
                        FontSize = 16,
                        VerticalTextAlignment = TextAlignment.Center
                    }
                }
            };
            processingLayout.SetBinding(VisualElement.IsVisibleProperty, "IsDialogProcessing");

            var continueGrid = new Grid
            {
                MinimumHeightRequest = 40,
                Margin = new Thickness(0, 20, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {btnContinue, processingLayout}
            };

            frAddressDialog = new Frame
            {
                StyleId = "frAddressDialog",
                BackgroundColor = Color.White,
                OutlineColor = Colors.DarkGrey,
                Padding = new Thickness(10),
                Margin = new Thickness(20, 0),
                HasShadow = false,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsClippedToBounds = true,
                Content = new StackLayout
                {
                    Spacing = 0,
                    Children =
                    {
                        cvClose,
                        dialogTitle,
                        dialogSeparator,
                        addressSelectionLayout,
                        manualAddressLayout,
                        continueGrid
                    }
                }
            };

            #endregion

            Content = new Grid
            {
                Children = {listView, dimming, loadingLayout, frAddressDialog}
            };
        }

        /// <summary>
        /// Builds one row of the service list: the service's icon and its description.
        /// </summary>
        private class ConnectionServiceTemplate
        {
            internal MoveMeInPage root;

            /// <summary>
            /// Called by the DataTemplate for each item, so every row gets fresh controls whose
            /// bindings resolve against that MMIConnectionService.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var icon = new CachedImage
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true
                };
                icon.SetBinding(CachedImage.SourceProperty, nameof(MMIConnectionService.IconURL));

                var description = new Label
                {
                    TextColor = Colors.DarkGrey,
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                description.SetBinding(Label.TextProperty, nameof(MMIConnectionService.Description));

                // The top margin of 1 lets the list's grey background show as a thin line, because
                // separators are turned off.
                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 20,
                        Padding = new Thickness(30, 10),
                        Margin = new Thickness(0, 1, 0, 0),
                        BackgroundColor = Color.White,
                        Children = {icon, description}
                    }
                };
            }
        }
    }
}
