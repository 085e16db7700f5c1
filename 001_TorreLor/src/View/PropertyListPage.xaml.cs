/*
 * Code-behind for a Xamarin.Forms property list page that hosts booking, new-feature and feedback
 * pop-up views over the list and sends their events back to a shared view model. The constructor
 * creates the view model and hands it ShowBooking as the callback that opens the booking pop-up.
 * It then wires the booking events and starts a background check that decides whether to ask for
 * an app rating. Each pop-up's DialogClosed and OnDimmingMenu handlers toggle vm.DimmingMenu and
 * slide imgRecommended 70 units right or back to 0. OnBookingProcessed answers a finished booking
 * with a toast or alerts and then refreshes the list.
 */
using FFImageLoading.Forms;
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.ContentViews;
using TorreLor.ViewModel;
using UserDialogs = Acr.UserDialogs.UserDialogs;
using System;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace TorreLor.View
{
    public partial class PropertyListPage : ContentPage
    {
        /// <summary>
        /// Assigned once in the constructor and used by every pop-up handler to toggle DimmingMenu
        /// and IsBusy.
        /// </summary>
        readonly PropertyListPageViewModel vm;

        public PropertyListPage()
        {
            // An exception in any step is tracked instead of thrown, so the page still constructs,
            // but the steps after the failing one are skipped.
            try
            {
                InitializeComponent();
                // The view model gets this page and ShowBooking, so it can open the booking pop-up
                // for a chosen property.
                BindingContext = vm = new PropertyListPageViewModel(this, ShowBooking);
                AddBookingEvents();
                // Returns at once; the rating check runs on a worker thread.
                PopUpDialog();

                App.FacebookSetUserID(App.User.UserID.ToString());
                App.FacebookLogEvent("PropertyListPage");
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.OnAppearing();
        }

        /// <summary>
        /// Returns true, consuming the back press and setting App.DialogBack, when the booking or
        /// feedback view is open; the booking view is checked first, and only when neither is
        /// visible does default navigation run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (cvBookingView.IsVisible)
            {
                cvBookingView.CloseBookingPopUp();
                App.DialogBack = true;
            }
            else if (cvFeedbackView.IsVisible)
            {
                // Closing is async and queued on the main thread, so this method returns true
                // before the feedback view has finished closing.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await cvFeedbackView.CloseFeedbackPopUp();
                });
                App.DialogBack = true;
            }
            else
                return base.OnBackButtonPressed();

            return true;
        }

        #region Popup

        /// <summary>
        /// Property is set first so whichever mode is shown can read it. The pre-approval call is
        /// only awaited when EnableAppPreApproval is true. For example, EnableAppPreApproval false
        /// with InspectionsAvailable 0 gives the request-times mode.
        /// </summary>
        async Task ShowBooking(PropertyModel property)
        {
            cvBookingView.Property = property;
            if (property.EnableAppPreApproval && !await App.BookingService.CheckPreApproval(property))
            {
                cvBookingView.ShowRequireAppPreApproval();
            }
            else if (property.InspectionsAvailable == 0)
                cvBookingView.ShowBookingPopUpForRequestTimes();
            else
                cvBookingView.ShowBookingPopUp();

            // Made visible only after the mode has been chosen.
            cvBookingView.IsVisible = true;
        }

        #region Booking

        void AddBookingEvents()
        {
            try
            {
                cvBookingView.OnBookingProcessed += OnBookingProcessed;
                cvBookingView.DialogClosed += async (sender, e) =>
                {
                    var particulars = (PropertyModel)sender;
                    // Only the visibility change is queued on the main thread; the dimming reset
                    // and the animation run in the handler itself.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        cvBookingView.IsVisible = false;
                    });

                    vm.DimmingMenu = false;
                    // Moves the image back to its origin over 200 ms.
                    await imgRecommended.TranslateTo(0, 0, 200, Easing.Linear);
                };
                cvBookingView.OnDimmingMenu += async (sender, e) =>
                {
                    vm.DimmingMenu = true;
                    // Shifts the image 70 units right over 200 ms while the menu is dimmed.
                    await imgRecommended.TranslateTo(70, 0, 200, Easing.Linear); };
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertyListPage", "AddBookingEvents", ex);
            }
        }
        #endregion

        #region New Feature

        /// <summary>
        /// Handlers are attached on each call, before the view is shown.
        /// </summary>
        void PopUpNewFeature()
        {
            AddNewFeatureEvents();
            cvNewFeatureView.IsVisible = true;
            cvNewFeatureView.ShowNewFeaturePopUp();
        }

        void AddNewFeatureEvents()
        {

            cvNewFeatureView.DialogClosed += async (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cvNewFeatureView.IsVisible = false;
                });

                vm.DimmingMenu = false;
                await imgRecommended.TranslateTo(0, 0, 200, Easing.Linear);
            };

            cvNewFeatureView.OnDimmingMenu += async (sender, e) =>
            {
                vm.DimmingMenu = true;
                await imgRecommended.TranslateTo(70, 0, 200, Easing.Linear);
            };
        }

        #endregion

        #region Feedback
        void PopUpDialog()
        {
            // Task.Run keeps the settings and inspection lookups off the constructor's thread.
            Task.Run(async () =>
            {
                if (await SettingService.Instance.GetAppReviews())
                    await PopUpFeedback();
            });
        }

        async Task PopUpFeedback()
        {
            try
            {
                // Prompts only when the last rating activation is over 7 days old and the earlier
                // response ranks below ThreeStar. For example, an activation 10 days ago with a
                // lower response continues on to fetch inspections.
                if (App.User.LastRatingActivatedUTC < DateTime.UtcNow.AddDays(-7) && App.User.RatingResponse < RatingResponse.ThreeStar)
                {
                    var inspections = await App.InspectionService.GetInspections(false);
                    if (inspections != null)
                    {
                        // One matching inspection is enough. It must come from the TenantApp
                        // source and have a status ordinally between TenantNoResults and Open
                        // inclusive. It must also have ended within the last 7 days and started
                        // after the user's DataExpiryUTC.
                        if (inspections.Any(i => i.InspDetail.EnquirySource == "TenantApp" &&
                                                 i.InspDetail.EnquiryInspectionStatus >= InspectionStatus.TenantNoResults && i.InspDetail.EnquiryInspectionStatus <= InspectionStatus.Open &&
                                                 i.InspDetail.EndDayTimeUTC > DateTime.UtcNow.AddDays(-7) && i.InspDetail.StartDayTimeUTC > App.User.DataExpiryUTC))
                        {
                            // This code runs on the Task.Run thread, so the UI work is queued onto
                            // the main thread.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // Android shows the in-app feedback view, iOS asks the platform
                                // for a review through DependencyService, and any other platform
                                // shows nothing.
                                if (DeviceInfoService.IsAndroid)
                                {
                                    AddFeedbackEvents();
                                    cvFeedbackView.IsVisible = true;
                                    await cvFeedbackView.ShowFeedbackPopUp(RatingActivated.Auto);
                                }
                                else if (DeviceInfoService.IsIOS)
                                    DependencyService.Get<IRequestAppReview>().RequestReview();
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertyListPage", "PopUpFeedback", ex);
            }
        }

        /// <summary>
        /// Called each time PopUpFeedback shows the view on Android.
        /// </summary>
        void AddFeedbackEvents()
        {
            cvFeedbackView.DialogClosed += async (sender, e) =>
           {
               Device.BeginInvokeOnMainThread(() =>
               {
                   cvFeedbackView.IsVisible = false;
               });
               vm.DimmingMenu = false;
               await imgRecommended.TranslateTo(0, 0, 200, Easing.Linear);
           };

            cvFeedbackView.OnDisableAutoPopup += (s, e) =>
            {
                DialogService.ShowToast("The rating dialog won't be shown again");
            };

            cvFeedbackView.OnDimmingMenu += async (sender, e) =>
            {
                vm.DimmingMenu = true;
                await imgRecommended.TranslateTo(70, 0, 200, Easing.Linear);
            };
        }

        #endregion

        #endregion

        /// <summary>
        /// This handler is async void, so the IsBusy guard drops a second call that arrives while
        /// one is still running, and the finally block clears the flag.
        /// </summary>
        private async void OnBookingProcessed(object sender, EventArgs e)
        {
            if (vm.IsBusy)
                return;

            try
            {
                vm.IsBusy = true;

                // A null response still hides the pop-up and clears dimming, but it skips the
                // alerts and the list refresh.
                var response = (BookingResponse)sender;
                vm.DimmingMenu = false;
                Device.BeginInvokeOnMainThread(() => { cvBookingView.IsVisible = false; });

                if (response != null)
                {
                    var toastDesc = "Moved property to Activity 'Cancelled'";

                    // Statuses above Request are treated as a cancellation and only get a
                    // toast; Request and lower statuses fall through to the requested or booked alerts.
                    if (response?.InspectionStatus > InspectionStatus.Request)
                        DialogService.ShowToast(toastDesc);
                    else
                    {
                        // Backend use multiple status for times not suitable, agency selected times not suitable and request times rejected. It does not mean the %s is unsuccessful
                        if (response.InspectionStatus == InspectionStatus.TimesNotSuitable || cvBookingView?.Property?.InspectionsAvailable == 0)
                            await DisplayAlert("Requested", "The enquiry has been sent to the agency. Please check for updates from Activity tab.", "OK");
                        else
                        {
                            // With two buttons, DisplayAlert returns true for "Show me".
                            var hasMoreTime = await DisplayAlert("Booked", $"Make the most out of your day! Book more {Culture.Inspections.ToLower()} for nearby properties with {Culture.Inspections.ToLower()} around this time.", "Show me", "Cancel");

                            if (hasMoreTime)
                            {
                                var bookingTime = response.InspectionDateTimeUTC;
                                // Converting to local time before taking Date makes the list open
                                // on the user's calendar day. For example, 23:30 UTC can fall on
                                // the next day locally.
                                bookingTime = bookingTime.ToLocalTime();

                                await NavigationService.NavigateToInspectionListPage(bookingTime.Date);
                            }
                            else
                                await DisplayAlert("Booked", $"{Culture.Inspection} has been booked. Please check for updates from Activity tab.", "OK");
                        }
                    }

                    // Runs after every non-null response, whichever toast or alert path was taken.
                    await vm.PopulateSearchItemListAsync(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertyListPage", "cvBookingView.OnBookingProcessed", ex);
            }
            finally
            {
                vm.IsBusy = false;
            }
        }
    }
}
