/*
 * Drives an address-entry page. Typing in the search box fetches place predictions into a list,
 * and choosing one fetches place details and splits them into street number, street, suburb, state
 * and postcode entries. The same entries can also be typed by hand or filled by a
 * "SelectedAddress" message. Each of these paths rebuilds the search text from the five entries,
 * shows the address dialog and enables the continue button. Continue turns the fields and the
 * chosen property type into JSON, base64-encodes it and sends it as a query parameter to a web
 * authentication call. AppSettings.Current.manualAddress records whether the current address was
 * entered by hand.
 */
using System;
using FFImageLoading.Forms;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DataTemplate = Xamarin.Forms.DataTemplate;
using ListView = Xamarin.Forms.ListView;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveMeInPage : ContentPage
    {
        private readonly IPlacesService _placesService;
        private readonly IAnalytics _analytics;

        public MoveMeInPage()
        {
            InitializeComponent();
            _analytics = DependencyService.Get<IAnalytics>();

            #region Initialise Address Lookup

            _placesService = ServiceResolver.Resolve<IPlacesService>();

            // Every "SelectedAddress" message, including the one cePostcode_Completed sends, goes
            // to SelectedAddress, which fills the entries from the message.
            MessagingCenter.Subscribe<MyAddressModel>(this, "SelectedAddress", SelectedAddress);
            MessagingCenter.Subscribe<object>(this, "CancelManualAddress", CancelManualAddress);

            this.cvClose.Resources["CloseIcon"] =
                DataService.GenerateImageFontSource(IconFont.Close, 24, Colors.Black);

            #endregion

            // Continue starts hidden and disabled. SelectedAddress or the picker handler makes it
            // visible, and it is enabled only once an address has been filled in.
            this.btnContinue.IsVisible = false;
            this.btnContinue.IsEnabled = false;
            this.btnContinue.NotifyEnabled();

            // Both setups attach handlers to named controls, so they must run after
            // InitializeComponent.
            this.GoogleSearchBoxSetup();
            this.PropertyPickerSetup();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _analytics.TrackPageActivity(this);
        }

        private void GoogleSearchBoxSetup()
        {
            this.ceSearchAddress.TextChanged += async (sender, e) =>
            {
                // Only text longer than three characters queries the service: "12 M" (four
                // characters) fetches predictions, while "12 " or whitespace hides the list. If
                // the call fails, the error is tracked and the list stays visible with its
                // previous items.
                if (!string.IsNullOrWhiteSpace(e.NewTextValue) && e.NewTextValue.Length > 3)
                {
                    this.listView.IsVisible = true;
                    try
                    {
                        ((ListView)this.listView).ItemsSource =
                            (await this._placesService.GetPredictionsAsync(e.NewTextValue)).Predictions;
                    }
                    catch (Exception ex)
                    {
                        _analytics.TrackError(ex);
                    }
                }
                else
                {
                    this.listView.IsVisible = false;
                }
            };

            // Each row has a 60-unit column and a star column. The address label spans both
            // columns (column 0 to 2), and the icon sits over the left column. The bindings read
            // Description and IconURL from each prediction.
            this.listView.ItemTemplate = new DataTemplate(() =>
            {
                Color outlineColor = Colors.LightGrey;

                StackLayout stackLayout = new StackLayout { Spacing = 0, BackgroundColor = outlineColor, InputTransparent = true, Margin = new Thickness(30, 0) };

                Frame frame = new Frame { Padding = new Thickness(0), Margin = new Thickness(0, 0, 0, 10), BackgroundColor = Color.White, CornerRadius = 8, HasShadow = false, HorizontalOptions = LayoutOptions.FillAndExpand };
                frame.SetDynamicResource(Frame.OutlineColorProperty, "SecondaryColor");

                Grid grid = new Grid { RowSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("60") });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1*") });

                Label lblAddress = new Label { TextColor = Colors.DarkGrey, FontSize = 16, HeightRequest = 50, Margin = new Thickness(0, 2), VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                lblAddress.SetBinding(Label.TextProperty, "Description");
                grid.Children.Add(lblAddress, 0, 2, 0, 1);

                CachedImage image = new CachedImage { Margin = new Thickness(5), Aspect = Aspect.AspectFit, CacheDuration = TimeSpan.FromDays(10), DownsampleToViewSize = true, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand};
                image.SetBinding(CachedImage.SourceProperty, "IconURL");

                grid.Children.Add(image, 0, 0);

                frame.Content = grid;
                stackLayout.Children.Add(frame);

                return new ViewCell { View = stackLayout };
            });


            this.listView.ItemSelected += async (sender, args) =>
            {
                // Any selection that is not an AddressPrediction returns at once, including a null
                // selection.
                if (!(args.SelectedItem is AddressPrediction addressPrediction))
                {
                    return;
                }

                PlaceDetail placeDetail;
                try
                {
                    placeDetail = await this._placesService.GetPlaceDetailsAsync(addressPrediction.PlaceId);
                }
                catch (Exception ex)
                {
                    _analytics.TrackError(ex);
                    return;
                }

                // All five entries are cleared first, so a part the new place lacks does not keep
                // a value from the previous address.
                this.ceStreetNumber.Text = string.Empty;
                this.ceStreet.Text = string.Empty;
                this.ceSuburb.Text = string.Empty;
                this.ceState.Text = string.Empty;
                this.cePostcode.Text = string.Empty;

                // Each component fills the field of the first type it matches, in this order. If
                // several components share a type, the last one wins. The state takes ShortName
                // and the other fields take LongName.
                foreach (AddressComponent component in placeDetail.Result.AddressComponents)
                {
                    if (component.Types.Contains("street_number"))
                    {
                        this.ceStreetNumber.Text = component.LongName;
                    }
                    else if (component.Types.Contains("route"))
                    {
                        this.ceStreet.Text = component.LongName;
                    }
                    else if (component.Types.Contains("locality"))
                    {
                        this.ceSuburb.Text = component.LongName;
                    }
                    else if (component.Types.Contains("administrative_area_level_1"))
                    {
                        this.ceState.Text = component.ShortName;
                    }
                    else if (component.Types.Contains("postal_code"))
                    {
                        this.cePostcode.Text = component.LongName;
                    }
                }

                // Turns a null street number into an empty string before it is used to build the
                // summary text.
                if (this.ceStreetNumber.Text == null)
                {
                    this.ceStreetNumber.Text = string.Empty;
                }

                // Shrinks frAddress to width 1, whereas manual entry widens it to
                // DataService.ScreenWidth. The summary reads number, space, street, comma, suburb,
                // state and postcode, for example "10 Main Road, Springfield VIC 3000". An empty
                // street number leaves a leading space.
                this.frAddress.WidthRequest = 1;
                this.ceSearchAddress.Text = this.ceStreetNumber.Text + " " + this.ceStreet.Text + ", " + this.ceSuburb.Text + " " + this.ceState.Text + " " + this.cePostcode.Text;

                this.listView.IsVisible = false;
                AppSettings.Current.manualAddress = false;
                this.frAddressDialog.IsVisible = true;
                this.slCancelManualAddress.IsVisible = false;

                this.btnContinue.IsEnabled = true;
                this.btnContinue.NotifyEnabled();
            };

            this.ceStreetNumber.Unfocused += CheckAddressChanged;
            this.ceStreet.Unfocused += CheckAddressChanged;
            this.ceSuburb.Unfocused += CheckAddressChanged;
            this.ceState.Unfocused += CheckAddressChanged;
            this.cePostcode.Unfocused += CheckAddressChanged;
        }

        private void btnEnterAddressManually_Clicked(object sender, EventArgs e)
        {
            _analytics.TrackEvent(null, "Address Search", "Postcode Manual Enter", this.cePostcode.Text);
            this.frAddressDialog.IsVisible = true;
            AppSettings.Current.manualAddress = true;
            this.frAddress.WidthRequest = DataService.ScreenWidth;
            this.slCancelManualAddress.IsVisible = true;
        }

        /// <summary>
        /// Set while CheckAddressChanged runs. If moving focus during the update raises Unfocused
        /// on an entry again, the nested call finds the flag set and does nothing.
        /// </summary>
        private bool isUpdating = false;
        private void CheckAddressChanged(object sender, EventArgs e)
        {
            // Runs only when at least one of the five entries holds non-whitespace text, so
            // leaving an all-empty form changes nothing.
            if (!isUpdating && (!string.IsNullOrWhiteSpace(ceStreetNumber.Text) || !string.IsNullOrWhiteSpace(ceStreet.Text) || !string.IsNullOrWhiteSpace(ceSuburb.Text) || !string.IsNullOrWhiteSpace(ceState.Text) || !string.IsNullOrWhiteSpace(cePostcode.Text)))
            {
                isUpdating = true;
                if (ceStreetNumber.Text == null)
                {
                    ceStreetNumber.Text = string.Empty;
                }

                this.frAddress.WidthRequest = 1;
                this.ceSearchAddress.Text = ceStreetNumber.Text + " " + ceStreet.Text + ", " + ceSuburb.Text + " " + ceState.Text + " " + cePostcode.Text;
                this.listView.IsVisible = false;

                // Sends focus back to the street-number entry after the summary is rebuilt.
                this.ceStreetNumber.Focus();
                this.btnContinue.IsEnabled = true;
                this.btnContinue.NotifyEnabled();
                this.frAddressDialog.IsVisible = true;
                this.slCancelManualAddress.IsVisible = false;

                isUpdating = false;
            }
        }


        private void cePostcode_Completed(object sender, EventArgs e)
        {
            _analytics.TrackEvent(null, "Address Search", "Postcode", this.ceSearchAddress.Text);
            // Sends the typed fields, marked manual, under "SelectedAddress", which this page's
            // own subscription handles in SelectedAddress.
            MessagingCenter.Send(new MyAddressModel { StreetNumber = this.ceStreetNumber.Text, Street = this.ceStreet.Text, Suburb = this.ceSuburb.Text, State = this.ceState.Text, Postcode = this.cePostcode.Text, IsManual = true }, "SelectedAddress");
            this.cePostcode.Unfocus();
        }

        async void btnContinue_Clicked(System.Object sender, System.EventArgs e)
        {
            // The button is disabled and the app is marked busy before the await, so a second tap
            // cannot start another request. The finally block restores both whether the call
            // returns or throws.
            this.btnContinue.IsEnabled = false;
            ((App)App.Current).IsBusy = true;
            // PropertyType holds the picker index as text, so "Unit" gives "1". Reading Items at
            // SelectedIndex needs an index of 0 or more, and the picker handler hides continue
            // when the index is negative.
            MyAddressModel myAddress = new MyAddressModel
            {
                StreetNumber = this.ceStreetNumber.Text,
                Street = this.ceStreet.Text,
                Suburb = this.ceSuburb.Text,
                State = this.ceState.Text,
                Postcode = this.cePostcode.Text,
                PropertyType = this.cpPropertyList.SelectedIndex.ToString(),
                PropertyDesc = this.cpPropertyList.Items[this.cpPropertyList.SelectedIndex]
            };

            string json = JsonConvert.SerializeObject(myAddress);
            // Base64 output can contain '+', '/' and '=', which is why the value is passed through
            // Uri.EscapeDataString before it goes into the query string.
            string jsonEncoded = DataService.EncodeToBase64(json);
            try
            {
                await WebAuthenticator2.AuthenticateAsync(new Uri($"{Constants.AAD_B2C_AuthorityBase}userRegistration?redirect_url=torrelor://completemyregistration&info={Uri.EscapeDataString(jsonEncoded)}"), "torrelor://completemyregistration");
            }
            catch (Exception exception)
            {
                _analytics.TrackError(exception);
            }
            finally
            {
                this.btnContinue.IsEnabled = true;
                ((App)App.Current).IsBusy = false;
            }
        }

        private void SelectedAddress(MyAddressModel address)
        {
            // The manual flag follows the message: true when it comes from cePostcode_Completed.
            AppSettings.Current.manualAddress = address.IsManual;

            this.ceStreetNumber.Text = address.StreetNumber;
            this.ceStreet.Text = address.Street;
            this.ceSuburb.Text = address.Suburb;
            this.ceState.Text = address.State;
            this.cePostcode.Text = address.Postcode;

            this.frAddress.WidthRequest = 1;
            this.ceSearchAddress.Text = ceStreetNumber.Text + " " + ceStreet.Text + ", " + ceSuburb.Text + " " + ceState.Text + " " + cePostcode.Text;
            this.listView.IsVisible = false;
            this.frAddressDialog.IsVisible = true;
            // The chained assignment first makes btnContinue visible, then gives
            // slCancelManualAddress the same value, true.
            this.slCancelManualAddress.IsVisible = this.btnContinue.IsVisible = true;

            this.btnContinue.IsEnabled = true;
            this.btnContinue.NotifyEnabled();
        }

        /// <summary>
        /// Hides the dialog and clears the manual flag but leaves the text already in the five
        /// entries.
        /// </summary>
        private void CancelManualAddress(object sender)
        {
            this.frAddressDialog.IsVisible = false;
            AppSettings.Current.manualAddress = false;
            this.frAddress.WidthRequest = 1;
        }

        private void PropertyPickerSetup()
        {
            // The picker index maps House to 0, Unit to 1, Apartment to 2 and Townhouse to 3.
            // Starting at 0 means House is preselected, so btnContinue_Clicked has a valid index.
            string[] items = { "House", "Unit", "Apartment", "Townhouse" };

            this.cpPropertyList.ItemsSource = items;
            this.cpPropertyList.SelectedIndex = 0;

            this.cpPropertyList.SelectedIndexChanged += (sender, args) =>
            {
                // A negative index, meaning nothing is selected, hides continue and uses 10 units
                // of bottom padding. Any selection shows continue and uses 30. Both branches set
                // the same arrow icon.
                if (this.cpPropertyList.SelectedIndex < 0)
                {
                    this.btnContinue.IsVisible = false;
                    this.frPropertyList.Padding = new Thickness(19, 0, 19, 10);
                    this.imgAddressPickerArrowDown.Source = DataService.GenerateImageFontSource(IconFont.ChevronDown, 28, Color.Black);
                }
                else
                {
                    this.btnContinue.IsVisible = true;
                    this.frPropertyList.Padding = new Thickness(19, 0, 19, 30);
                    this.imgAddressPickerArrowDown.Source = DataService.GenerateImageFontSource(IconFont.ChevronDown, 28, Color.Black);

                }
            };
        }
    }
}
