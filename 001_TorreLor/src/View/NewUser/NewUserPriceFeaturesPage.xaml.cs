/*
 * Lets a new user pick property features and a price range, then stores them in the user's
 * preferences and moves on to the summary page. The constructor creates the view model, builds one
 * tappable tile per feature in code and fills the two price labels. Each tile toggles its feature
 * in the view model's SelectedFeatureList, and bindings on that list switch the tile's images.
 * Both slider handlers treat slider values as indices into Globals.PriceOptions and keep the
 * minimum at least one step below the maximum. The Next button saves the choices under an
 * IsLoading guard before navigating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TorreLor.Converters;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.NewUser;
using Xamarin.Forms;

namespace TorreLor.View.NewUser
{
    public partial class NewUserPriceFeaturesPage : ContentPage
    {
        /// <summary>
        /// Shared by the tap commands, slider handlers and Next button, and also the page's
        /// BindingContext.
        /// </summary>
        NewUserPriceFeaturesPageViewModel vm;

        public NewUserPriceFeaturesPage()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            // The view model and its prices must exist before binding, and the label setters below
            // need vm prices.
            vm = new NewUserPriceFeaturesPageViewModel(this);
            vm.SetPrice();
            BindingContext = vm;

            // Controls such as slFeatureTypeList and the price labels exist only after this call,
            // so building the list and setting the labels must come after it.
            InitializeComponent();

            BuildPropertyFeatureList();
            SetMinPrice();
            SetMaxPrice();
		}

        private void BuildPropertyFeatureList()
        {
            // Clearing first means a second call does not append a duplicate set of tiles.
            slFeatureTypeList.Children.Clear();

            foreach (PropertyFeature feature in Enum.GetValues(typeof(PropertyFeature)))
            {
                // Pool is left out of the list when the API location is the UK.
                if (Globals.APILocation == APILocation.UK && feature == PropertyFeature.Pool)
                    continue;

                // Three columns: a 60-wide check image, the name taking the remaining width, and a
                // 60-wide feature icon.
                Grid grid = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 60 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 60 }
                    }
                };

                Image imgUnselected = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 26,
                    HeightRequest = 26,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "circle_grey_outline.png"
                };
                // This image and the tick below share the same cell. Each binds its visibility to
                // SelectedFeatureList with the feature as converter parameter, one through the
                // inverse converter.
                imgUnselected.SetBinding(Image.IsVisibleProperty, new Binding("SelectedFeatureList", converter: new InverseListToBoolConverter(), converterParameter: feature));
                grid.Children.Add(imgUnselected, 0, 0);

                Image imgSelected = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 26,
                    HeightRequest = 26,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "tick_circle_filled_maroon.png"
                };
                imgSelected.SetBinding(Image.IsVisibleProperty, new Binding("SelectedFeatureList", converter: new ListToBoolConverter(), converterParameter: feature));
                grid.Children.Add(imgSelected, 0, 0);

                Label lblName = new Label
                {
                    Text = feature.GetDisplayString(),
                    TextColor = Colors.DarkGrey,
                    FontSize = (double)Label.FontSizeProperty.DefaultValue,
                    VerticalTextAlignment = TextAlignment.Center
                };
                grid.Children.Add(lblName, 1, 0);

                Image imgUnselectedIcon = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 32,
                    HeightRequest = 32,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = Regex.Replace(feature.GetDisplayString(), @"\s+", "").ToLower() + "_icon_unselected.png"
                };
                imgUnselectedIcon.SetBinding(Image.IsVisibleProperty, new Binding("SelectedFeatureList", converter: new InverseListToBoolConverter(), converterParameter: feature));
                grid.Children.Add(imgUnselectedIcon, 2, 0);

                Image imgSelectedIcon = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 32,
                    HeightRequest = 32,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = Regex.Replace(feature.GetDisplayString(), @"\s+", "").ToLower() + "_icon_selected.png"
                };
                imgSelectedIcon.SetBinding(Image.IsVisibleProperty, new Binding("SelectedFeatureList", converter: new ListToBoolConverter(), converterParameter: feature));
                grid.Children.Add(imgSelectedIcon, 2, 0);

                CustomFrame frame = new CustomFrame
                {
                    BorderColor = Colors.Grey,
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    Content = grid
                };

                frame.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // The tap toggles membership: it removes the feature if present and adds
                        // it otherwise.
                        if (vm.SelectedFeatureList.Contains(feature))
                        {
                            vm.SelectedFeatureList.Remove(feature);
                        }
                        else
                        {
                            vm.SelectedFeatureList.Add(feature);
                        }

                        // Changing the list's contents does not replace the property, so the image
                        // bindings re-evaluate only after this explicit notification.
                        vm.NotifyPropertyChanged("SelectedFeatureList");
                    })
                });

                slFeatureTypeList.Children.Add(frame);
            }
        }

        void PriceRangeSlider_LowerValueChanged(object sender, EventArgs e)
        {
            // The slider value is an index into PriceOptions, and it is capped one step below the
            // current maximum's index. With the maximum at index 5 and the slider dragged to 7,
            // the cap is 4, so the minimum becomes PriceOptions[4].
            int selectedIndex = Convert.ToInt32(PriceRangeSlider.LowerValue);
            int maxPriceIndex = Array.IndexOf(Globals.PriceOptions, vm.MaxPrice) - 1;
            int newIndex = Math.Min(selectedIndex, maxPriceIndex);

            vm.MinPrice = Globals.PriceOptions[newIndex];
            SetMinPrice();

            // Posting to the main thread snaps the thumb back to the index actually chosen,
            // undoing a drag past the cap.
            Device.BeginInvokeOnMainThread(() => PriceRangeSlider.LowerValue = Array.IndexOf(Globals.PriceOptions, vm.MinPrice));
        }

        void PriceRangeSlider_UpperValueChanged(object sender, EventArgs e)
        {
            int selectedIndex = Convert.ToInt32(PriceRangeSlider.UpperValue);
            // The floor is one step above the minimum's index. With the minimum at index 2 and the
            // slider dragged to 1, newIndex becomes 3.
            int minPriceIndex = Array.IndexOf(Globals.PriceOptions, vm.MinPrice) + 1;
            int newIndex = Math.Max(selectedIndex, minPriceIndex);

            vm.MaxPrice = Globals.PriceOptions[newIndex];
            SetMaxPrice();

            Device.BeginInvokeOnMainThread(() => PriceRangeSlider.UpperValue = Array.IndexOf(Globals.PriceOptions, vm.MaxPrice));
        }

        void SetMaxPrice()
        {
            // The last price option stands for no upper limit rather than a real amount.
            if (vm.MaxPrice == Globals.PriceOptions.Last())
            {
                lblMaxPrice.Text = "No upper limit";
            }
            else
            {
                lblMaxPrice.Text = Culture.CurrencySymbol + vm.MaxPrice.ToString();
            }
        }

        void SetMinPrice()
        {
            // The first price option stands for no lower limit.
            if (vm.MinPrice == Globals.PriceOptions.First())
            {
                lblMinPrice.Text = "No lower limit";
            }
            else
            {
                lblMinPrice.Text = Culture.CurrencySymbol + vm.MinPrice.ToString();
            }
        }

        async void btnNext_Clicked(object sender, EventArgs e)
		{
            // This ignores repeat taps while a save is already in progress.
            if (vm.IsLoading)
                return;

            vm.IsLoading = true;

            try
            {
                // Save prefs
                App.User.Preferences.PropertyFeatureList = vm.SelectedFeatureList;
                App.User.Preferences.MinPrice = vm.MinPrice;
                App.User.Preferences.MaxPrice = vm.MaxPrice;

                // The save is awaited before navigating, so a failed save skips navigation, is
                // logged, and leaves the user on this page.
                await App.UserService.SaveUser();

                await NavigationService.NavigateTo(new NewUserSummaryPage(), animated: true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                // This runs on success and on failure, so the button works again after an error.
                vm.IsLoading = false;
            }
		}
	}
}
