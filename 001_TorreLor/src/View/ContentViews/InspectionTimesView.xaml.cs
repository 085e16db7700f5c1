/*
 * Shows the inspection start times for one property as tappable tiles and reports the chosen time
 * through events. Setting the bindable Property hands the model to the view model and rebuilds the
 * tiles through BuildTimesList. If pre-approval is enabled and the booking check returns false,
 * the list holds a single "Pre-approval Required" tile instead. That tile opens the apply link or
 * emails a PDF application. Otherwise there is one tile for each available time of the first date
 * group. A shared canExecute flag blocks every tile command while a tap is being handled, and the
 * image handlers only forward events from the child view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionTimesView : ContentView
    {
        /// <summary>
        /// Uses a one-way binding with a null default, and every change is routed to
        /// OnPropertyChanged, which rebuilds the tiles.
        /// </summary>
        public static BindableProperty PropertyProperty = BindableProperty.Create("Property", typeof(OrganisePropertyModel), typeof(InspectionTimesView), null, BindingMode.OneWay, null, OnPropertyChanged);

        /// <summary>
        /// Holds the key of the first date group, set in BuildTimesList; SetTime combines it with a
        /// tile's StartTime, so a rebuild must run before any tap.
        /// </summary>
        DateTime selectedDate;
        InspectionTimesViewViewModel vm;
        /// <summary>
        /// Controls whether the tile commands can run. A tap sets it to false, the apply path sets
        /// it back to true, and after a time tile it stays false until the binding context changes.
        /// </summary>
        bool canExecute = true;

        public event EventHandler OnImageSwiping;
        public event EventHandler OnImageSwiped;
        public event EventHandler<bool> OnPropertyUpdated;
        public event CanPullRefreshChangedEventHandler CanPullRefreshChanged;

        public OrganisePropertyModel Property
        {
            get { return (OrganisePropertyModel)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }
        public event EventHandler StartTimeSelection;
        public event EventHandler FinishTimeSelection;
        public event EventHandler ProcessingPopup;
        public event EventHandler<bool> EmailPDFApplicationMessage;
        public InspectionTimesView()
        {
            try
            {
                InitializeComponent();

                // Gives the view model an empty property model so that OrgProperty is never null
                // before Property is first set.
                vm = new InspectionTimesViewViewModel();
                vm.OrgProperty = new OrganisePropertyModel();
                // Only the inner layout is bound to the view model; the view's own BindingContext
                // stays with its parent.
                slInspectionTimesView.BindingContext = vm;
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionTimesView", "InspectionTimesView", ex);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Reopens the command gate, so tiles can be tapped again after the view is rebound.
            canExecute = true;
        }

        /// <summary>
        /// Builds a new vertical layout and assigns it to svTimesList.Content, which replaces any
        /// earlier tiles. It reads vm.OrgProperty and Property.PropDetail, so OnPropertyChanged
        /// must set both first. An empty time collection still yields an empty layout.
        /// </summary>
        async Task BuildTimesList()
        {
            try
            {
                var svTimes = new StackLayout() { Spacing = 10, Orientation = StackOrientation.Vertical };

                if (this.Property.PropDetail.EnableAppPreApproval)
                {
                    // When this check returns false, the only tile shown is the apply tile; the
                    // time tiles are built only when it returns true.
                    var preApprovalRequired = await App.BookingService.CheckAppPreApprovalWithoutEmailAgents(this.Property.PropDetail);
                    if (!preApprovalRequired)
                    {
                        CustomFrame frame;
                        frame = new CustomFrame
                        {
                            BorderColor = Colors.Grey,
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 50,
                            Padding = new Thickness(10, 0),
                            HasShadow = false,
                        };
                        frame.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(async () =>
                            {
                                try
                                {
                                    // Closes the gate for all tiles while the apply or email work
                                    // is running.
                                    canExecute = false;

                                    // If the apply link opens, the email fallback is skipped and
                                    // the gate is reopened at once.
                                    if (OpenApplyLink(this.Property.PropDetail.ApplyLink))
                                    {
                                        canExecute = true;
                                        return;
                                    }

                                    // This event and EmailPDFApplicationMessage are raised without
                                    // a null check, so handlers must be attached before the tile
                                    // is tapped.
                                    ProcessingPopup.Invoke(null, EventArgs.Empty);
                                    var success = await App.ApplicationService.EmailPDFApplication(this.Property.PropDetail.ID);

                                    if (!success) //pop-up needs time to kick in
                                        await Task.Delay(1000);

                                    // Passes PropDetail as the sender and the email result as the
                                    // argument, so the handler can word its message for success or
                                    // failure.
                                    EmailPDFApplicationMessage.Invoke(this.Property.PropDetail, success);

                                    canExecute = true;
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogError("InspectionTimesView", "BuildTimesList - TapGestureRecognizer", ex);
                                }
                            }, () => canExecute),
                        });

                        var lblPreApprovalRequired = new Label
                        {
                            Text = "Pre-approval Required",
                            TextColor = Colors.Grey,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                        };

                        frame.Content = lblPreApprovalRequired;
                        svTimes.Children.Add(frame);
                    }
                    else
                    {
                        // Only the first date group is used; later dates in AllInspectionTimes are
                        // not shown.
                        var firstTime = vm.OrgProperty.AllInspectionTimes.FirstOrDefault();

                        // An empty collection gives the default pair, which has a
                        // DateTime.MinValue key and a null list. Comparing against that default
                        // catches the empty case before the loop, and an empty layout is shown.
                        if (firstTime.Equals(default(KeyValuePair<DateTime, List<OrganiseInspectionTimeModel>>)))
                        {
                            svTimesList.Content = svTimes;
                            return;
                        }

                        selectedDate = firstTime.Key;
                        foreach (var time in firstTime.Value)
                        {
                            if (time.Available)
                            {
                                var finCheck = DateTime.Parse(selectedDate.ToString("dd MMMM yy") + " " + time.StartTime);

                                CustomFrame frame;
                                frame = new CustomFrame
                                {
                                    BorderColor = Colors.Grey,
                                    BackgroundColor = Color.White,
                                    WidthRequest = 100,
                                    HeightRequest = 50,
                                    Padding = 0,
                                    HasShadow = false,
                                };
                                frame.GestureRecognizers.Add(new TapGestureRecognizer
                                {
                                    Command = new Command(() =>
                                    {
                                        try
                                        {
                                            canExecute = false;
                                            // Raises StartTimeSelection before SetTime, so
                                            // listeners hear about the tap before the highlight
                                            // and before the selected time is stored.
                                            StartTimeSelection?.Invoke(null, null);
                                            SetTime(frame, time);
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.LogError("InspectionTimesView", "BuildTimesList - TapGestureRecognizer", ex);
                                        }
                                    }, () => canExecute),
                                });

                                var lblInspectionTime = new Label
                                {
                                    Text = time.StartTime,
                                    TextColor = Colors.Grey,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                };

                                frame.Content = lblInspectionTime;
                                svTimes.Children.Add(frame);
                            }
                        }
                    }

                    svTimesList.Content = svTimes;
                }
                else
                {
                    // Same handling as the time-tile branch above, but with no pre-approval check.
                    var firstTime = vm.OrgProperty.AllInspectionTimes.FirstOrDefault();

                    if (firstTime.Equals(default(KeyValuePair<DateTime, List<OrganiseInspectionTimeModel>>)))
                    {
                        svTimesList.Content = svTimes;
                        return;
                    }

                    selectedDate = firstTime.Key;
                    foreach (var time in firstTime.Value)
                    {
                        if (time.Available)
                        {
                            var finCheck = DateTime.Parse(selectedDate.ToString("dd MMMM yy") + " " + time.StartTime);

                            CustomFrame frame;
                            frame = new CustomFrame
                            {
                                BorderColor = Colors.Grey,
                                BackgroundColor = Color.White,
                                WidthRequest = 100,
                                HeightRequest = 50,
                                Padding = 0,
                                HasShadow = false,
                            };
                            frame.GestureRecognizers.Add(new TapGestureRecognizer
                            {
                                Command = new Command(() =>
                                {
                                    try
                                    {
                                        canExecute = false;
                                        StartTimeSelection?.Invoke(null, null);
                                        SetTime(frame, time);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogError("InspectionTimesView", "BuildTimesList - TapGestureRecognizer", ex);
                                    }
                                }, () => canExecute),
                            });

                            var lblInspectionTime = new Label
                            {
                                Text = time.StartTime,
                                TextColor = Colors.Grey,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                            };

                            frame.Content = lblInspectionTime;
                            svTimes.Children.Add(frame);
                        }
                    }

                    svTimesList.Content = svTimes;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionTimesView", "BuildTimesList", ex);
            }
        }

        /// <summary>
        /// Is async void, so every failure must be caught and logged here. It highlights the tapped
        /// tile in teal with white text. It then stores both the local and the UTC start time on
        /// the view model before raising FinishTimeSelection.
        /// </summary>
        async void SetTime(CustomFrame frame, OrganiseInspectionTimeModel time)
        {
            try
            {
                ((CustomFrame)frame).BackgroundColor = Colors.Teal;
                ((Label)((CustomFrame)frame).Content).TextColor = Color.White;

                // Formats selectedDate as "dd MMMM yy" and appends StartTime, then parses the
                // result with the current culture. For example, a StartTime of "10:30 AM" gives
                // the selected day at 10:30.
                vm.OrgProperty.SelectedDateTime = DateTime.Parse(selectedDate.ToString("dd MMMM yy") + " " + time.StartTime);
                // The UTC value is copied from the time model rather than converted from the
                // parsed local time.
                vm.OrgProperty.SelectedDateTimeUTC = time.StartDayTimeUTC;

                // Waits 100 ms so the highlight can render, then raises FinishTimeSelection with
                // OrgProperty as the sender. The raise runs in a ContinueWith continuation rather
                // than in the awaiting context.
                await Task.Delay(100)
                .ContinueWith((t) =>
                {
                    FinishTimeSelection?.Invoke(this.vm.OrgProperty, EventArgs.Empty);
                });
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionTimesView", "SetTime", ex);
            }
        }

        /// <summary>
        /// Returns true only after a URI has been handed to Device.OpenUri; null, empty or
        /// unparseable links return false.
        /// </summary>
        bool OpenApplyLink(string applyLink)
        {
            if (string.IsNullOrEmpty(applyLink))
                return false;

            try
            {
                Uri applyLinkURI = null;
                Uri.TryCreate(applyLink, UriKind.Absolute, out applyLinkURI);

                if (applyLinkURI == null)
                    Uri.TryCreate("http://" + applyLink, UriKind.Absolute, out applyLinkURI);

                if (applyLinkURI != null)
                {
                    Device.OpenUri(applyLinkURI);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionTimesView", $"OpenApplyLink: {applyLink}", ex);
            }

            return false;
        }

        /// <summary>
        /// A static callback that recovers the instance from the bindable. A null new value is
        /// ignored, so the previous tiles remain. It is async void, so all errors are logged here.
        /// </summary>
        static async void OnPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (newValue == null)
                    return;

                var pView = (InspectionTimesView)bindable;
                pView.vm.OrgProperty = (OrganisePropertyModel)newValue;
                await pView.BuildTimesList();
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionTimesView", "OnPropertyChanged", ex);
            }
        }

        private void PropertyImageView_OnImageSwiping(object sender, PropertyChangingEventArgs e)
        {
            // These handlers forward events from the child image view, with this view as the
            // sender.
            OnImageSwiping?.Invoke(this, null);
        }

        private void PropertyImageView_OnImageSwiped(object sender, int index)
        {
            OnImageSwiped?.Invoke(this, null);
        }
        private void PropertyImageView_CanPullRefreshChanged(object sender, bool canPull)
        {
            CanPullRefreshChanged?.Invoke(this, canPull);
        }

        private void PropertyImageView_OnPropertyUpdated(object sender, bool removeProperty)
        {
            // Uses Property.PropDetail as the sender, so Property must already be set when the
            // child raises this.
            OnPropertyUpdated?.Invoke(this.Property.PropDetail, removeProperty);
        }

        /// <summary>
        /// The signature of CanPullRefreshChanged, which passes whether pull-to-refresh should
        /// currently be allowed.
        /// </summary>
        public delegate void CanPullRefreshChangedEventHandler(object sender, bool canPull);
    }
}
