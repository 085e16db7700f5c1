/*
 * Builds the time-selection frame and the popup states of a booking flow that follow a server
 * reply, all writing into the shared cvFrameContent, cvFooter and frPopUp views. SubmitRequest
 * hides frPopUp, awaits vm.SubmitBookingRequestToServer and switches on the reply status. Each
 * branch calls one of the Build methods, which replaces the content and footer and, in most of
 * them, shows the popup again. Each footer button chains to the next step: OK closes the flow,
 * Re-Submit saves the user and calls SubmitRequest again, and OK on new times calls BuildTimes.
 * The vm's SelectedDay, SelectedTime and SelectedItem, together with Property, are the state these
 * methods read and change.
 */
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.ViewModel.ContentViews;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorreLor.View.ContentViews
{
    public partial class BookingView : ContentView
    {
        /// <summary>
        /// Wraps the given picker in a bordered frame beside an icon, with the picker filled from
        /// the selected day's times. It first repairs vm's selection so that the picker shows an
        /// item. Any exception is logged and an empty CustomFrame is returned instead, so the
        /// caller always gets a non-null view to place.
        /// </summary>
        private CustomFrame BuildTimePicker(CustomPicker timePicker)
        {
            try
            {
                // Get the corresponding day for the selected time.
                AvailableDayModel selectedDay = vm.AvailableDays.Where(d => d.AvailableDay == vm.SelectedDay)
                    .FirstOrDefault();
                // Stays null when no day matches or the day has no times. That null sends the code
                // into the fallback below.
                InspectionTimeModel selectedTime = null;
                if (selectedDay != null)
                {
                    // The null-conditional covers the whole chain, so a null AvailableTimes list
                    // yields a null selectedTime instead of throwing.
                    selectedTime = selectedDay.AvailableTimes?.Where(time => time.StartDayTime == vm.SelectedTime)
                    .FirstOrDefault();
                }

                // Falls back to the first day and its first time when the stored day or time is no
                // longer offered. For example, if SelectedDay matches no entry in AvailableDays,
                // day 0 and its time 0 become the selection in both vm and the picker.
                if (selectedDay == null || selectedTime == null)
                {
                    if (vm.AvailableDays.Count > 0)
                    {
                        selectedDay = vm.AvailableDays[0];
                        vm.SelectedDay = selectedDay.AvailableDay;

                        // A null AvailableTimes makes the lifted comparison false. In that case
                        // the first day is selected with no time, selectedTime stays null and
                        // vm.SelectedTime keeps its earlier value.
                        if (vm.AvailableDays[0].AvailableTimes?.Count > 0) 
                        { 
                            selectedTime = vm.AvailableDays[0].AvailableTimes[0];
                            vm.SelectedTime = selectedTime.StartDayTime;
                            // SelectedItem gets the same object that the picker is given as its
                            // SelectedItem below, so the vm and the picker agree.
                            vm.SelectedItem = vm.AvailableDays[0].AvailableTimes[0];
                        }
                    }
                }


                var bookingFrame = new CustomFrame
                {
                    BorderColor = Colors.Grey,
                    HasShadow = false,
                    Padding = new Thickness(10),
                    Margin = new Thickness(10,0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    WidthRequest = 260
                };

                // Two columns: a fixed 40-unit column for the icon and a star column that gives
                // the picker all the remaining width.
                Grid dateGrid = new Grid();
                dateGrid.RowSpacing = 0;
                dateGrid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(40) },
                    new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) }
                };

                Image icon = new Image()
                {
                    Source = "inspection_icon.png",
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                dateGrid.Children.Add(icon, 0, 0);

                timePicker.Image = "arrow_down_grey.png";
                // Null when AvailableDays is empty, which leaves the picker with no items.
                timePicker.ItemsSource = selectedDay?.AvailableTimes;
                // Each item is shown by its TimeSlotFormatted property, while the selection itself
                // is the whole InspectionTimeModel object.
                timePicker.ItemDisplayBinding = new Binding("TimeSlotFormatted");
                // Set before the handler below is attached, so this initial selection does not
                // pass through the handler. vm already holds the same values from the steps above.
                timePicker.SelectedItem = selectedTime;
                timePicker.HideBorder = true;
                timePicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                timePicker.SelectedIndexChanged += (sender, e) =>
                {
                    // Selection can become null when the picker is cleared, for example at index
                    // -1, and there is then nothing to copy into vm.
                    if (timePicker.SelectedItem == null)
                        return;

                    // The cast holds because ItemsSource is a list of InspectionTimeModel.
                    InspectionTimeModel selectedItem = (InspectionTimeModel)timePicker.SelectedItem;
                    // Both the start time and the full item are stored, so later steps can compare
                    // by StartDayTime or use the item directly.
                    vm.SelectedTime = selectedItem.StartDayTime;
                    vm.SelectedItem = selectedItem;
                };

                dateGrid.Children.Add(timePicker, 1, 0);

                bookingFrame.Content = dateGrid;
                return bookingFrame;
            }
            catch (Exception e)
            {
                Logger.LogError("BookingView", "BuildDatePicker", e);
                return new CustomFrame();
            }
        }

        /// <summary>
        /// Replaces the popup body with a no-times message and an OK button. Tapping OK marks the
        /// property as having zero inspections, saves it and hides the dialog. When PropertyService
        /// or Property is null, the tap does nothing.
        /// </summary>
        private void BuildNoTimes()
        {
            try
            {
                Label noTimes = new Label
                {
                    Text = "Sorry, looks like there is no longer any available times to inspect this property.",
                    TextColor = Colors.DarkGrey,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = 20
                };
                this.cvFrameContent.Content = noTimes;

                CustomFrame faqsFrame = new CustomFrame
                {
                    BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    HasShadow = false,
                    Padding = new Thickness(10, 5),
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                faqsFrame.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        // Mark property as none available and save to database.
                        if (App.PropertyService != null && this.Property != null)
                        {
                            // Zero is written before the save so that the stored property no
                            // longer reports any inspections.
                            this.Property.InspectionsAvailable = 0;
                            await App.PropertyService.SaveProperty(this.Property);
                            HideDialog();
                        }
                    })
                });

                Label faqsLabel = new Label
                {
                    Text = "OK",
                    TextColor = Color.White,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };

                faqsFrame.Content = faqsLabel;
                this.cvFooter.Content = faqsFrame;
            }
            catch (Exception e)
            {
                Logger.LogError("BookingView", "BuildNoTimes", e);
            }
        }

        /// <summary>
        /// Sends the booking request and turns the reply status into the next popup screen. The
        /// popup is hidden while the call is awaited. Except for the Ok branch, which hands off to
        /// BuildConfirmation, each branch ends by building a screen that sets frPopUp visible
        /// again.
        /// </summary>
        private async Task SubmitRequest(RequestType requestType)
        {
            try
            {
                // Hidden first so the previous screen is not left showing while the server call is
                // pending.
                this.frPopUp.IsVisible = false;

                BookingResponse response = await vm.SubmitBookingRequestToServer(requestType);

                // A missing reply is shown as a generic failure, and the switch is skipped.
                if (response == null)
                {
                    BuildFailedRequest("Sorry we couldn't process your request");
                    return;
                }
                
                switch (response.Status)
                {
                    // Both statuses share one block. The enquiry data is restored and the property
                    // is removed from saved before OnBookingProcessed fires, and the failure
                    // message is built last.
                    case ResponseStatus.AlreadyRegistered:
                    case ResponseStatus.ActiveEnquiry:

                        // Restore active enquiry data.
                        await App.EnquiryService.GetEnquiryData(response.EnquiryID);

                        // Remove property from saved.
                        await App.PropertyService.RemoveProperty(this.Property);

                        // Go to active enquiry page.
                        OnBookingProcessed?.Invoke(response, null);

                        BuildFailedRequest("Sorry we couldn't process your request as you have an existing enquiry on this property.");

                        break;
                    // OnList is cleared and saved before listeners are told, so they see the
                    // updated property.
                    case ResponseStatus.PropertyNotListed:
                        this.Property.OnList = false;
                        await App.PropertyService.SaveProperty(this.Property);

                        OnBookingProcessed?.Invoke(response, null);

                        BuildFailedRequest("Sorry we couldn't process your request as the property is no longer listed.");
                        break;
                    // Any of the three validation statuses opens the form for missing details
                    // instead of a failure message.
                    case ResponseStatus.InvalidFirstLastName:
                    case ResponseStatus.InvalidEmail:
                    case ResponseStatus.InvalidMobile:
                        
                        BuildMoreInfoRequired(requestType);

                        break;
                    case ResponseStatus.TimeNoLongerAvailable:
                        // A new time is picked only when the selected day has disappeared from
                        // AvailableDays. If that day is still listed, or the first day has no
                        // times, control falls through to the failure message.
                        if (vm.AvailableDays != null && vm.AvailableDays.Count > 0)
                        {
                            // Try select first available day.
                            if (!vm.AvailableDays.Any(day => day.AvailableDay == vm.SelectedDay))
                            {                                
                                // For example, if SelectedDay was a day the server no longer
                                // returns, day 0 and its time 0 become the new selection.
                                AvailableDayModel firstDay = vm.AvailableDays[0];
                                vm.SelectedDay = firstDay.AvailableDay;

                                if (firstDay.AvailableTimes?.Count > 0)
                                {
                                    // Select first day and time.
                                    vm.SelectedTime = firstDay.AvailableTimes[0].StartDayTime;
                                    vm.SelectedItem = firstDay.AvailableTimes[0];

                                    BuildNewTimes("The time you selected is no longer available, press OK to select a new time.", requestType);

                                    // Returning here skips the failure message below, so only the
                                    // new-times screen is shown.
                                    return;
                                }
                            }
                        }

                        BuildFailedRequest("Sorry the time you selected is no longer available");
                        break;
                    case ResponseStatus.TimesNowAvailable:
                        // The number of available days from the reply is stored as the property's
                        // inspection count.
                        this.Property.InspectionsAvailable = response.AvailableDays.Count;
                        await App.PropertyService.SaveProperty(this.Property);

                        // A time picked from them is booked: asking for times again would only
                        // answer TimesNowAvailable again.
                        BuildNewTimes("There are now times available to inspect this property, press OK to view times.", RequestType.Register);

                        break;
                    case ResponseStatus.Ok:

                        // The property leaves the saved list once the booking succeeds, and then
                        // the confirmation is built with the same property and request type.
                        await App.PropertyService.RemoveProperty(this.Property);
                        BuildConfirmation(response, this.Property, requestType);

                        break;
                    default:

                        BuildFailedRequest("Sorry we couldn't process your request.");

                        break;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("BookingView", "SubmitRequest", e);
            }
        }

        /// <summary>
        /// Shows the given text with an OK button, and OK calls OnBookingRequestProcessed. The
        /// body, footer and visibility are all replaced, so whatever screen was there before is
        /// discarded.
        /// </summary>
        private void BuildFailedRequest(string errorReason)
        {
            try
            {
                StackLayout failedStack = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(20,10,20,20),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var label = new Label
                {
                    Text = errorReason,
                    TextColor = Colors.DarkGrey,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                failedStack.Children.Add(label);

                // Replaces the whole body, so any earlier picker or form is dropped.
                this.cvFrameContent.Content = failedStack;

                CustomFrame faqsFrame = new CustomFrame
                {
                    BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    HasShadow = false,
                    Padding = new Thickness(10, 5),
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                faqsFrame.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        OnBookingRequestProcessed();
                    })
                });

                Label faqsLabel = new Label
                {
                    Text = "OK",
                    TextColor = Color.White,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };

                faqsFrame.Content = faqsLabel;
                this.cvFooter.Content = faqsFrame;

                // The popup is shown only after both the body and footer are in place.
                this.frPopUp.IsVisible = true;
            }
            catch (Exception e)
            {
                Logger.LogError("BookingView", "BuildFailedRequest", e);
            }
        }

        /// <summary>
        /// Shows a prompt plus entries for first name, last name and email inside a scroll view,
        /// with a Re-Submit button that retries the same request type.
        /// </summary>
        private void BuildMoreInfoRequired(RequestType requestType)
        {
            try
            {
                StackLayout failedStack = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(20,10),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var label = new Label
                {
                    Text = "More information required!",
                    TextColor = Colors.DarkGrey,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                failedStack.Children.Add(label);

                label = new Label
                {
                    Text = "Please complete the missing fields.",
                    TextColor = Colors.DarkGrey,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                failedStack.Children.Add(label);

                // The ScrollView keeps the entries reachable when the keyboard or a small screen
                // leaves too little room. Its 10-unit bottom padding separates the last entry from
                // the footer.
                ScrollView scrollView = new ScrollView
                {
                    Padding = new Thickness(0,0,0,10)
                };
                StackLayout entryStack = new StackLayout
                {
                    Spacing = 0
                };

                // The entries appear in call order: first name, last name, then email. Each is
                // bound to the property name given in the third argument.
                BuildCustomEntryFrame(entryStack, "FIRST NAME", "FirstName");
                BuildCustomEntryFrame(entryStack, "LAST NAME", "LastName");
                BuildCustomEntryFrame(entryStack, "EMAIL", "Email");

                scrollView.Content = entryStack;

                failedStack.Children.Add(scrollView);

                this.cvFrameContent.Content = failedStack;

                CustomFrame faqsFrame = new CustomFrame
                {
                    BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    HasShadow = false,
                    Padding = new Thickness(10, 5),
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // SaveUser is awaited before the resubmit, so the request goes out with the edited
                // details. If the server still rejects them, SubmitRequest builds this same form
                // again.
                faqsFrame.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        // Save updated user
                        await vm.SaveUser();

                        // Resubmit request.
                        await this.SubmitRequest(requestType);

                    })
                });

                Label faqsLabel = new Label
                {
                    Text = "Re-Submit",
                    TextColor = Color.White,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };

                faqsFrame.Content = faqsLabel;
                this.cvFooter.Content = faqsFrame;

                this.frPopUp.IsVisible = true;
            }
            catch (Exception e)
            {
                Logger.LogError("BookingView", "BuildMoreInfoRequired", e);
            }
        }

        /// <summary>
        /// Appends two children to the given stack: a caption label and a framed entry bound to
        /// bindingName. Nothing is returned, and the order of calls sets the order of the fields.
        /// </summary>
        private void BuildCustomEntryFrame(StackLayout stack, string label, string bindingName)
        {
            try
            {

                var widgetLabel = new Label
                {
                    Text = label,
                    TextColor = Colors.DarkGrey,
                    FontSize = 12,
                    VerticalTextAlignment = TextAlignment.End,
                    HeightRequest = 30
                };
                stack.Children.Add(widgetLabel);

                // The 5-unit top margin separates the frame from its caption, and the 30-unit
                // height matches the caption label.
                var entryFrame = new CustomFrame
                {
                    BorderColor = Colors.Grey,
                    HasShadow = false,
                    Padding = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    HeightRequest = 30,
                    Margin = new Thickness(0,5,0,0)
                };

                var entry = new CustomEntry();
                // The path is resolved against the BindingContext that the entry inherits once it
                // is in the view. Entry.Text binds two-way by default, so typed text is written
                // back to the bound property.
                entry.SetBinding(Entry.TextProperty, new Binding(bindingName));
                entry.TextColor = Colors.DarkGrey;
                entry.HideBorder = true;
                entry.HorizontalTextAlignment = TextAlignment.Start;

                entryFrame.Content = entry;
                stack.Children.Add(entryFrame);
            }
            catch (Exception e)
            {
                Logger.LogError("BookingView", "BuildCustomEntryFrame", e);
            }
        }

        /// <summary>
        /// Shows a message with an OK button that rebuilds the time list through BuildTimes,
        /// passing on the request type given here.
        /// </summary>
        private void BuildNewTimes(string errorReason, RequestType requestType)
        {
            try
            {
                StackLayout failedStack = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(20,10),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };

                var label = new Label
                {
                    Text = errorReason,
                    TextColor = Colors.DarkGrey,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                failedStack.Children.Add(label);

                this.cvFrameContent.Content = failedStack;

                CustomFrame faqsFrame = new CustomFrame
                {
                    BackgroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    HasShadow = false,
                    Padding = new Thickness(10, 5),
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                faqsFrame.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        //Reload times.
                        BuildTimes(requestType);
                    })
                });

                Label faqsLabel = new Label
                {
                    Text = "OK",
                    TextColor = Color.White,
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };

                faqsFrame.Content = faqsLabel;
                this.cvFooter.Content = faqsFrame;

                // Made visible again because SubmitRequest hid the popup before awaiting the
                // server.
                this.frPopUp.IsVisible = true;
            }
            catch (Exception e)
            {
                Logger.LogError("BookingView", "BuildNewTimes", e);
            }
        }
    }
}
