/*
 * Shows one property so the user can book an inspection for it. The page centres a map on the
 * property, then builds a horizontal row of start-time tiles from the first date entry of the
 * supplied OrganisePropertyModel. When pre-approval is needed, it shows a single pre-approval tile
 * instead. Tapping a time writes the combined date and time into that model, raises
 * FinishTimeSelection, plays a fading confirmation and navigates back. The pre-approval tile opens
 * the property's apply link, or emails a PDF application and reports the result through the
 * booking view. The tiles share the canSelectTime flag, and isNavigating stops overlapping
 * navigation.
 */
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.Inspections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Inspections
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganisePropertyPage : ContentPage
    {
        /// <summary>
        /// Bound as the BindingContext; its Property is the displayed property and is replaced when
        /// the image view reports an update.
        /// </summary>
        private OrganisePropertyPageViewModel vm;

        /// <summary>
        /// Caller's model: it supplies AllInspectionTimes, receives SelectedDateTime, and is the
        /// sender passed with FinishTimeSelection.
        /// </summary>
        private OrganisePropertyModel organiseProperty;

        /// <summary>
        /// Key of the first entry in AllInspectionTimes, set in BuildTimesList and combined with a
        /// tile's StartTime in SelectTime.
        /// </summary>
        private DateTime selectedDate;

        /// <summary>
        /// Reset on every appearance, so after returning from the map page the overlay can be
        /// tapped again.
        /// </summary>
        private bool isNavigating;

        /// <summary>
        /// Raised with null sender and null args as soon as a time tile is tapped, before the
        /// highlight and delay.
        /// </summary>
        public event EventHandler StartTimeSelection;

        /// <summary>
        /// Raised only after SelectedDateTime has been written, so handlers can read the chosen
        /// time from the sender.
        /// </summary>
        public event EventHandler FinishTimeSelection;

        /// <summary>
        /// Raised with the updated PropertyModel as sender and null args.
        /// </summary>
        public event EventHandler OnPropertyUpdated;

        private CancellationTokenSource cancelLoad = new CancellationTokenSource();

        public OrganisePropertyPage(OrganisePropertyModel organiseProperty)
        {
            // The view model and BindingContext are set before InitializeComponent, so bindings
            // evaluated while the XAML loads already see the property.
            this.vm = new OrganisePropertyPageViewModel(this);
            this.vm.Property = organiseProperty.PropDetail;

            this.organiseProperty = organiseProperty;

            this.BindingContext = this.vm;
            InitializeComponent();

            AddGestures();

            AddEmailPDFApplicationEvents();

            // Pins and zooms only once the native map exists; the handler is detached again on
            // back navigation.
            PropertyMap.OnNativeMapLoaded += PropertyMap_OnNativeMapLoaded;

            // Recorded once per page construction, not on each appearance.
            App.PropertyService.UpdatePropertyHitCount(this.vm.Property.ID);
        }

        /// <summary>
        /// The booking view hides itself on the main thread and clears the dim when its dialog
        /// closes; OnDimmingMenu turns the dim on.
        /// </summary>
        private void AddEmailPDFApplicationEvents()
        {
            this.cvBookingView.DialogClosed += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.cvBookingView.IsVisible = false;
                });

                this.vm.DimmingMenu = false;
            };

            this.cvBookingView.OnDimmingMenu += (sender, e) =>
            {
                this.vm.DimmingMenu = true;
            };
        }

        protected override void OnAppearing()
        {
            this.isNavigating = false;

            base.OnAppearing();

            // Runs on a thread-pool thread on every appearance; BuildTimesList hands its finished
            // layout back to the main thread itself.
            Task.Run(async () => await BuildTimesList());
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // While the booking popup is open, back only closes it and sets App.DialogBack;
                // returning true consumes the press so the page stays.
                if (this.cvBookingView.IsVisible)
                {
                    this.cvBookingView.CloseBookingPopUp();

                    App.DialogBack = true;

                    return true;
                }

                PropertyMap.OnNativeMapLoaded -= PropertyMap_OnNativeMapLoaded;

                // Exchange swaps in a new source and cancels the old one in one step.
                Interlocked.Exchange(ref cancelLoad, new CancellationTokenSource()).Cancel();

                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError("OrganisePropertyPage", "OnBackButtonPressed", ex);

                // Any error still falls through to the default back behaviour, so the user is
                // never stuck on the page.
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// Clears earlier search state and pins, adds a single pin for this property, and zooms to
        /// a 500 metre radius around it. If no pin was produced, indexing PropertyPins[0] throws,
        /// the error is logged and the map is left unzoomed.
        /// </summary>
        private void PropertyMap_OnNativeMapLoaded()
        {
            try
            {
                PropertyMap.OnNewPropertySearch?.Invoke();

                PropertyMap.SelectedProperty = null;

                PropertyMap.Pins.Clear();

                PropertyMap.AddPropertyPin(this.vm.Property);

                var region = Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(PropertyMap.PropertyPins[0].Pin.Position, new Xamarin.Forms.Maps.Distance(500));

                PropertyMap.MoveToRegion(region);

                PropertyMap.NudgeMap();
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError("OrganisePropertyPage", "PropertyMap_OnNativeMapLoaded", ex);
            }
        }

        #region Gestures

        private void AddGestures()
        {
            try
            {
                this.cvPropertyImageView.OnPropertyUpdated += (sender, e) =>
                {
                    try
                    {
                        // A sender that is not a PropertyModel throws here and is only logged,
                        // leaving the view model unchanged.
                        var property = (PropertyModel)sender;

                        this.vm.Property = property;

                        this.OnPropertyUpdated?.Invoke(property, null);
                    }
                    catch (Exception ex)
                    {
                        Extensions.Logger.LogError("OrganisePropertyPage", "cvPropertyImageView Command", ex);
                    }
                };

                this.slClose.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        try
                        {
                            await NavigationService.NavigateBack(true);
                        }
                        catch (Exception ex)
                        {
                            Extensions.Logger.LogError("OrganisePropertyPage", "slClose Command", ex);
                        }
                    })
                });

                this.slMapOverlay.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        try
                        {
                            // Ignores repeat taps until OnAppearing resets the flag.
                            if (isNavigating)
                            {
                                return;
                            }

                            isNavigating = true;

                            await NavigationService.NavigateTo(new Property.MapPage(this.vm.Property), true);
                        }
                        catch (Exception ex)
                        {
                            Extensions.Logger.LogError("OrganisePropertyPage", "slMapOverlay Command", ex);
                        }
                    })
                });
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError("OrganisePropertyPage", "AddGestures", ex);
            }
        }

        private async Task BuildTimesList()
        {
            try
            {
                var stack = new StackLayout()
                {
                    Spacing = 10,
                    Orientation = StackOrientation.Horizontal
                };

                // The pre-approval tile replaces all time tiles only when the property enables app
                // pre-approval and the booking service check returns false.
                var app = this.vm.Property.EnableAppPreApproval && !(await App.BookingService.CheckAppPreApprovalWithoutEmailAgents(this.vm.Property));

                if (app)
                {
                    var preApprovalRequired = new CustomRenderers.CustomFrame()
                    {
                        BorderColor = Colors.Grey,
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 50,
                        Padding = new Thickness(10,0),
                        HasShadow = false
                    };

                    preApprovalRequired.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(RequestPreApproval, CanRequestPreApproval)
                    });

                    preApprovalRequired.Content = new Label()
                    {
                        Text = "Pre-approval Required",
                        TextColor = Colors.Grey,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    stack.Children.Add(preApprovalRequired);
                }
                else
                {
                    // An empty collection yields the default pair, so the method returns without
                    // touching svTimesList and any earlier content stays.
                    var firstDate = this.organiseProperty.AllInspectionTimes.FirstOrDefault();

                    if (firstDate.Equals(default(KeyValuePair<DateTime, List<OrganiseInspectionTimeModel>>)))
                    {
                        return;
                    }

                    this.selectedDate = firstDate.Key;

                    foreach (var time in firstDate.Value)
                    {
                        // Unavailable times get no tile at all, rather than a disabled one.
                        if (time.Available)
                        {
                            var timeForSelection = DateTime.Parse(this.selectedDate.ToString("dd MMMM yy") + " " + time.StartTime);

                            var frame = new CustomRenderers.CustomFrame()
                            {
                                BorderColor = Colors.Grey,
                                BackgroundColor = Color.White,
                                WidthRequest = 100,
                                HeightRequest = 50,
                                Padding = 0,
                                HasShadow = false
                            };

                            frame.GestureRecognizers.Add(new TapGestureRecognizer()
                            {
                                Command = new Command(() =>
                                {
                                    // Cleared before anything else, so further taps on any tile
                                    // are refused while this selection animates and navigates
                                    // away.
                                    this.canSelectTime = false;

                                    this.StartTimeSelection?.Invoke(null, null);

                                    SelectTime(frame, time);
                                },
                                () => this.canSelectTime)
                            });

                            frame.Content = new Label()
                            {
                                Text = time.StartTime,
                                TextColor = Colors.Grey,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center
                            };

                            stack.Children.Add(frame);
                        }
                    }
                }
                               
                // The whole row is swapped in at once on the main thread, replacing any row built
                // on an earlier appearance.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.svTimesList.Content = stack;
                });
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError("OrganisePropertyPage", "BuildTimesList", ex);
            }
        }

        private async void RequestPreApproval()
        {
            try
            {
                this.canSelectTime = false;

                // An apply link that opens ends the request straight away and re-enables the
                // tiles; only when no link opens is a PDF application emailed.
                var success = OpenApplyLink(this.vm.Property.ApplyLink);

                if (success)
                {
                    this.canSelectTime = true;

                    return;
                }

                // The processing overlay covers the page while the email request runs;
                // EmailPDFApplicationMessage hides it again.
                this.frProcessing.IsVisible = true;
                this.bvInspectionAddedBackground.IsVisible = true;

                success = await App.ApplicationService.EmailPDFApplication(this.vm.Property.ID);

                if (!success)
                {
                    // On failure, the one second pause keeps the overlay up a little longer before
                    // the failure message replaces it.
                    await Task.Delay(1000);
                }

                EmailPDFApplicationMessage(success);

                this.canSelectTime = true;
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError("OrganisePropertyPage", "BuildTimesList - TapGestureRecognizer", ex);
            }
        }

        private bool CanRequestPreApproval()
        {
            return this.canSelectTime;
        }

        private bool canSelectTime = true;

        private async void SelectTime(CustomRenderers.CustomFrame frame, OrganiseInspectionTimeModel time)
        {
            try
            {
                // The tapped tile turns teal with white text, then stays that way for 100 ms
                // before the time is committed.
                frame.BackgroundColor = Colors.Teal;

                (frame.Content as Label).TextColor = Color.White;

                await Task.Delay(100);

                // "dd MMMM yy" gives day, full month name and two-digit year; StartTime follows
                // after a space, and DateTime.Parse reads it back using the current culture.
                this.organiseProperty.SelectedDateTime = DateTime.Parse(this.selectedDate.ToString("dd MMMM yy") + " " + time.StartTime);

                this.FinishTimeSelection?.Invoke(this.organiseProperty, System.EventArgs.Empty);

                await ShowInspectionAddedPopup();

                // Navigating back happens only after the confirmation fade has finished.
                await NavigationService.NavigateBack(true);
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError("OrganisePropertyPage", "SelectTime", ex);
            }
        }

        private async Task ShowInspectionAddedPopup()
        {
            try
            {
                this.bvInspectionAddedBackground.IsVisible = true;
                this.frInspectionAdded.IsVisible = true;

                await Task.Delay(100); 

                // Fades opacity from its current value to 0 over 1000 ms; both views are then
                // hidden and opacity is restored to 1, so the next popup starts fully visible.
                await this.frInspectionAdded.FadeTo(0, 1000, Xamarin.Forms.Easing.CubicIn);

                this.frInspectionAdded.IsVisible = false;
                this.bvInspectionAddedBackground.IsVisible = false;

                this.frInspectionAdded.Opacity = 1;
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError("OrganisePropertyPage", "ShowInspectionAddedPopup", ex);
            }
        }

        private bool OpenApplyLink(string applyLink)
        {
            // Null or empty links report false, so the caller falls back to emailing the PDF.
            if (string.IsNullOrEmpty(applyLink))
            {
                return false;
            }

            try
            {
                Uri uri = null;

                Uri.TryCreate(applyLink, UriKind.Absolute, out uri);

                if (uri == null)
                {
                    Uri.TryCreate("http://" + applyLink, UriKind.Absolute, out uri);
                }

                if (uri != null)
                {
                    Device.OpenUri(uri);

                    // True means only that OpenUri was called, not that anything opened the link.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError("OrganisePropertyPage", "OpenApplyLink: " + applyLink, ex);
            }

            return false;
        }

        private void EmailPDFApplicationMessage(bool success)
        {
            try
            {
                // Skips the message while a map navigation is in progress; the flag is set and
                // cleared within this same synchronous call.
                if (this.isNavigating)
                {
                    return;
                }

                isNavigating = true;

                // The booking view gets the current property before it is shown, so its message
                // refers to the right listing.
                this.cvBookingView.Property = this.vm.Property;

                this.cvBookingView.IsVisible = true;
                this.frProcessing.IsVisible = false;
                this.bvInspectionAddedBackground.IsVisible = false;

                this.cvBookingView.ShowEmailPDFApplicationMessage(success);

                isNavigating = false;
            }
            catch (Exception ex)
            {
                Extensions.Logger.LogError("OrganisePropertyPage", "EmailPDFApplicationMessage", ex);
            }
        }

        private void PropertyImageView_OnPropertySelected(object sender, int index)
        {
            // A null sender is ignored; otherwise the photo page opens at the tapped image index,
            // and that navigation is not awaited.
            if (sender != null)
            {
                var property = (PropertyModel)sender;

                NavigationService.NavigateTo(new Property.PropertyPhotoPage(property.ID.ToString(), index, property.Images, property.Address), false);
            }
        }

        #endregion
    }
}
