/*
 * Shows the user's enquiries in a Xamarin.Forms ListView. Each cell is built in code from an
 * active or an inactive template, and there are search, filter, remove and booking-popup actions.
 * The view model `vm` holds the full list and the filtered list. After every change to either list
 * the ListView header is rebuilt by hand, because the header does not follow the binding source.
 * The `isNavigating` flag is shared by the filter and property-page navigations: each sets it, and
 * only `OnAppearing` clears it, so the host page must call `OnAppearing` when it reappears. The
 * template selector is registered as an application resource before `InitializeComponent`, and the
 * view-model commands are assigned before any cell is created.
 */
using System;
using System.Threading.Tasks;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Selectors;
using TorreLor.Services;
using TorreLor.View.ContentViews.PropertyActivity;
using TorreLor.View.Inspections;
using TorreLor.View.Property;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    public partial class EnquiryListView : ContentView
    {
        /// <summary>
        /// Created in the constructor and also used as the BindingContext, so XAML bindings and
        /// code-behind share one view-model instance.
        /// </summary>
        private EnquiryListViewViewModel vm;
        /// <summary>
        /// Raised after the embedded booking view closes, whether it was dismissed or a booking was
        /// processed.
        /// </summary>
        public event EventHandler DialogClosed;

        /// <summary>
        /// Forwards the booking view's own OnDimmingMenu event to whoever hosts this view.
        /// </summary>
        public event EventHandler OnDimmingMenu;
        // Needed because the Tapped event occurs twice when clicked and cannot open multiple PropertyPages.
        private bool isNavigating;

        public EnquiryListView()
        {
            // The view model must exist before PopulateTemplateSelector, because the template
            // lambdas capture `vm` to reach its commands.
            vm = new EnquiryListViewViewModel();
            BindingContext = vm;
            PopulateTemplateSelector();
            InitializeComponent();
            // Reloads the list, rebuilds the header, then calls EndRefresh so the ListView's
            // refreshing state ends only after the new data is shown.
            vm.RefreshEnquiriesCommand = new Command(async () =>
            {
                await vm.GetEnquiries(true);
                BuildListViewHeaderFooter();
                EnquiriesListView.EndRefresh();
            });
            
            // Removes the enquiry from the local list and refilters before awaiting the service
            // call, so the row and header update immediately rather than after the unsubscribe
            // completes.
            vm.UnsubEnquiryCommand = new Command<EnquiryData>(async eData =>
            {
                vm.EnquiryList.Remove(eData);
                vm.FilterEnquiries();
                BuildListViewHeaderFooter();
                await App.EnquiryService.UnsubscribeEnquiry(eData);
            });

            AddGestures();
            AddBookingEvents();
            PopulateEnquiryList();
        }

        /// <summary>
        /// Clears the navigation guard. Until this is called, taps on the filter control and on
        /// list items are ignored.
        /// </summary>
        public void OnAppearing()
        {
            isNavigating = false;
        }

        public void CloseBookingPopUp()
        {
            cvBookingView.CloseBookingPopUp();
        }



        /// <summary>
        /// Tapping the filter control opens the filter page; LoadFilter's guard drops repeat taps.
        /// </summary>
        private void AddGestures()
        {

            // Filter by toggle.
            slFilter.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await LoadFilter();
                })
            });
        }

        private void AddBookingEvents()
        {
            // Hides the popup and notifies the host when the user dismisses the booking dialog.
            cvBookingView.DialogClosed += (sender, e) =>
            {
                cvBookingView.IsVisible = false;
                DialogClosed?.Invoke(this, null);
            };

            // After a booking completes, the list is reloaded with the loading indicator shown, so
            // status changes appear before the popup is hidden and the host is told the dialog
            // closed.
            cvBookingView.OnBookingProcessed += async (sender, e) =>
            {
                vm.IsLoading = true;
                await vm.GetEnquiries(false);
                BuildListViewHeaderFooter();
                vm.IsLoading = false;
                cvBookingView.IsVisible = false;

                DialogClosed?.Invoke(this, null);
            };

            cvBookingView.OnDimmingMenu += (sender, e) =>
            {
                OnDimmingMenu?.Invoke(this, null);
            };

        }

        /// <summary>
        /// Builds both cell templates. Only active cells get the Remove action, the booking hook
        /// and the tap-to-open gesture, so inactive enquiries can only be viewed here.
        /// </summary>
        private void PopulateTemplateSelector()
        {
            var enquiryTemplateSelector = new EnquiryTemplateSelector
            {
                EnquiryTemplate = new DataTemplate(() =>
                {
                    // The template body runs each time the ListView creates a cell, which is after
                    // the constructor has assigned UnsubEnquiryCommand, so the menu item gets the
                    // real command.
                    ViewCell viewCell = new ViewCell();

                    // Creates remove option for ListView item with Android support.
                    // iOS shows remove option depending on enabling editing and IsDestructive.
                    var removeMenuItem = new MenuItem()
                    {
                        Text = "Remove",
                        Command = vm.UnsubEnquiryCommand
                    };
                    // Binding to "." passes the cell's own EnquiryData to UnsubEnquiryCommand as
                    // its parameter.
                    removeMenuItem.SetBinding(MenuItem.CommandParameterProperty, ".");
                    removeMenuItem.IsDestructive = true;
                    viewCell.ContextActions.Add(removeMenuItem);

                    var layout = new StackLayout()
                    {
                        BackgroundColor = Color.White,
                        Spacing = 0
                    };

                    var topLine = new BoxView
                    {
                        Color = Colors.LightMediumGrey,
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    layout.Children.Add(topLine);

                    var activityView = new ROLEventActivityView() { };
                    // The paths reach into the EnquiryData item, drawing dates and status from
                    // EnqDetail and InspDetail and the property from PropDetail.
                    activityView.SetBinding(ROLEventActivityView.DateAddedUTCProperty, "EnqDetail.EnquiryDateUTC");
                    activityView.SetBinding(ROLEventActivityView.EventDateProperty, "InspDetail.StartDayTime");
                    activityView.SetBinding(ROLEventActivityView.StatusIDProperty, "EnqDetail.InspectionStatusID");
                    activityView.SetBinding(ROLEventActivityView.StatusNameProperty, "EnqDetail.ShortInspectionStatus");
                    activityView.SetBinding(ROLEventActivityView.PropertyProperty, "PropDetail");
                    activityView.Padding = new Thickness(35, 0);

                    // The activity view sends the property as the sender; it is handed to the
                    // shared booking view, which is then shown.
                    activityView.ShowBookingView += (sender, e) =>
                    {
                        PropertyModel prop = (PropertyModel)sender;
                        cvBookingView.Property = prop;
                        cvBookingView.IsVisible = true;
                        cvBookingView.ShowBookingPopUp();
                    };

                    layout.Children.Add(activityView);

                    topLine = new BoxView
                    {
                        Color = Colors.LightMediumGrey,
                        HeightRequest = 1,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    layout.Children.Add(topLine);

                    // A 10-unit grey strip below each card's bottom border separates one enquiry
                    // from the next.
                    BoxView bottomLine = new BoxView
                    {
                        Color = Colors.LightGrey,
                        HeightRequest = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    layout.Children.Add(bottomLine);


                    // Allows user to select the property page for that enquiry's property.
                    layout.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command((o) =>
                        {
                            // `o` is the ViewCell given as CommandParameter. Setting SelectedItem
                            // to its item raises ItemSelected, which performs the actual
                            // navigation.
                            if (o != null)
                            { 
                                EnquiryData data = (EnquiryData)((ViewCell)o).BindingContext;

                                EnquiriesListView.SelectedItem = data;
                            }
                        }),
                        CommandParameter = viewCell
                    });

                    viewCell.View = layout;

                    return viewCell;
                })
            };

            // This template has no context action and no tap gesture.
            enquiryTemplateSelector.InactiveEnquiryTemplate = new DataTemplate(() =>
            {
                ViewCell viewCell = new ViewCell();
                
                var layout = new StackLayout()
                {
                    BackgroundColor = Colors.VeryLightGrey,
                    Spacing = 0
                };

                var topLine = new BoxView
                {
                    Color = Colors.LightMediumGrey,
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                layout.Children.Add(topLine);

                var activityView = new InactiveEnquiryActivityView() { };
                // The status is suffixed with the format, so a ShortInspectionStatus of "X" is
                // shown as "X (Inactive)".
                activityView.SetBinding(InactiveEnquiryActivityView.StatusNameProperty, "EnqDetail.ShortInspectionStatus", stringFormat: "{0} (Inactive)");
                activityView.SetBinding(InactiveEnquiryActivityView.PropertyProperty, "PropDetail");
                activityView.Padding = new Thickness(35, 0);

                layout.Children.Add(activityView);

                topLine = new BoxView
                {
                    Color = Colors.LightMediumGrey,
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                layout.Children.Add(topLine);

                BoxView bottomLine = new BoxView
                {
                    Color = Colors.LightGrey,
                    HeightRequest = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                layout.Children.Add(bottomLine);

                viewCell.View = layout;

                return viewCell;
            });

            // Sets the TemplateSelector resource in XAML to this DataTemplateSelector.
            Application.Current.Resources["EnquiryTemplateSelector"] = enquiryTemplateSelector;
        }

        /// <summary>
        /// Populates the listview with your requests.
        /// </summary>
        private async void PopulateEnquiryList()
        {
            // ContinueWith runs whether GetEnquiries succeeds or faults, so the loading indicator
            // is cleared either way. It is scheduled on the default task scheduler, which is why
            // the header assignment is marshalled to the main thread.
            vm.IsLoading = true;

            await vm.GetEnquiries(false).ContinueWith(e =>
            {
                    // Since ListView Header doesn't get wired to updates in the binding Source,
                    // we need to build these up manually.
                    BuildListViewHeaderFooter();
                    vm.IsLoading = false;
            });
        }

        /// <summary>
        /// Loads the enquiry filter page.
        /// </summary>
        private async Task LoadFilter()
        {
            // Drops the call when another navigation is in flight. The flag stays set until
            // OnAppearing clears it.
            if (isNavigating) { return; }
            isNavigating = true;

            // Makes sure the filter page is always given a non-null model to edit.
            if (vm.Filter == null)
            {
                vm.Filter = new EnquiryFilterModel();
            }

            // The filter page calls this command with the chosen filter, or with null to go back
            // without change. In both cases the page is popped, but only a non-null filter is
            // applied and the list refiltered.
            var applyChanges = new Command<EnquiryFilterModel>(async filter =>
            {
                if (filter != null)
                {
                    vm.Filter = filter;
                    vm.FilterEnquiries();
                    BuildListViewHeaderFooter();
                }
                await NavigationService.NavigateBack(true);
            });

            await NavigationService.NavigateTo(new EnquiryFilterPage(vm.Filter, applyChanges), true);
        }

        /// <summary>
        /// Manually builds a stacklayout with filter text box, etc. (since header or footer aren't wired to the Source changes...)
        /// </summary>
        private void BuildListViewHeaderFooter()
        {
            // Picks one of three headers. If there are no enquiries, a "no requests" card is
            // shown. If enquiries exist but none pass search and filters, a "no matching" card is
            // shown. Otherwise the header is null, which removes any earlier card. When `vm` or a
            // list is null, `null == 0` is false, so the header is also cleared.
            object headerObject = null;

            // No enquiries exist at all
            if (vm?.EnquiryList?.Count == 0)
            {
                var headerAddedLayout = new StackLayout() { Spacing = 0, BackgroundColor = Color.White };

                var bottomHeaderLine = new BoxView
                {
                    Color = Colors.LightMediumGrey,
                    HeightRequest = 1
                };
                headerAddedLayout.Children.Add(bottomHeaderLine);

                headerAddedLayout.Children.Add(new Label { Text = $"You have no requests lodged.", TextColor = Colors.Grey, FontSize = 16, HorizontalTextAlignment = TextAlignment.Center, Margin = 20 });
                var topLine = new BoxView
                {
                    Color = Colors.LightMediumGrey,
                    HeightRequest = 1
                };
                headerAddedLayout.Children.Add(topLine);
                var bottomLine = new BoxView
                {
                    Color = Colors.LightGrey,
                    HeightRequest = 10
                };
                headerAddedLayout.Children.Add(bottomLine);

                headerObject = headerAddedLayout;
            }
            else if (vm?.FilteredEnquiryList?.Count == 0)
            {
                // For example, with 5 enquiries and 0 after filtering, this card shows "(Total
                // Request Count: 5)" and a button.
                var headerAddedLayout = new StackLayout() { Spacing = 0, BackgroundColor = Color.White };
                var bottomHeaderLine = new BoxView
                {
                    Color = Colors.LightMediumGrey,
                    HeightRequest = 1
                };
                headerAddedLayout.Children.Add(bottomHeaderLine);

                headerAddedLayout.Children.Add(new Label { Text = $"No matching requests.", TextColor = Colors.Grey, FontSize = 16, Margin = new Thickness(0,20), HorizontalTextAlignment = TextAlignment.Center });
                headerAddedLayout.Children.Add(new Label
                {
                    Text = $"Some requests may be hidden due to your address search and/or filters",
                    TextColor = Colors.Grey,
                    FontSize = 16,
                    Margin = new Thickness(20,0),
                    HorizontalTextAlignment = TextAlignment.Center
                });
                headerAddedLayout.Children.Add(new Label
                {
                    Text = $"(Total Request Count: {vm.EnquiryList.Count})",
                    TextColor = Colors.Grey,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center
                });

                var filterAddedBox = new CustomFrame()
                {
                    Margin = new Thickness(0, 20),
                    HasShadow = false,
                    Padding = new Thickness(20, 10),
                    BorderColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor"),
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center

                };

                // Filter by toggle.
                filterAddedBox.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async() =>
                    {
                        
                        // The button's action depends on the search text. With no text it opens
                        // the filter page; otherwise it clears the search and rebuilds. If filters
                        // still hide everything after that, the rebuilt card offers "Update
                        // Filters".
                        if (string.IsNullOrEmpty(vm.FilterText))
                        {
                            await LoadFilter();
                        }
                        else
                        {
                            vm.FilterText = "";
                            vm.FilterEnquiries();
                            BuildListViewHeaderFooter();
                        }
                    })
                });

                // The label must follow the same FilterText test as the tap handler so the text
                // matches what the tap does.
                var filterTextLabel = new Label()
                {
                    Text = string.IsNullOrEmpty(vm.FilterText) ? "Update Filters" : "Clear Search",
                    TextColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor"),
                    FontSize = 16
                };

                filterAddedBox.Content = filterTextLabel;

                headerAddedLayout.Children.Add(filterAddedBox);
                var topLine = new BoxView
                {
                    Color = Colors.LightMediumGrey,
                    HeightRequest = 1
                };
                headerAddedLayout.Children.Add(topLine);
                var bottomLine = new BoxView
                {
                    Color = Colors.LightGrey,
                    HeightRequest = 10
                };
                headerAddedLayout.Children.Add(bottomLine);

                headerObject = headerAddedLayout;

            }

            // Callers can run off the UI thread, such as the ContinueWith continuation, so the
            // Header is only set on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                EnquiriesListView.Header = headerObject;
            });
        }

        /// <summary>
        /// Handles both OnPropertyUpdated and OnBookingProcessed from a PropertyPage, so changes
        /// made there show up in this list.
        /// </summary>
        protected async void PropertyPage_OnPropertyUpdated(object sender, EventArgs e)
        {
            await vm.GetEnquiries(false);

            // Since ListView Header doesn't get wired to updates in the binding Source,
            // we need to build these up manually.
            BuildListViewHeaderFooter();
        }

        /// <summary>
        /// Search text changes refilter the list and rebuild the header, since the header may need
        /// to switch between the empty cases.
        /// </summary>
        private void EnquirySearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            vm.FilterEnquiries();
            BuildListViewHeaderFooter();
        }

        private async void EnquiriesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem to null below raises this event again, and the null check
            // ignores that. The guard also drops the second Tapped event that one click produces.
            if (e.SelectedItem == null || isNavigating) return;
            isNavigating = true;

            EnquiryData data = (EnquiryData)e.SelectedItem;
            // The page gets the property, enquiry and inspection parts of the selected item. Both
            // of its change events are wired to reload this list.
            PropertyPage page = new PropertyPage(data.PropDetail, data.EnqDetail, data.InspDetail);
            page.OnPropertyUpdated += PropertyPage_OnPropertyUpdated;
            page.OnBookingProcessed += PropertyPage_OnPropertyUpdated;

            await NavigationService.NavigateTo(page, true);

            // Clears the selection so that tapping the same enquiry again raises ItemSelected.
            EnquiriesListView.SelectedItem = null;
        }
    }
}
