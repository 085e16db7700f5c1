/*
 * After a booking request returns, BookingView brings the local enquiry, inspection and calendar
 * records in line with the server response, then briefly shows a confirmation before handing
 * control back to its parent. Separately, it shows a loading indicator while the view model
 * fetches available times and prequal questions, then picks which panel to build. Both methods are
 * async void, so callers cannot await them, and exceptions are caught and logged here. The view
 * model vm supplies the old inspection and enquiry IDs that decide which record updates run.
 */
using System;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.View.ContentViews.Inspections;
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    public partial class BookingView : ContentView
    {
        /// <summary>
        /// Compares vm.OldInspectionID with response.InspectionID to choose one of three update
        /// paths; equal IDs skip all inspection and calendar work. For example, old 0 and new 42
        /// adds a calendar entry for inspection 42.
        /// </summary>
        public async void BuildConfirmation(BookingResponse response, PropertyModel property, RequestType requestType)
        {
            try
            {
                // The stored enquiry is updated first, so its status and inspection link match the
                // response whichever branch follows; a missing enquiry is skipped.
                var ei = await App.EnquiryService.GetEnquiry(response.EnquiryID);
                if (ei != null)
                {
                    ei.InspectionStatusID = response.InspectionStatus;
                    ei.InspectionID = response.InspectionID;
                    await App.EnquiryService.UpdateEnquiry(ei);
                }

                if (vm.OldInspectionID != response.InspectionID)
                {
                    // No old inspection so adding new
                    if (vm.OldInspectionID == 0 && response.InspectionID > 0)
                    {
                        var ins = await App.InspectionService.GetInspection(response.InspectionID);
                        await App.InspectionService.AddOrUpdateCalendarEntry(ins, property);
                    }
                    // Old inspection replaced by a new one
                    else if (vm.OldInspectionID > 0 && response.InspectionID > 0)
                    {
                        // The old calendar entry is deleted using the saved vm.OldInspectionID
                        // rather than a fetched record.
                        await App.InspectionService.RemoveInspection(vm.OldInspectionID);

                        var ins = await App.InspectionService.GetInspection(response.InspectionID);
                        await App.CalendarService.DeleteCalendarEntry(vm.OldInspectionID);

                        await App.InspectionService.AddOrUpdateCalendarEntry(ins, property);

                        // Only a Register request also removes the enquiry stored under
                        // vm.OldEnquiryID; other request types leave it in place.
                        if (requestType == RequestType.Register)
                            await App.EnquiryService.RemoveEnquiry(vm.OldEnquiryID);
                        ins = null;
                    }

                    // Old inspection but no new one, enquiry cancelled
                    else if (vm.OldInspectionID > 0 && response.InspectionID == 0)
                    {
                        // Unlike the replacement branch, the old inspection is kept and marked
                        // cancelled with the response's status, and only its calendar entry is
                        // deleted.
                        var ins = await App.InspectionService.GetInspection(vm.OldInspectionID);
                        ins.IsCancelled = true;
                        ins.EnquiryInspectionStatus = response.InspectionStatus;
                        await App.InspectionService.UpdateInspection(ins);

                        await App.CalendarService.DeleteCalendarEntry(ins.ID);
                        ins = null;
                    }
                }

                // Request types not listed below leave the message empty, so only the tick image
                // shows.
                string message = "";
                switch (requestType)
                {
                    case RequestType.Register:
                        message = $"{Culture.Inspection} booked";
                        break;
                    case RequestType.Cancel:
                        message = "Booking cancelled";
                        break;
                    case RequestType.Change:
                        message = "Booking changed";
                        break;
                    case RequestType.CancelEnquiry:
                    case RequestType.ChangeEnquiry:
                        message = "Enquiry submitted";
                        break;
                }

                var stackBookingMessage = new StackLayout() { Spacing = 10, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand };

                var imgBookingMessage = new Image()
                {
                    Source = "tick_orange.png",
                    HeightRequest = 60,
                    Aspect = Aspect.AspectFit,
                };

                var lblBookingMessage = new Label()
                {
                    Text = message,
                    TextColor = Colors.DarkGrey,
                    FontSize = 20,
                    LineBreakMode = LineBreakMode.WordWrap,
                    HorizontalTextAlignment = TextAlignment.Center,
                };

                stackBookingMessage.Children.Add(imgBookingMessage);
                stackBookingMessage.Children.Add(lblBookingMessage);

                frConfirmation.Content = stackBookingMessage;
                frConfirmation.IsVisible = true;
                // The confirmation stays up a moment so it can be read before the parent moves on.
                await Task.Delay(1000);

                // Notify parent that booking processing is complete
                OnBookingRequestProcessed();

                // Once the parent has been notified, the confirmation is hidden and frPopUp is
                // shown again.
                frConfirmation.IsVisible = false;
                frPopUp.IsVisible = true;
            }
            catch (Exception ex)
            {
                // An exception at any earlier step ends here, so the confirmation may never appear
                // and the parent is not notified.
                Logger.LogError("BookingView", "BuildConfirmation", ex);
            }
        }

        /// <summary>
        /// A spinner fills cvFrameContent while the times load, and is then replaced by one of
        /// three layouts.
        /// </summary>
        public async void PopulatePropertyTimes()
        {
            try
            {
                vm.LoadingTimes = true;
                
                var sbLoadingTimes = new StackLayout()
                {
                    Spacing = 10,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 60,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                var aiBusy = new ActivityIndicator()
                {
                    Color = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    IsRunning = true,
                    IsVisible = true,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 20
                };
                sbLoadingTimes.Children.Add(aiBusy);
                var lblBusy = new Label()
                {
                    Text = "Loading times",
                    TextColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                };

                sbLoadingTimes.Children.Add(lblBusy);
                cvFrameContent.Content = sbLoadingTimes;

                // The two server calls run one after the other, and both finish before
                // vm.AvailableDays is checked below.
                await vm.GetAvailableTimesFromServer();
                await vm.GetPrequalQuestions();
                vm.LoadingTimes = false;

                // An existing inspection is shown only when it has an ID, its status value is
                // below 1000, it is not CancelledInterested, and its date is still ahead;
                // otherwise times are offered.
                if (vm.InspectionID > 0 &&
                    (int)vm.InspectionStatus < 1000 &&
                    vm.InspectionStatus != InspectionStatus.CancelledInterested &&
                    vm.InspectionDate > DateTime.Now)
                {
                    BuildExistingInspection();
                }
                else
                {
                    // showTimesNotSuitable is set before BuildTimes runs for a new registration;
                    // with no days, BuildNoTimes is used instead.
                    if (vm.AvailableDays.Count > 0) {
                        showTimesNotSuitable = true;
                        BuildTimes(RequestType.Register);
                    }
                    else
                        BuildNoTimes();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("BookingView", "PopulatePropertyTimes", ex);
            }
        }
    }
}
