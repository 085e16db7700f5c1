/*
 * Runs a booking popup whose body (cvFrameContent) and footer (cvFooter) are rebuilt in code for
 * each state, such as picking a day and time, managing an existing inspection, or answering
 * prequalification questions in slPrequal. Each public Show method except ShowPrequalQuestionPopup
 * first calls ResetView and then builds its content. The view model holds the shared state:
 * available days, the selected day, time and item, the booking response and the prequal questions.
 * The pickers and tap handlers all read and write that state. Results go out through events rather
 * than return values, and closing always goes through CloseBookingPopUp and its isNavigating
 * guard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.CustomRenderers;
using TorreLor.DependencyServices;
using TorreLor.Model;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Services;
using TorreLor.Extensions;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookingView : ContentView
    {
        /// <summary>
        /// Created in the constructor and bound to alBookingView. Every builder and handler below
        /// reads or writes it, so it is the only place the selected day and time live.
        /// </summary>
        BookingViewViewModel vm;
        /// <summary>
        /// When true, a close request shows the times-not-suitable screen instead of hiding the
        /// dialog. ResetView and the prequal close button clear it.
        /// </summary>
        bool showTimesNotSuitable = false;
        /// <summary>
        /// Guards CloseBookingPopUp against repeated taps. After HideDialog it stays true, so
        /// further closes are ignored until the next ResetView.
        /// </summary>
        bool isNavigating = false;

        /// <summary>
        /// Raised from OnBookingRequestProcessed with vm.BookingResponse as the sender and null
        /// event args.
        /// </summary>
        public event EventHandler OnBookingProcessed;
        /// <summary>
        /// Raised from HideDialog with vm.Property as the sender, so handlers must cast the sender
        /// rather than read the args.
        /// </summary>
        public event EventHandler DialogClosed;
        public event EventHandler OnDimmingMenu;
        public event EventHandler OnPrequalCompleted;
        /// <summary>
        /// Raised by ShowPrequalQuestionPopup with a null sender when the fetched question list
        /// exists but has no entries.
        /// </summary>
        public event EventHandler EmptyQuestions;

        /// <summary>
        /// Stores its value in the bindable property PropertyProperty through GetValue and
        /// SetValue, so it can be set from XAML bindings.
        /// </summary>
        public PropertyModel Property
        {
            get
            {
                return (PropertyModel)GetValue(PropertyProperty);
            }
            set
            {
                SetValue(PropertyProperty, value);
            }
        }

        /// <summary>
        /// The view model is created before InitializeComponent, and AddGestures must run after it
        /// because it attaches to named elements that only exist once the XAML is loaded. Any
        /// exception is logged and leaves the view partly set up.
        /// </summary>
        public BookingView()
        {
            try
            {
                vm = new BookingViewViewModel();
                InitializeComponent();
                AddGestures();

                alBookingView.BindingContext = vm;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(BookingView), "BookingView", ex);
            }
        }

        /// <summary>
        /// Resets state, fills the times, then animates frPopUp and slBackground into view, in that
        /// order, so the popup appears with content already in place.
        /// </summary>
        public void ShowBookingPopUp()
        {
            ResetView();
            PopulatePropertyTimes();
            ShowDialogAnimation(frPopUp, slBackground);
        }

        /// <summary>
        /// Unlike ShowBookingPopUp, this calls no show animation here.
        /// </summary>
        public void ShowBookingPopUpForRequestTimes()
        {
            ResetView();
            BuildRequestTimes();
        }

        /// <summary>
        /// Returns false only when the questions could not be fetched; an empty list still returns
        /// true after raising EmptyQuestions. The confirmation, processing and main content panels
        /// are hidden first, so only the loading state or the prequal panel is visible.
        /// </summary>
        public async Task<bool> ShowPrequalQuestionPopup(Dictionary<int, Guid> propsWithAgentIDs)
        {
            frConfirmation.IsVisible = false;
            frProcessing.IsVisible = false;
            slContent.IsVisible = false;
            vm.LoadingQuestions = true;
            // As with NotSuitable, the caller submits once the questions are answered (through
            // OnPrequalCompleted), so no single-property booking is made here.
            vm.PrequalRequestType = RequestType.NotSuitable;
            await vm.GetMultiplePrequalQuestions(propsWithAgentIDs);

            // A null list means the fetch failed, which is different from an empty list. Loading
            // is switched off before returning so the spinner does not stay on.
            if(vm.MultipleQuestions == null)
            {
                await DialogService.DisplayAlert("Sorry", "Something went wrong, please try again later", "OK");
                vm.LoadingQuestions = false;
                return false;
            }

            // The prequal panel opens only when at least one question came back. Otherwise the
            // caller is told through EmptyQuestions and can go ahead without questions.
            if (vm.MultipleQuestions.Count > 0)
            {
                slPrequal.IsVisible = true;
            }
            else
            {
                EmptyQuestions.Invoke(null, null);
            }

            vm.LoadingQuestions = false;
            return true;

        }

        public void ShowRequireAppPreApproval()
        {
            ResetView();
            BuildRequireAppPreApproval();
        }

        /// <summary>
        /// The success flag is passed straight to the builder, which chooses the message; the popup
        /// is then animated like the booking popup.
        /// </summary>
        public void ShowEmailPDFApplicationMessage(bool success)
        {
            ResetView();
            BuildEmailPDFApplicationMessage(success);
            ShowDialogAnimation(frPopUp, slBackground);
        }

        /// <summary>
        /// Either advances to the times-not-suitable screen or hides the dialog, but never both on
        /// one call.
        /// </summary>
        public void CloseBookingPopUp()
        {
            try
            {
                // A second tap while a close is already under way does nothing.
                if (isNavigating)
                    return;
                isNavigating = true;
                // Here the close becomes a step to another screen, so the guard is released and
                // the next close can hide the dialog.
                if (showTimesNotSuitable)
                {
                    BuildTimesNotSuitable();
                    isNavigating = false;
                }
                else
                {
                    // isNavigating is left true, so taps arriving after the hide are ignored until
                    // a Show method resets it.
                    HideDialog();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(BookingView), "CloseBookingPopUp", ex);
            }

        }

        #region Form methods
        /// <summary>
        /// Clears the message and both flags so a new popup starts without carrying the previous
        /// screen's close behaviour.
        /// </summary>
        void ResetView()
        {
            vm.Message = "";
            showTimesNotSuitable = false;
            isNavigating = false;
        }

        void AddGestures()
        {
            // Dismisses the soft keyboard, when a platform service is registered, before closing,
            // so it does not stay over the page after the popup goes.
            cvClose.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    var service = DependencyService.Get<IDismissKeyboardService>();
                    if (service != null)
                        service.DismissKeyboard();
                    CloseBookingPopUp();
                })
            });

            cvClosePrequal.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Clearing the flag first makes this close hide the dialog directly instead of
                    // diverting to the times-not-suitable screen.
                    showTimesNotSuitable = false;
                    slPrequal.IsVisible = false;
                    CloseBookingPopUp();
                })
            });
        }

        /// <summary>
        /// Tells listeners the dialog closed, then clears the content and footer so the next Show
        /// builds fresh views. Any exception is logged, not rethrown.
        /// </summary>
        void HideDialog()
        {
            try
            {
                DialogClosed?.Invoke(vm.Property, null);
                cvFrameContent.ClearValue(ContentView.ContentProperty);
                cvFooter.ClearValue(ContentView.ContentProperty);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(BookingView), "HideDialog", ex);
            }
        }

        /// <summary>
        /// Same teardown as HideDialog, but it reports the booking response through
        /// OnBookingProcessed instead of DialogClosed.
        /// </summary>
        void OnBookingRequestProcessed()
        {
            try
            {
                OnBookingProcessed?.Invoke(vm.BookingResponse, null);
                cvFrameContent.ClearValue(ContentView.ContentProperty);
                cvFooter.ClearValue(ContentView.ContentProperty);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(BookingView), "OnBookingRequestProcessed", ex);
            }
        }
        #endregion

        #region Build times
        /// <summary>
        /// Shows the current inspection time with Change and Cancel buttons; Change is only offered
        /// when there are days to move to.
        /// </summary>
        void BuildExistingInspection()
        {
            try
            {
                StackLayout slChange = new StackLayout()
                {
                    Spacing = 0
                };
                // The format gives, for example, "Tue, 5 Mar at 2:30 PM". The Replace removes full
                // stops that some cultures put in the AM/PM marker, so "p.m." becomes "pm".
                Label lblChange = new Label()
                {
                    Text = "You have an existing " + Culture.Inspection.ToLower() + " on " + vm.InspectionDate.ToString("ddd, d MMM 'at' h:mm tt").Replace(".", ""),
                    FontSize = 16,
                    Margin = 10,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                slChange.Children.Add(lblChange);

                StackLayout slCreateCancel = new StackLayout()
                {
                    Spacing = 10,
                    Padding = new Thickness(0, 10, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // With no available days there is nothing to change to, so only Cancel is shown.
                if (vm.AvailableDays.Count > 0)
                {
                    Frame frChange = new Frame
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                        HasShadow = false,
                        Padding = new Thickness(20, 5)
                    };
                    frChange.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(() =>
                        {
                            try
                            {
                            // Preselects the first day and its first time before opening the
                            // picker screen. If that day has no times, the index throws and the
                            // error is logged, and the screen does not change.
                            var day = vm.AvailableDays[0];
                            vm.SelectedDay = day.AvailableDay;
                            vm.SelectedTime = day.AvailableTimes[0].StartDayTime;
                            vm.SelectedItem = day.AvailableTimes[0];
                            BuildTimes(RequestType.Change);
                        }
                            catch (Exception ex)
                            {
                                Logger.LogError(nameof(BookingView), "frChange Command", ex);
                            }
                        })
                    });

                    StackLayout slChangeContent = new StackLayout()
                    {
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    Label lblChangeHeader = new Label
                    {
                        Text = "Change",
                        TextColor = Color.White,
                        FontSize = 16,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    slChangeContent.Children.Add(lblChangeHeader);
                    lblChangeHeader = new Label()
                    {
                        Text = "booking",
                        TextColor = Color.White,
                        FontSize = 16,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    slChangeContent.Children.Add(lblChangeHeader);

                    frChange.Content = slChangeContent;
                    slCreateCancel.Children.Add(frChange);
                }

                Frame frCancel = new Frame
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    HasShadow = false,
                    Padding = new Thickness(20, 5)
                };

                // Cancel submits at once, without going through the prequal questions or the
                // same-time check in ExecuteBookingCommand.
                frCancel.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        await SubmitRequest(RequestType.Cancel);
                    })
                });

                StackLayout slCancelContent = new StackLayout()
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Label lblCancelHeader = new Label
                {
                    Text = "Cancel",
                    TextColor = Color.White,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                slCancelContent.Children.Add(lblCancelHeader);
                lblCancelHeader = new Label()
                {
                    Text = "booking",
                    TextColor = Color.White,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                slCancelContent.Children.Add(lblCancelHeader);

                frCancel.Content = slCancelContent;
                slCreateCancel.Children.Add(frCancel);

                slChange.Children.Add(slCreateCancel);
                cvFrameContent.Content = slChange;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(BookingView), "BuildExistingInspection", ex);
            }
        }

        /// <summary>
        /// Builds the day and time pickers, an optional restricted-access notice, and a footer
        /// button that starts the booking. requestType only changes the footer label and is passed
        /// on to ExecuteBookingCommand.
        /// </summary>
        void BuildTimes(RequestType requestType)
        {
            try
            {
                StackLayout slSelectContent = new StackLayout()
                {
                    Spacing = 10
                };
                Label lblSelectContent = new Label()
                {
                    Text = "Select a day and time to " + Culture.Inspect,
                    TextColor = Colors.DarkGrey,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                slSelectContent.Children.Add(lblSelectContent);
                // The time picker is created here so the day picker can be given it and refill it
                // when the day changes.
                CustomPicker cpDay = new CustomPicker();
                CustomPicker cpTime = new CustomPicker();
                // BuildDatePicker runs first, and it may set vm.SelectedDay and SelectedTime to
                // defaults before the time picker is added.
                slSelectContent.Children.Add(BuildDatePicker(cpDay, cpTime));
                slSelectContent.Children.Add(BuildTimePicker(cpTime));

                if (vm.Property.RestrictedAccess)
                {
                    // Two 15-high rows beside a 50-wide icon column; the alert icon spans both
                    // rows, with the heading in the first row and the explanation in the second.
                    Grid slRestrictedAccess = new Grid()
                    {
                        Padding = new Thickness(10, 0),
                        RowSpacing = 0,
                        ColumnSpacing = 10,
                        RowDefinitions = new RowDefinitionCollection { new RowDefinition() { Height = 15 }, new RowDefinition() { Height = 15 } },
                        ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition() { Width = 50 }, new ColumnDefinition() { Width = GridLength.Star } },
                    };

                    Image imgAlert = new Image()
                    {
                        Source = "restricted_access_alert.png",
                        WidthRequest = 30,
                        HeightRequest = 30,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    slRestrictedAccess.Children.Add(imgAlert, 0, 0);
                    Grid.SetRowSpan(imgAlert, 2);

                    lblSelectContent = new Label()
                    {
                        Text = "Restricted Access",
                        TextColor = Colors.Grey,
                        FontSize = 12
                    };
                    slRestrictedAccess.Children.Add(lblSelectContent, 1, 0);

                    lblSelectContent = new Label()
                    {
                        Text = "Tenants currently live in the property",
                        TextColor = Colors.Grey,
                        FontSize = 12
                    };

                    slRestrictedAccess.Children.Add(lblSelectContent, 1, 1);
                    slSelectContent.Children.Add(slRestrictedAccess);
                }

                slSelectContent.Margin = new Thickness(0, 0, 0, 10);
                cvFrameContent.Content = slSelectContent;

                // The footer is the only way to submit from this screen. Tapping it passes the
                // same requestType the screen was built with.
                Frame frFooter = new Frame()
                {
                    BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    HasShadow = false,
                    Margin = new Thickness(10, 5),
                    Padding = new Thickness(10, 5),
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var tgr = new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        ExecuteBookingCommand(requestType);
                    })
                };
                frFooter.GestureRecognizers.Add(tgr);

                Label lblFooter = new Label()
                {
                    Text = "Book " + Culture.Inspection.ToLower() + " time",
                    TextColor = Color.White,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };

                // Change requests reuse the same screen and only the label wording differs.
                if (requestType == RequestType.Change)
                {
                    lblFooter.Text = "Change " + Culture.Inspection.ToLower() + " time";
                }

                frFooter.Content = lblFooter;
                cvFooter.Content = frFooter;
            }
            catch (Exception ex)
            {
                // Failures here go to LoggerService.TrackError with no extra data, unlike the
                // other builders, which use Logger.LogError.
                LoggerService.TrackError(ex, null);
            }
        }

        /// <summary>
        /// Declared async void because it runs from a tap command; all errors are caught inside and
        /// end by hiding the dialog.
        /// </summary>
        async void ExecuteBookingCommand(RequestType requestType)
        {
            try
            {
                // For status values below 1000, other than CancelledInterested, picking the same
                // time as the existing booking just closes the popup without a request. For
                // example, with a booking at 10:00, choosing 10:00 again hides the dialog.
                if ((int)vm.BookingResponse.InspectionStatus < 1000 && vm.BookingResponse.InspectionStatus != InspectionStatus.CancelledInterested)
                {
                    if (vm.BookingResponse.InspectionDateTime == vm.SelectedTime)
                    {
                        HideDialog();
                        return;
                    }
                }


                // When there are prequal questions, the request type is remembered on the view
                // model and the prequal panel is shown; submitting happens later from there.
                // Otherwise the request is sent straight away.
                if (vm.PrequalQuestions.IsNotEmpty())
                {
                    vm.PrequalRequestType = requestType;
                    slPrequal.IsVisible = true;
                }
                else
                    await SubmitRequest(requestType);
            }
            catch (Exception ex)
            {
                // Collects the selected time, the existing booking time and the question count,
                // where present, to go with the logged error. The dialog is then hidden so the
                // user is not left on a broken screen.
                var data = new Dictionary<string, string>();
                data.TryAdd("SelectedTime", vm.SelectedTime.ToString());
                if (vm.BookingResponse != null)
                    data.TryAdd("InspectionDateTime", vm.BookingResponse.InspectionDateTime.ToString());
                if (vm.PrequalQuestions != null)
                    data.TryAdd("PrequalQuestions", vm.PrequalQuestions.Count.ToString());
                LoggerService.TrackError(ex, data);
                HideDialog();
            }
        }

        /// <summary>
        /// Builds the day picker and picks an initial day. The time picker is passed in so a day
        /// change can refill it. On any error it returns an empty CustomFrame, so the caller can
        /// still add something to the layout.
        /// </summary>
        CustomFrame BuildDatePicker(CustomPicker datePicker, CustomPicker timePicker)
        {
            try
            {
                CustomFrame frSelect = new CustomFrame
                {
                    BorderColor = Colors.Grey,
                    WidthRequest = 260,
                    HasShadow = false,
                    Padding = 10,
                    Margin = new Thickness(10, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };

                Grid slCalendarAndPickerOuter = new Grid()
                {
                    RowSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                };

                Image imgCalendar = new Image()
                {
                    Source = "calendar_icon.png",
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                slCalendarAndPickerOuter.Children.Add(imgCalendar, 0, 0);

                // Initialise the date picker
                datePicker.ItemDisplayBinding = new Binding("AvailableDayFormatted");

                // This removes entries from vm.AvailableDays itself, not from a copy, so every
                // later user of the list sees only days that have times. That is what makes the
                // later AvailableTimes[0] lookups valid.
                if (vm.AvailableDays?.Count > 0)
                {
                    // Remove days with no times
                    vm.AvailableDays.RemoveAll(d => d.AvailableTimes == null || d.AvailableTimes.Count == 0);
                }
                datePicker.ItemsSource = vm.AvailableDays;

                // Keeps the previously selected day if it is still in the list. If it is not, the
                // first day and its first time become the selection. For example, if SelectedDay
                // was removed for having no times, day 0 is chosen. With an empty list nothing is
                // selected.
                var sl = vm.AvailableDays.Where(day => day.AvailableDay == vm.SelectedDay).FirstOrDefault();

                if (sl == null && vm.AvailableDays.Count > 0)
                {
                    sl = vm.AvailableDays[0];
                    vm.SelectedDay = sl.AvailableDay;

                    if (vm.AvailableDays[0].AvailableTimes?.Count > 0)
                    {
                        vm.SelectedTime = vm.AvailableDays[0].AvailableTimes[0].StartDayTime;
                        vm.SelectedItem = vm.AvailableDays[0].AvailableTimes[0];
                    }
                }

                datePicker.SelectedItem = sl;

                datePicker.Image = "arrow_down_grey.png";
                datePicker.HideBorder = true;
                datePicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                // Ignores a null selection and a reselection of the same day, so setting
                // SelectedItem in code does not reset the chosen time. A real change selects the
                // new day's first time and refills the time picker.
                datePicker.SelectedIndexChanged += (sender, e) =>
                {
                    if (datePicker.SelectedItem == null) return;
                    AvailableDayModel day = (AvailableDayModel)datePicker.SelectedItem;

                    if (vm.SelectedDay == day.AvailableDay)
                        return;

                    vm.SelectedDay = day.AvailableDay;
                    if (day.AvailableTimes?.Count > 0)
                    {
                        vm.SelectedTime = day.AvailableTimes[0].StartDayTime;
                        vm.SelectedItem = day.AvailableTimes[0];
                    }

                    timePicker.ItemsSource = day.AvailableTimes;
                    // The filtering above keeps only days with at least one time, so index 0
                    // exists for any day in the picker.
                    timePicker.SelectedItem = day.AvailableTimes[0];
                };

                slCalendarAndPickerOuter.Children.Add(datePicker, 1, 0);
                frSelect.Content = slCalendarAndPickerOuter;
                return frSelect;
            }
            catch (Exception ex)
            {
                // Returning a blank frame instead of null lets BuildTimes keep building the rest
                // of the screen.
                Logger.LogError(nameof(BookingView), "BuildDatePicker", ex);
                return new CustomFrame();
            }
        }
        #endregion
    }
}
