/*
 * Shows a one-row booking summary for a property, choosing among an inspection, a cancelled
 * inspection, a submitted enquiry or a booking prompt layout. Bindable Enquiry and Property values
 * are pushed into a private view model. Show either copies an existing inspection into that
 * model's BookingResponse or fetches available times from the server. BuildDisplay then rebuilds
 * the container grid on the main thread from that BookingResponse. Taps that start booking raise
 * ShowBookingView with the view model's property as sender, and the openingPage flag, cleared by
 * OnAppearing, keeps repeated taps from opening the review page or apply link twice.
 */
using TorreLor.Converters;
using TorreLor.Extensions;
using TorreLor.Helpers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Property;
using TorreLor.ViewModel.ContentViews;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SummaryBookingView : ContentView
    {
        /// <summary>
        /// Created in the constructor and never replaced; it is the binding context of
        /// gridViewContainer, so every view built below binds against it, and its BookingResponse
        /// decides which layout BuildDisplay draws.
        /// </summary>
        SummaryBookingViewViewModel vm;

        /// <summary>
        /// Guard against double navigation: set when the review page or apply link is being opened,
        /// reset by OnAppearing, and reset by OnApplyClicked after the link call returns.
        /// </summary>
        bool openingPage = false;

        /// <summary>
        /// Raised with the view model's PropertyModel as sender and null event args whenever the
        /// user asks to book or edit; subscribers must cast sender to get the property.
        /// </summary>
        public event EventHandler ShowBookingView;

        /// <summary>
        /// Defaults to null and binds two-way; OnEnquiryChanged copies the enquiry's ID and status
        /// into the view model's booking response.
        /// </summary>
        public static readonly BindableProperty EnquiryProperty = BindableProperty.Create("Enquiry", typeof(EnquiryModel), typeof(SummaryBookingView), null, BindingMode.TwoWay, null, OnEnquiryChanged);

        /// <summary>
        /// Show reads this value directly to decide whether an existing inspection can be displayed
        /// without a server call.
        /// </summary>
        public static readonly BindableProperty InspectionProperty = BindableProperty.Create("Inspection", typeof(InspectionModel), typeof(SummaryBookingView), null, BindingMode.TwoWay, null, OnInspectionChanged);

        /// <summary>
        /// OnPropertyChanged forwards each non-null value to the view model, whose Property is used
        /// by every tap handler and by BuildNoEnquiryView.
        /// </summary>
        public static readonly BindableProperty PropertyProperty = BindableProperty.Create("Property", typeof(PropertyModel), typeof(SummaryBookingView), null, BindingMode.TwoWay, null, OnPropertyChanged);

        public EnquiryModel Enquiry
        {
            get => (EnquiryModel)GetValue(EnquiryProperty);
            set => SetValue(EnquiryProperty, value);
        }
        public InspectionModel Inspection
        {
            get => (InspectionModel)GetValue(InspectionProperty);
            set => SetValue(InspectionProperty, value);
        }
        public PropertyModel Property
        {
            get => (PropertyModel)GetValue(PropertyProperty);
            set => SetValue(PropertyProperty, value);
        }

        /// <summary>
        /// Colour for the action buttons' text: orange unless the application resources hold
        /// SecondaryTextColor, which is cast to OnPlatform&lt;Color&gt; and resolved for the
        /// current platform; a resource of another type makes the cast throw. The value is looked
        /// up again on each read.
        /// </summary>
        public Color SelectTextColor
        {
            get
            {
                Color textColor = Color.Orange;
                if (Application.Current.Resources.TryGetValue("SecondaryTextColor", out object primaryColor))
                {
                    textColor = Extensions.OnPlatformExtension.On((OnPlatform<Color>)primaryColor);
                }

                return textColor;
            }
        }

        public SummaryBookingView()
        {
            vm = new SummaryBookingViewViewModel();

            InitializeComponent();
            // Only the grid gets the view model as binding context, so bindings to "Processing" in
            // the built children resolve against it while the view's own context stays whatever
            // the parent sets.
            gridViewContainer.BindingContext = vm;
        }

        /// <summary>
        /// Host pages call this when they reappear so that taps can open pages again after an
        /// earlier navigation left openingPage set.
        /// </summary>
        public void OnAppearing()
        {
            openingPage = false;
        }

        public void Show()
        {
            // Existing Inspection
            if ((Inspection != null && Inspection.ID > 0) &&
                Inspection.EnquiryInspectionStatus != InspectionStatus.CancelledInterested &&
                Inspection.EnquiryInspectionStatus != InspectionStatus.CancelledProspect)

            {
                // Reached only for an inspection with a positive ID whose status is neither of the
                // two Cancelled values checked above; these four fields are what BuildDisplay
                // needs, so no server call is made. A null Inspection, ID 0 or CancelledProspect
                // goes to LoadTimes instead.
                vm.BookingResponse.InspectionDateTimeUTC = Inspection.StartDayTimeUTC;
                vm.BookingResponse.InspectionDateTime = Inspection.StartDayTime;
                vm.BookingResponse.InspectionID = Inspection.ID;
                vm.BookingResponse.InspectionStatus = Inspection.EnquiryInspectionStatus;

                BuildDisplay();
            }
            else
                LoadTimes();
        }

        /// <summary>
        /// Lets a caller that already holds a BookingResponse replace the model's response and
        /// redraw without a server call.
        /// </summary>
        public void RebuildDisplay(BookingResponse response)
        {
            vm.BookingResponse = response;
            BuildDisplay();
        }

        private void LoadTimes()
        {
            // -1 clears any fixed height so the container sizes to its content while times load;
            // BuildDisplay later sets it to 60.
            gridViewContainer.HeightRequest = -1;

            // The server call runs off the UI thread; BuildDisplay is invoked only when
            // GetAvailableTimesFromServer returns true, so a false result leaves whatever was
            // drawn before. Exceptions inside this task are not caught here.
            Task.Run(async () =>
            {
                if (await vm.GetAvailableTimesFromServer())
                {
                    BuildDisplay();
                }
            });
        }

        private void BuildDisplay()
        {
            // Marshals to the main thread because LoadTimes calls this from a background task and
            // everything below touches UI elements.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Nothing is drawn until a BookingResponse exists, and the previous children
                    // stay in place.
                    if (vm == null || vm.BookingResponse == null)
                        return;

                    if (gridViewContainer != null)
                    {
                        // Each rebuild starts from an empty grid of height 60 with the third
                        // column collapsed; only BuildInspectionView reopens that column, for a
                        // past inspection.
                        gridViewContainer.Children?.Clear();
                        gridViewContainer.HeightRequest = 60;

                        gridViewContainer.ColumnDefinitions[2].Width = 0;
                    }

                    // True only when the response lists at least one available day; a null list
                    // gives false because the lifted comparison with null is false.
                    bool timesAvail = (vm.BookingResponse?.AvailableDays?.Count > 0);

                    // An inspection ID wins over an enquiry ID, which wins over neither. Example:
                    // InspectionID 7 with CancelledInterestedTimedOut draws the cancelled view;
                    // InspectionID 0 with EnquiryID 3 draws the enquiry view; both 0 draws the
                    // booking prompt.
                    if (vm.BookingResponse?.InspectionID > 0)
                    {
                        // Any status not listed below, including a null status, falls to the
                        // default inspection view.
                        switch (vm?.BookingResponse?.InspectionStatus)
                        {
                            case InspectionStatus.CancelledInterested:
                            case InspectionStatus.CancelledProspect:
                            case InspectionStatus.CancelledProspectAgentInit:
                            case InspectionStatus.CancelledProspectCounterInit:
                            case InspectionStatus.CancelledInterestedAgentInit:
                            case InspectionStatus.CancelledInterestedCounterInit:
                            case InspectionStatus.CancelledProspectAgentSelfInit:
                            case InspectionStatus.CancelledProspectCounterSelfInit:
                            case InspectionStatus.CancelledInterestedAgentSelfInit:
                            case InspectionStatus.CancelledInterestedCounterSelfInit:
                            case InspectionStatus.CancelledInterestedTimedOut:
                                BuildCancelledInspectionView();
                                break;

                            default:
                                BuildInspectionView();
                                break;
                        }
                    }
                    else if (vm.BookingResponse.EnquiryID > 0)
                    {
                        BuildEnquiryView(timesAvail);
                    }
                    else
                    {
                        BuildNoEnquiryView(timesAvail);
                    }
                }
                catch (Exception e)
                {
                    // Any failure while drawing is logged and swallowed, which can leave the grid
                    // partly built.
                    Logger.LogError("SummaryBookingView", "BuildDisplay", e);
                }
            });
        }

        /// <summary>
        /// Draws the title and start time in column 0, an Edit button in column 1 and, once the
        /// inspection is no longer in the future, a Review button in column 2.
        /// </summary>
        private void BuildInspectionView()
        {
            try
            {
                gridViewContainer.BackgroundColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");

                // draw stacklayout
                DateTime upperBoundForFutureInspection = DateTime.UtcNow.AddMinutes(15);
                // An inspection counts as future only if it starts more than 15 minutes from now
                // in UTC. With the clock at 10:00 UTC, a 10:20 start shows Scheduled, while a
                // 10:10 start already shows as inspected with a Review button.
                bool futureInspection = vm.BookingResponse.InspectionDateTimeUTC > upperBoundForFutureInspection; ;

                StackLayout rootStack = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                // The title's leading word comes from Culture, and the 15-minute check picks the
                // Scheduled or Property suffix.
                Label label = new Label
                {
                    Text = futureInspection ? $"{Culture.Inspection} Scheduled" : $"{Culture.Inspected} Property",
                    TextColor = Color.White,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold
                };
                rootStack.Children.Add(label);

                // Local start time formatted in the invariant culture, giving English forms such
                // as 2:05PM followed by abbreviated weekday, day and abbreviated month whatever
                // the device language.
                Label labelB = new Label
                {
                    Text = vm.BookingResponse.InspectionDateTime.ToString("h:mmtt ddd, d MMM", CultureInfo.InvariantCulture),
                    TextColor = Color.White,
                    FontSize = 16
                };
                rootStack.Children.Add(labelB);
                // Grid.Children.Add takes the column and then the row, so this fills column 0 of
                // the single row.
                gridViewContainer.Children.Add(rootStack, 0, 0);

                StackLayout rightStack = new StackLayout
                {
                    Spacing = 0,
                    BackgroundColor = Color.White,
                    WidthRequest = 70,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Center,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = new Command(async ()=>
                            {
                                try
                                {
                                    // Editing reuses the booking path: the host receives the same
                                    // ShowBookingView event as for a new booking.
                                    ShowBookingView?.Invoke(vm.Property, null);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogError("SummaryBookingView", "BuildDisplay slAction Command", e);
                                }
                            })
                        }
                    }
                };
                Label labelAction = new Label
                {
                    Text = "Edit",
                    TextColor = SelectTextColor,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                rightStack.Children.Add(labelAction);
                // Edit sits in column 1 for both future and past inspections.
                gridViewContainer.Children.Add(rightStack, 1, 0);

                if (!futureInspection)
                {
                    // Reopens the third column, collapsed by BuildDisplay, to 80 units so the
                    // 70-wide review button fits.
                    gridViewContainer.ColumnDefinitions[2].Width = 80;

                    StackLayout reviewStack = new StackLayout
                    {
                        Spacing = 0,
                        BackgroundColor = Color.White,
                        WidthRequest = 70,
                        HeightRequest = 40,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.Center,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new Command(async ()=>
                                {
                                    try
                                    {
                                        // The flag is not cleared after this navigation; it stays
                                        // set until the host calls OnAppearing, so further taps
                                        // while the review page is open are ignored.
                                        if (openingPage)
                                            return;
                                        
                                        openingPage = true;
                                        // The review page is given an empty command, so nothing in
                                        // this view reacts when the review finishes.
                                        await NavigationService.NavigateTo(new PropertyReviewPage(vm.Property, new Command(() =>
                                        {
                                        })), true);
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogError("SummaryBookingView", "BuildDisplay slReview Command", e);
                                    }

                                })
                            }
                        }
                    };
                    Label labelReview = new Label
                    {
                        Text = "Review",
                        TextColor = SelectTextColor,
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    reviewStack.Children.Add(labelReview);
                    gridViewContainer.Children.Add(reviewStack, 2, 0);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("SummaryBookingView", "BuildInspectionView", e);
            }
        }

        /// <summary>
        /// Shows only the cancelled title and the original start time; no Edit or Review actions
        /// are offered.
        /// </summary>
        private void BuildCancelledInspectionView()
        {
            try
            {
                gridViewContainer.BackgroundColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");

                // draw stacklayout
                StackLayout rootStack = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                Label label = new Label
                {
                    Text = $"{Culture.Inspection} Cancelled",
                    TextColor = Color.White,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold
                };
                rootStack.Children.Add(label);

                Label labelB = new Label
                {
                    Text = vm?.BookingResponse?.InspectionDateTime.ToString("h:mmtt ddd, d MMM", CultureInfo.InvariantCulture),
                    TextColor = Color.White,
                    FontSize = 16
                };
                rootStack.Children.Add(labelB);
                gridViewContainer.Children.Add(rootStack, 0, 0);
            }
            catch (Exception e)
            {
                Logger.LogError("SummaryBookingView", "BuildCancelledInspectionView", e);
            }
        }

        /// <summary>
        /// Shows the submitted enquiry with its status text; the Edit button is added only when the
        /// response has available days.
        /// </summary>
        private void BuildEnquiryView(bool timesAvail)
        {
            try
            {
                gridViewContainer.BackgroundColor = Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                // Padding is zeroed here and in BuildNoEnquiryView but not in the inspection
                // layouts, which keep whatever padding the XAML or an earlier build left.
                gridViewContainer.Padding = 0;

                // draw stacklayout
                StackLayout rootStack = new StackLayout
                {
                    Padding = 10,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                Label label = new Label
                {
                    Text = $"Enquiry submitted",
                    TextColor = Color.White,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold
                };
                rootStack.Children.Add(label);

                Label labelB = new Label
                {
                    Text = $"Status: {Model.Enumerations.GetDisplayString(vm.BookingResponse.InspectionStatus)}",
                    TextColor = Color.White,
                    FontSize = 16
                };
                rootStack.Children.Add(labelB);
                gridViewContainer.Children.Add(rootStack, 0, 0);

                if (timesAvail)
                {
                    StackLayout rightStack = new StackLayout
                    {
                        Spacing = 0,
                        BackgroundColor = Color.White,
                        WidthRequest = 60,
                        HeightRequest = 40,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.Center,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new Command(()=>
                                {
                                    // Raised with the same sender and arguments as the other
                                    // booking taps.
                                    ShowBookingView?.Invoke(vm.Property, null);
                                })
                            }
                        }
                    };
                    Label labelAction = new Label
                    {
                        Text = "Edit",
                        TextColor = SelectTextColor,
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    rightStack.Children.Add(labelAction);
                    gridViewContainer.Children.Add(rightStack, 1, 0);
                }
            }
            catch (Exception e)
            {
                Logger.LogError("SummaryBookingView", "BuildEnquiryView", e);
            }
        }

        /// <summary>
        /// Draws a booking prompt in a nested two-column grid plus a processing banner in the same
        /// cell; the prompt and the banner bind to Processing in opposite senses, so the banner
        /// replaces the prompt while Processing is true.
        /// </summary>
        private void BuildNoEnquiryView(bool timesAvail)
        {
            try
            {
                gridViewContainer.BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor");
                gridViewContainer.Padding = 0;

                var grid = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star) },
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                };


                //// draw button
                if (vm.Property.RestrictedAccess)
                {
                    // Restricted-access properties get a tappable stack with an icon and label
                    // instead of a plain button; both forms raise ShowBookingView.
                    var stackControl1 = new StackLayout
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 60,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                Command = new Command(()=>
                                {
                                    ShowBookingView?.Invoke(vm.Property, null);
                                })
                            }
                        }
                    };
                    stackControl1.SetBinding(VisualElement.IsVisibleProperty, new Binding("Processing", converter: new InverseBoolConverter()));

                    var stackOne = new StackLayout
                    {
                        Spacing = 10,
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    Image restrictImage = new Image() { Source = "restricted_access_icon_white.png", HeightRequest = 20, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center };
                    stackOne.Children.Add(restrictImage);

                    // Without available days the same control reads "Request times" instead of the
                    // booking text.
                    Label labelControl1 = new Label
                    {
                        Text = timesAvail ? Culture.BookInspection : "Request times",
                        TextColor = Color.White,
                        FontSize = 16,
                        VerticalTextAlignment = TextAlignment.Center,
                    };
                    stackOne.Children.Add(labelControl1);
                    stackControl1.Children.Add(stackOne);
                    grid.Children.Add(stackControl1, 0, 0);

                    // The negation of the condition guarding the apply tile below, so the book
                    // control spans both columns exactly when column 1 stays empty.
                    if (!vm.Property.ApplyWith2Apply || (int)PreferencesService.Country != 0)
                        Grid.SetColumnSpan(stackControl1, 2);
                }
                else
                {
                    Button button = new Button()
                    {
                        Text = timesAvail ? Culture.BookInspection : "Request times",
                        TextColor = Color.White,
                        FontSize = 16,
                        BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                        CornerRadius = 0,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HeightRequest = 60,
                        Margin = 5,
                    };
                    // Resolved against the inherited view-model context; the button is hidden
                    // while Processing is true.
                    button.SetBinding(VisualElement.IsVisibleProperty, new Binding("Processing", converter: new InverseBoolConverter()));
                    button.Clicked += (sender, e) =>
                        {
                            ShowBookingView?.Invoke(vm.Property, null);
                        };

                    grid.Children.Add(button, 0, 0);

                    if (!vm.Property.ApplyWith2Apply || (int)PreferencesService.Country != 0)
                        Grid.SetColumnSpan(button, 2);
                }

                // The apply tile needs both the property flag and Country equal to 0;
                // ApplyWith2Apply true with Country 1 keeps the single full-width book control.
                if (vm.Property.ApplyWith2Apply && (int)PreferencesService.Country == 0)
                {
                    // The tile's layout comes from ApplyButtonHelper; only the tap handler is
                    // attached here.
                    Grid stackApply = ApplyButtonHelper.BuildApplyGrid();
                    stackApply.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            OnApplyClicked();
                        })
                    });

                    grid.Children.Add(stackApply, 1, 0);
                }

                gridViewContainer.Children.Add(grid, 0, 0);
                // The nested grid spans both outer columns, so the outer container's column widths
                // do not split the prompt.
                Grid.SetColumnSpan(grid, 2);

                //// draw processing
                StackLayout controlOne = new StackLayout
                {
                    Spacing = 0,
                    BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                };
                // The banner is visible only while Processing is true, and the indicator both runs
                // and shows only then.
                controlOne.SetBinding(VisualElement.IsVisibleProperty, "Processing");

                var stackOneProcessing = new StackLayout
                {
                    Spacing = 10,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                ActivityIndicator indicator = new ActivityIndicator() { Color = Color.White, VerticalOptions = LayoutOptions.Center };
                indicator.SetBinding(ActivityIndicator.IsRunningProperty, "Processing");
                indicator.SetBinding(VisualElement.IsVisibleProperty, "Processing");
                stackOneProcessing.Children.Add(indicator);

                Label label = new Label
                {
                    Text = "Processing",
                    TextColor = Color.White,
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                };
                stackOneProcessing.Children.Add(label);
                controlOne.Children.Add(stackOneProcessing);
                // Added after the prompt grid, so it is drawn on top of it in the same cell.
                gridViewContainer.Children.Add(controlOne, 0, 0);
                Grid.SetColumnSpan(controlOne, 2);
            }
            catch (Exception e)
            {
                Logger.LogError("SummaryBookingView", "BuildNoEnquiryView", e);
            }

        }

        /// <summary>
        /// async void because a tap command calls it and nothing awaits it, so exceptions are
        /// logged here. If the link call throws, openingPage stays set until OnAppearing.
        /// </summary>
        private async void OnApplyClicked()
        {
            try
            {
                if (openingPage)
                    return;

                openingPage = true;

                // The flag is cleared only after this call completes, so taps during it are
                // ignored.
                await TwoApplyService.OpenTwoApplyCustomLink(vm.Property.ID);

                openingPage = false;
            }
            catch (Exception e)
            {
                Logger.LogError("SummaryBookingView", "OnApplyClicked", e);
            }
        }

        /// <summary>
        /// Null enquiries are ignored, so clearing Enquiry keeps the previous ID and status in the
        /// response. The values go straight into vm.BookingResponse, so a null response throws and
        /// is logged. No redraw happens; Show or RebuildDisplay must be called afterwards.
        /// </summary>
        private static void OnEnquiryChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (newValue != null)
                {
                    var booking = bindable as SummaryBookingView;
                    var enquiry = (EnquiryModel)newValue;

                    booking.vm.BookingResponse.EnquiryID = enquiry.ID;
                    booking.vm.BookingResponse.InspectionStatus = enquiry.InspectionStatusID;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("SummaryBookingView", "OnEnquiryChanged", e);
            }
        }

        private static void OnInspectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (newValue != null)
                {
                    var SummaryBookingView = bindable as SummaryBookingView;
                    var Inspection = (InspectionModel)newValue;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("SummaryBookingView", "OnInspectionChanged", e);
            }
        }

        /// <summary>
        /// A null value leaves the view model's previous property in place, and the change triggers
        /// no redraw.
        /// </summary>
        private static void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (newValue != null)
                {
                    var SummaryBookingView = bindable as SummaryBookingView;
                    SummaryBookingView.vm.Property = (PropertyModel)newValue;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("SummaryBookingView", "OnPropertyChanged", e);
            }
        }
    }
}
