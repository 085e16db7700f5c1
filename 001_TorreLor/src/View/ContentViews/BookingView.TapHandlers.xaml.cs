/*
 * Handles the taps and focus events of the booking dialog: changing, cancelling, clearing
 * inspections, marking a request processed, applying and closing. The handlers share the view
 * model `vm`, the bound `Property` and the `isNavigating` flag, and most of them end by hiding the
 * dialog.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.ContentViews;
using TorreLor.Extensions;
using TorreLor.CustomRenderers;

namespace TorreLor.View.ContentViews
{
    public partial class BookingView : ContentView
    {
        /// <summary>
        /// Defaults to null; every change of the bound value is passed to OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty PropertyProperty = BindableProperty.Create(nameof(Property),
                                                                                         typeof(PropertyModel), typeof(BookingView), null, BindingMode.OneWay,
                                                                                         propertyChanged: OnPropertyChanged);

        /// <summary>
        /// If AvailableDays or its first day's AvailableTimes is empty, indexing throws, and the
        /// exception is logged instead of times being built.
        /// </summary>
        private void OnChangeTapped()
		{
            try
            {
                //Set default start day selection times
                AvailableDayModel dayTime = vm.AvailableDays[0];
                vm.SelectedDay = dayTime.AvailableDay;
                vm.SelectedTime = dayTime.AvailableTimes[0].StartDayTime;
                vm.SelectedItem = dayTime.AvailableTimes[0];

                BuildTimes(RequestType.Change);
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(BookingView), "frChange Command", ex);
            }
        }

        private async void OnCancelTapped()
		{
            await SubmitRequest(RequestType.Cancel);
        }

        private async void OnClearInspectionsTapped()
		{
            // With no property service or no bound property, nothing is saved and the dialog stays
            // open.
            if (App.PropertyService != null && Property != null)
            {
                Property.InspectionsAvailable = 0;
                await App.PropertyService.SaveProperty(Property);

                HideDialog();
            }
		}

        private void OnProcessedTapped()
		{
            OnBookingRequestProcessed();
        }

        private async void OnPopUpInputUnfocused(object sender, FocusEventArgs e)
		{
            // Unfocusing moves the popup frame back to offset (0, 0) over 100 ms.
            await frPopUp.TranslateTo(0, 0, 100);
        }

        private async void OnPopUpMessageUnfocused(object sender, FocusEventArgs e)
		{
            await frPopUp.TranslateTo(0, 0, 100);
        }

        private async void OnApplyTapped()
		{
            try
            {
                // The flag stops a second tap from starting another apply while the awaited calls
                // are still running.
                if (isNavigating)
                    return;

                isNavigating = true;

                //2-Apply
                if (vm.Property.ApplyWith2Apply)
                {
                    // Applications are enabled for the user before the custom link is opened.
                    if (!App.User.AppEnabled)
                        await Services.UserService.Instance.EnableTAApplications(App.User.UserID);

                    await TwoApplyService.OpenTwoApplyCustomLink(vm.Property.ID);
                    isNavigating = false;
                    HideDialog();
                    return;
                }

                //Check for pre-approved apply link
                var result = OpenApplyLink(vm.Property.ApplyLink);
                // A true result means the apply link was opened, so the PDF email step is skipped.
                if (result)
                {
                    isNavigating = false;
                    HideDialog();
                    return;
                }

                isNavigating = false;

                vm.Processing = true;
				var success = await App.ApplicationService.EmailPDFApplication(vm.Property.ID);
				// A failure waits one second before the failure message is built.
				if (!success)
					await Task.Delay(1000);

                BuildEmailPDFApplicationMessage(success);
				vm.Processing = false;
			}
            catch (Exception ex)
            {
                Logger.LogError(nameof(BookingView), "BuildRequireAppPreApproval - TapGestureRecognizer", ex);
                // Processing is only true once the email step has started, so the failure message
                // is shown only for errors from that step.
                if (vm.Processing)
                {
                    vm.Processing = false;
                    BuildEmailPDFApplicationMessage(false);
                }
            }
            isNavigating = false;
        }

        private void OnCloseTapped()
		{
            HideDialog();
        }
    }
}
