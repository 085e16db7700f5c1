/*
 * Builds a tappable list of property features, one framed row per feature, and hands the chosen
 * set back to the caller when the user saves. The constructor wraps the incoming list in a
 * NewUserPriceFeaturesPageViewModel, binds it to the page, and then generates the rows in code.
 * Each row's tick and icon images are bound to the view model's SelectedFeatureList. A tap adds or
 * removes that row's feature and raises a change notification so the images refresh. Saving raises
 * OnConfirm with the current selection and navigates back.
 */
using TorreLor.Converters;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.NewUser;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFeaturesPage : ContentPage
    {
        /// <summary>
        /// Holds the selection state that the bindings and the tap commands share; set once in the
        /// constructor.
        /// </summary>
        NewUserPriceFeaturesPageViewModel vm;
        public EditFeaturesPage(List<PropertyFeature> featureList)
        {
            vm = new NewUserPriceFeaturesPageViewModel(featureList, this);
            BindingContext = vm;

            InitializeComponent();

            // Must run after InitializeComponent, because slFeatureTypeList is created by the
            // XAML.
            BuildPropertyFeatureList();
        }
        private void BuildPropertyFeatureList()
        {
            // Clearing first means a repeat call rebuilds the list instead of appending duplicate
            // rows.
            slFeatureTypeList.Children.Clear();

            // Casts the values 1 through 4 to PropertyFeature, giving at most four rows, or three
            // when Pool is skipped.
            for (int i = 1; i < 5; i++)
            {
                // Declared inside the loop so each row's tap command captures its own feature, not
                // the shared loop counter.
                var currentFeature = (PropertyFeature)i;

                if (Globals.APILocation == APILocation.UK && currentFeature == PropertyFeature.Pool)
                    continue;

                var featureGrid = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = 60 },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = 60 }
                    }
                };

                var unselectedCircle = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 26,
                    HeightRequest = 26,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "circle_grey_outline.png"
                };
                // The grey outline and the filled tick share cell 0,0 and bind to the same list
                // through opposite converters, with this feature as the parameter, so the visible
                // image follows whether the feature is selected.
                unselectedCircle.SetBinding(Image.IsVisibleProperty, new Binding("SelectedFeatureList", BindingMode.Default, new InverseListToBoolConverter(), currentFeature));
                featureGrid.Children.Add(unselectedCircle, 0, 0);

                var selectedCircle = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 26,
                    HeightRequest = 26,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "tick_circle_filled_maroon.png"
                };
                selectedCircle.SetBinding(Image.IsVisibleProperty, new Binding("SelectedFeatureList", BindingMode.Default, new ListToBoolConverter(), currentFeature));
                featureGrid.Children.Add(selectedCircle, 0, 0);

                featureGrid.Children.Add(new Label
                {
                    Text = Enumerations.GetDisplayString(currentFeature),
                    TextColor = Colors.DarkGrey,
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center
                }, 1, 0);

                // The file name comes from the display string with all whitespace removed and the
                // rest lowercased, so a display string such as "Sea View" becomes
                // "seaview_icon_unselected.png".
                var unselectedIcon = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 32,
                    HeightRequest = 32,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = Regex.Replace(Enumerations.GetDisplayString(currentFeature), @"\s+", "").ToLower() + "_icon_unselected.png",
                };
                unselectedIcon.SetBinding(Image.IsVisibleProperty, new Binding("SelectedFeatureList", BindingMode.Default, new InverseListToBoolConverter(), currentFeature));
                featureGrid.Children.Add(unselectedIcon, 2, 0);

                var selectedIcon = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 32,
                    HeightRequest = 32,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = Regex.Replace(Enumerations.GetDisplayString(currentFeature), @"\s+", "").ToLower() + "_icon_selected.png",
                };
                selectedIcon.SetBinding(Image.IsVisibleProperty, new Binding("SelectedFeatureList", BindingMode.Default, new ListToBoolConverter(), currentFeature));
                featureGrid.Children.Add(selectedIcon, 2, 0);

                // The tap gesture sits on the frame, so tapping anywhere on the row toggles the
                // feature.
                slFeatureTypeList.Children.Add(new CustomFrame
                {
                    BorderColor = Colors.Grey,
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    HeightRequest = 30,
                    Content = featureGrid,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(() => {
                                // Toggles membership: a selected feature is removed, and any other
                                // feature is added.
                                if (vm.SelectedFeatureList.Contains(currentFeature))
                                {
                                    vm.SelectedFeatureList.Remove(currentFeature);
                                }
                                else
                                {
                                    vm.SelectedFeatureList.Add(currentFeature);
                                }

                                // Changing the list's contents leaves the property itself
                                // unchanged, so without this call the bindings would not re-run
                                // their converters and the images would keep their old state.
                                vm.NotifyPropertyChanged(nameof(vm.SelectedFeatureList));
                            })
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Raised on save with the selected feature list as the sender and no event args.
        /// </summary>
        public event EventHandler OnConfirm;

        async void btnSave_Clicked(object sender, EventArgs e)
        {
            // IsLoading stays true until the back navigation finishes, then it is reset.
            vm.IsLoading = true;
            // Subscribers run before the page navigates back, so they get the selection while the
            // page is still open.
            OnConfirm?.Invoke(vm.SelectedFeatureList, null);
            await NavigationService.NavigateBack(true);
            vm.IsLoading = false;
        }
    }
}
