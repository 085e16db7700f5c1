/*
 * Lets the user choose up to eight suburbs as search locations, drawing each one as a tappable
 * card in code rather than in XAML. The constructor copies the saved suburbs into the view model's
 * CurrentSuburbs, and every add, removal or property change ends in BuildSuburbList, which clears
 * and redraws the whole stack. A shared isNavigating flag stops double taps on the add and edit
 * cards until the page appears again. The Next button writes the list back into the user's
 * preferences, saves the user, and moves on to the property list or the next onboarding page.
 */
using System;
using System.Collections.Generic;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Profile;
using TorreLor.ViewModel.NewUser;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.NewUser
{
    public partial class NewUserLocationPage : ContentPage
    {
        public NewUserLocationPageViewModel vm;
        /// <summary>
        /// The add and edit taps set this before navigating, and OnAppearing clears it, so a second
        /// quick tap does nothing while a page push is underway; without that reset the page would
        /// ignore every later tap.
        /// </summary>
        bool isNavigating = false;

        public NewUserLocationPage()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            vm = new NewUserLocationPageViewModel(this);
            // A copy, so adding and removing suburbs leaves the stored preferences alone until
            // Next saves them.
            vm.CurrentSuburbs = new List<SuburbModel>(App.User.Preferences.Suburbs);
            BindingContext = vm;
            InitializeComponent();

            // Must follow InitializeComponent, because frAddSuburb and slLocations exist only
            // after it runs.
            AddGestures();
            // The list is drawn by hand, so a change of CurrentSuburbs raised by the view model
            // (UpdateCurrentSuburbs, the add page's callback) redraws it.
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.CurrentSuburbs)) BuildSuburbList(); };

            // The list is drawn here for either country the app offers.
            if (PreferencesService.Country == Country.Australia || PreferencesService.Country == Country.Scotland)
            {
                BuildSuburbList();
            }
        }

        public void OnSuburbAdded(object sender, EventArgs e)
        {
            // The sender is expected to be the updated suburb list; any other type throws
            // InvalidCastException here.
            var sub = (List<SuburbModel>)sender;

            vm.CurrentSuburbs = sub;
            BuildSuburbList();
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        private void AddGestures()
        {
            frAddSuburb.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (isNavigating)
                    {
                        return;
                    }
                    isNavigating = true;
                    // Passes the live list and BuildSuburbList itself, so the add page can refresh
                    // this page's cards when it finishes.
                    await NavigationService.NavigateTo(new AddSuburbPage(vm.CurrentSuburbs, BuildSuburbList), true);
                })
            });
        }

        /// <summary>
        /// Cap on chosen suburbs: with 7 the add frame shows, with 8 it hides, and removing one
        /// back to 7 shows it again on the redraw.
        /// </summary>
        private static int maxSuburbs = 8;
        private bool removingSuburb = false;
        private void BuildSuburbList()
        {
            // Each call rebuilds every card from scratch, so no tap handler is left pointing at a
            // removed row.
            slLocations.Children.Clear();

            frAddSuburb.IsVisible = (vm.CurrentSuburbs.Count < maxSuburbs);

            for (int i = 0; i < vm.CurrentSuburbs.Count; i++)
            {
                // A fresh local on each pass, so each card's edit and remove handlers capture
                // their own suburb and not the loop's last one.
                SuburbModel suburb = vm.CurrentSuburbs[i];

                CustomFrame customFrame = new CustomFrame
                {
                    Padding = 10,
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    BorderColor = Colors.Grey
                };

                customFrame.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                   {
                       if (isNavigating)
                       {
                           return;
                       }
                       isNavigating = true;
                       await NavigationService.NavigateTo(new EditSuburbPage(suburb, null, false, null), true);
                   })
                });

                Grid g = new Grid()
                {
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(30)
                        },
                        new RowDefinition
                        {
                            Height = new GridLength(15)
                        }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(40)
                        }
                    }
                };

                Label lblSuburb = new Label
                {
                    Text = suburb.SuburbName,
                    TextColor = Colors.DarkGrey,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center

                };
                g.Children.Add(lblSuburb, 0, 0);
                // For example, State "VIC" and Postcode "3000" give "VIC,3000" with no space,
                // while a null or empty State gives just "3000".
                string stateAndPostcode = "";
                stateAndPostcode = suburb.State != null ? suburb.State : "";
                if (stateAndPostcode.Length > 0)
                {
                    stateAndPostcode += "," + suburb.Postcode;
                }
                else
                {
                    stateAndPostcode = suburb.Postcode;
                }
                Label lblState = new Label
                {
                    Text = stateAndPostcode,
                    TextColor = Colors.DarkGrey,
                    FontSize = 10,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                g.Children.Add(lblState, 0, 1);
                Label lblRadius = new Label
                {
                    Text = "Within " + suburb.RadiusString + " radius",
                    TextColor = Colors.DarkGrey,
                    FontSize = 10,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 0, 5, 0)
                };
                // Shares the cell with lblState, and End alignment keeps the radius text at the
                // right edge while the state sits at the left.
                g.Children.Add(lblRadius, 0, 1);
                Image remove = new Image
                {
                    Source = "close_icon.png",
                    WidthRequest = 25,
                    HeightRequest = 25,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit
                };
                g.Children.Add(remove, 1, 0);
                Grid.SetRowSpan(remove, 2);

                // A transparent overlay placed in the close icon's column to take the remove tap.
                BoxView bxRemove = new BoxView();

                bxRemove.Color = Color.Transparent;
                bxRemove.VerticalOptions = LayoutOptions.FillAndExpand;
                bxRemove.HorizontalOptions = LayoutOptions.FillAndExpand;

                bxRemove.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // Blocks a nested removal while the list is being changed and redrawn.
                        if (!removingSuburb)
                        {
                            removingSuburb = true;
                            vm.CurrentSuburbs.Remove(suburb);
                            BuildSuburbList();
                            removingSuburb = false;
                        }
                    })
                });

                g.Children.Add(bxRemove, 1, 0);

                customFrame.Content = g;

                slLocations.Children.Add(customFrame);
            }
        }

        async void btnNext_Clicked(System.Object sender, System.EventArgs e)
        {
            // An empty list stops here with an alert, and nothing is saved.
            if (vm.CurrentSuburbs.Count == 0)
            {
                await DisplayAlert("Location Required!", "You must select at least one location", "Ok");
                return;
            }

            vm.IsLoading = true;

            // Stores the view model's list instance in place of the preferences' list, so SaveUser
            // persists the edited selection.
            App.User.Preferences.Suburbs = vm.CurrentSuburbs;
            await App.UserService.SaveUser();

            // Users who only changed country go back to the property list instead of continuing
            // onboarding.
            if (vm.isNotNewUserButChangedCountry)
            {
                await NavigationService.NavigateToPropertyListPage();
                vm.IsLoading = false;
                return;
            }

            await NavigationService.NavigateTo(new NewUserPriceFeaturesPage(), true);

            // The loading state clears only after the next page push completes.
            vm.IsLoading = false;
        }
    }
}
