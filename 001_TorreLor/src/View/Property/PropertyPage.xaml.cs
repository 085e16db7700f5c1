/*
 * Shows one property listing and connects its child views and commands through a single
 * PropertyPageViewModel. The constructor fills the view model and builds its commands, sets it as
 * the binding context before InitializeComponent, and then hooks events on the booking, summary,
 * unsubscribe and ride-share views. Those views report back through events that set the view
 * model's dimming flag, hide the view that raised them or refresh the summary. Most navigation
 * paths share the isNavigating flag, so repeated taps open at most one page; OnAppearing clears
 * the flag when the page is shown again. Changes to the property, enquiry or hide state reach
 * outside listeners through InvokePropertyUpdated.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Model;
using System;
using Xamarin.Forms.Maps;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Essentials;
using TorreLor.Services;
using PCLStorage;
using TorreLor.CustomRenderers;
using System.Linq;
using TorreLor.View.Property;
using TorreLor.Helpers;
using TorreLor.Extensions;
using TorreLor.CustomRenderers.Maps;
using TorreLor.ViewModel.Property;

namespace TorreLor.View.Property
{
    public partial class PropertyPage : ContentPage
    {
        /// <summary>
        /// Raised by InvokePropertyUpdated with the current PropertyModel as sender and null
        /// arguments whenever the enquiry, status, hide state or image view changes the property.
        /// </summary>
        public event EventHandler OnPropertyUpdated;
        /// <summary>
        /// Raised after a successful booking, once the toast or dialogs have finished, with the
        /// BookingResponse as sender and null arguments.
        /// </summary>
        public event EventHandler OnBookingProcessed;
        /// <summary>
        /// Null unless the two-argument constructor was used.
        /// </summary>
        Action<PropertyModel> callbackOnPropertyUpdated;
        /// <summary>
        /// Created only on iOS, and every use below sits behind an IsIOS check, so on other
        /// platforms it stays null.
        /// </summary>
        public SuburbMap PropertyMap;
        /// <summary>
        /// Rebuilt in each OnAppearing and deactivated in OnDisappearing, so the link is active
        /// only while the page is on screen.
        /// </summary>
        AppLinkEntry appLinkEntry;

        PropertyPageViewModel vm;

        /// <summary>
        /// Guard shared by the navigation commands. It is set before navigating and cleared when
        /// the page appears again; a few paths also clear it right after their awaited call
        /// returns.
        /// </summary>
        bool isNavigating = false;
        /// <summary>
        /// Separate guard for the More menu, so a second tap is ignored while the option list is
        /// built and the sheet is shown. It is cleared as soon as a choice returns, before the
        /// chosen action runs.
        /// </summary>
        bool moreClicked = false;

        /// <summary>
        /// Chains to the full constructor with no enquiry or inspection and only then stores the
        /// callback. The callback therefore receives updates only after construction has finished.
        /// </summary>
        public PropertyPage(PropertyModel property, Action<PropertyModel> callbackOnPropertyUpdated) : this(property, null, null)
        {
            this.callbackOnPropertyUpdated = callbackOnPropertyUpdated;
        }

        /// <summary>
        /// The enquiry and inspection may be null; the unsubscribe and summary sections below
        /// adjust to whichever ones are present.
        /// </summary>
        public PropertyPage(PropertyModel property, EnquiryModel enquiry, InspectionModel inspection)
        {
            // Hides the platform navigation bar for this page.
            NavigationPage.SetHasNavigationBar(this, false);
                        
            // The map is created before InitializeComponent so that AddiOSMapSection can place it
            // in the layout afterwards.
            if (DeviceInfoService.IsIOS)
            {
                PropertyMap = new SuburbMap();                
            }

            vm = new PropertyPageViewModel();
            vm.Property = property;
            vm.Enquiry = enquiry;
            vm.Inspection = inspection;

            // Only the first enquiry is adopted: once vm.Enquiry is set, later enquiries are
            // ignored here. Unlike ContactAgentView_OnEnquiryAdded, this path does not replace a
            // placeholder enquiry whose ID is 0.
            vm.OnEnquiryAddedCommand = new Command<EnquiryModel>((enq) =>
            {
                if (vm.Enquiry == null)
                {
                    vm.Enquiry = enq;
                    cvSummaryBookingView.Enquiry = enq;
                    cvSummaryBookingView.Show();
                    InvokePropertyUpdated();
                }
            });

            // Webpage links open in the system browser, and every other link type opens the in-app
            // video page. If an exception is thrown, the guard stays set until OnAppearing clears
            // it.
            vm.OpenVideoTourCommand = new Command(async () =>
            {
                try
                {
                    if (isNavigating) { return; }
                    isNavigating = true;

                    if (vm.Property.VideoTourLinkType == VideoTourLinkType.WebpageLink)
                    {
                        await Browser.OpenAsync(vm.Property.VideoTourLink);
                    }
                    else
                    {
                        await NavigationService.NavigateTo(new VideoTourPage(vm.Property), true);
                    }

                    isNavigating = false;
                }
                catch (System.Exception ex)
                {
                    Logger.LogError(nameof(PropertyPage), nameof(vm.OpenVideoTourCommand), ex);
                }
            });

            vm.PageTemplate_Title = vm.Property.Address;

            // Unhooks the iOS map handler before leaving, so the map no longer calls back into
            // this page. The guard is left set because the page is being popped.
            vm.PageTemplate_OnBackClicked = new Command(async () =>
            {
                if (isNavigating) { return; }
                isNavigating = true;

                if (DeviceInfoService.IsIOS) { PropertyMap.OnNativeMapLoaded -= PropertyMap_OnNativeMapLoaded; }

                await NavigationService.NavigateBack(true);
            });

            // The tenant-app sharing setting is awaited before the helper builds the option list.
            // The sheet result is matched against fixed labels, so a cancelled sheet or an
            // unmatched label does nothing.
            vm.PageTemplate_OnMoreClicked = new Command(async () =>
            {
                if (moreClicked) { return; }
                moreClicked = true;
                await vm.GetEnableTenantAppSharing();
                List<string> buttons = await PropertyPageActionSheetHelper.GetPropertyPageOptions(vm.Property);
                var action = await DialogService.DisplayActionSheet("Choose Action", buttons.ToArray());
                moreClicked = false;

                // These labels must match the option text returned by
                // PropertyPageActionSheetHelper exactly, or the choice falls through without
                // effect.
                switch (action)
                {
                    case "Apply with 2Apply":
                        await OnApplyClicked();
                        break;
                    case "Show Directions To Property":
                        await new GetDirection().DirectionAsync(property);
                        break;

                    case "Review Property":
                        NavigateToReviewPage();
                        break;

                    case "Share Property":
                        await Services.PropertyService.Instance.ShareProperty(property);
                        break;

                    case "Hide Property":
                        // HideProperty and UnHideProperty are async void, so the menu command
                        // returns without waiting for them.
                        HideProperty();
                        break;

                    case "Un-Hide Property":
                        UnHideProperty();
                        break;

                    case "Show My Gallery for This Property":
                        await ShowGallery();
                        break;
                }
            });

            // The binding context is set before InitializeComponent so bindings resolve against
            // the filled view model while the XAML loads.
            BindingContext = vm;

            InitializeComponent();

            if (DeviceInfoService.IsIOS) { AddiOSMapSection(); }

            // These methods hook events on named XAML elements and read vm.Property, so they must
            // run after InitializeComponent and after the view model is filled.
            AddGestures();
            AddBookingEvents();
            AddUnsubscribeEvents();
            BuildFeatureList();
            AddRideShareEvents();

            // Subscribed after the map has been added to iOSMapSection, so the pin and region are
            // set once the native map reports it has loaded.
            if (DeviceInfoService.IsIOS) { PropertyMap.OnNativeMapLoaded += PropertyMap_OnNativeMapLoaded; }

            // Lets the image view push an updated property back into this page; see
            // PropertyImageView_OnPropertyUpdated.
            PropertyImageView.OnPropertyUpdated += PropertyImageView_OnPropertyUpdated;

            // Update property hit counts
            App.PropertyService.UpdatePropertyHitCount(property.ID);
        }

        protected override void OnAppearing()
        {
            // Releases the navigation guard for any path that left this page and has now come
            // back.
            isNavigating = false;
            base.OnAppearing();

            cvSummaryBookingView.OnAppearing();
            cvContactAgentView.OnAppearing();

            // A New property is marked Other the first time it is shown, and listeners are told at
            // once. The save runs on a pool thread and is not awaited, so a failure there does not
            // reach this page.
            if (vm.Property.Status == PropertyStatus.New)
            {
                vm.Property.Status = PropertyStatus.Other;
                InvokePropertyUpdated();

                // Do in another thread so that it doesn't block the view
                Task.Run(async () => await App.PropertyService.SaveProperty(vm.Property));
            }

            // Create link for this property
            String LinkId = $"http://www.rentalhub.example/PropertyId={vm.Property.ID.ToString()}";
            appLinkEntry = new AppLinkEntry
            {
                Title = vm.Property.Address,
                Description = vm.Property.Description,
                AppLinkUri = new Uri(LinkId, UriKind.RelativeOrAbsolute),
                IsLinkActive = true
            };

            // Only a URL that contains a scheme separator becomes a Uri thumbnail; a relative or
            // local name leaves the entry without a thumbnail.
            if (vm.Property.MainImageThumbnailURL.Contains("://"))
            {
                appLinkEntry.Thumbnail = ImageSource.FromUri(new Uri(vm.Property.MainImageThumbnailURL));
            }

            appLinkEntry.KeyValues.Add("contentType", "Property");
            appLinkEntry.KeyValues.Add("appName", "TenantApp");
            appLinkEntry.KeyValues.Add("companyName", "Sample Realty Co");

            // Clears the service's pending app link URI once this page has appeared.
            AppLinkService.Instance.ApplinkUri = null;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (appLinkEntry != null)
            {
                // Deactivates the link when the page leaves the screen; it is reactivated in the
                // next OnAppearing.
                appLinkEntry.IsLinkActive = false;
            }
        }

        /// <summary>
        /// An open booking or unsubscribe dialog is closed first and the press is consumed by
        /// returning true, with App.DialogBack set. Otherwise the iOS map handler is unhooked and
        /// returning false lets the default back navigation run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (cvBookingView.IsVisible)
            {
                cvBookingView.CloseBookingPopUp();
                App.DialogBack = true;
                return true;
            }
            else if (cvUnsubscribeView.IsVisible)
            {
                cvUnsubscribeView.CloseUnsubscribePopUp();
                App.DialogBack = true;
                return true;
            }
            if (DeviceInfoService.IsIOS) { PropertyMap.OnNativeMapLoaded -= PropertyMap_OnNativeMapLoaded; }
            base.OnBackButtonPressed();
            return false;
        }
        /// <summary>
        /// Puts the map and a tap-catching StackLayout on top of each other in iOSMapSection. Both
        /// use proportional bounds 0,0,1,1, so each fills the section. The layout is added second,
        /// so it sits above the map, takes the taps and opens MapPage under the shared guard.
        /// </summary>
        private void AddiOSMapSection()
        {
            // Open map page on click - for iOS only
            var btnMapsTap = new StackLayout();
            btnMapsTap.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => {
                    if (isNavigating) { return; }
                    isNavigating = true;

                    await NavigationService.NavigateTo(new MapPage(vm.Property), true);
                })
            });

            AbsoluteLayout.SetLayoutBounds(PropertyMap, new Rectangle(0f, 0f, 1f, 1f));
            AbsoluteLayout.SetLayoutFlags(PropertyMap, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(btnMapsTap, new Rectangle(0f, 0f, 1f, 1f));
            AbsoluteLayout.SetLayoutFlags(btnMapsTap, AbsoluteLayoutFlags.All);

            iOSMapSection.Children.Add(PropertyMap);
            iOSMapSection.Children.Add(btnMapsTap);
        }

        /// <summary>
        /// Tapping the basic map overlay opens the full map page under the shared guard. Tapping
        /// the unsubscribe label shows the unsubscribe dialog on the main thread.
        /// </summary>
        void AddGestures()
        {
            slBasicMapOverlay.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (isNavigating) { return; }
                    isNavigating = true;
                    await NavigationService.NavigateTo(new MapPage(vm.Property), true);
                })
            });

            lblUnsub.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>                                       
                {                
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        cvUnsubscribeView.IsVisible = true;
                        cvUnsubscribeView.ShowUnsubscribePopUp();
                    });
                })
            });
        }

        /// <summary>
        /// Connects the summary and booking views. The summary view asks for a booking, and the
        /// booking view reports closing, dimming and results. The final lines push the initial
        /// inspection and enquiry into the summary view and show it. An exception while wiring is
        /// logged and skips the remaining steps.
        /// </summary>
        private void AddBookingEvents()
        {
            try
            {
                // Display the property booking view            
                cvSummaryBookingView.ShowBookingView += async (sender, e) =>
                {
                    // Guest users can't inspect, so show guest sign-up
                    if (App.User.IsGuestUser())
                    {
                        await UserService.Instance.CreateAccount();
                        return;
                    }

                    // The summary view passes the property as the event sender.
                    var property = (PropertyModel)sender;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // When pre-approval is enabled and the check fails, the booking view shows
                        // the pre-approval requirement instead of times. Otherwise the available
                        // count picks the pop-up: for example, InspectionsAvailable 0 opens the
                        // request-times pop-up and 3 opens the normal booking pop-up.
                        if (property.EnableAppPreApproval && !await App.BookingService.CheckPreApproval(property))
                        {
                            cvBookingView.IsVisible = true;
                            cvBookingView.ShowRequireAppPreApproval();
                        }
                        else
                        {
                            cvBookingView.IsVisible = true;
                            if (property.InspectionsAvailable == 0)
                            {
                                cvBookingView.ShowBookingPopUpForRequestTimes();
                            }
                            else
                            {
                                cvBookingView.ShowBookingPopUp();
                            }
                        }
                    });

                };

                // Closing the booking dialog hides the view on the main thread and clears the
                // dimming set by OnDimmingMenu.
                cvBookingView.DialogClosed += (object sender, EventArgs e) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        cvBookingView.IsVisible = false;
                    });
                    vm.DimmingMenu = false;
                };

                // Display summary view
                cvBookingView.OnBookingProcessed += async (object sender, EventArgs e) =>
                {
                    try
                    {
                        // The booking view passes a BookingResponse as sender. A null response
                        // only hides the view and clears the dimming; no message is shown and
                        // OnBookingProcessed is not raised.
                        var response = (BookingResponse)sender;
                        vm.DimmingMenu = false;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            cvBookingView.IsVisible = false;
                        });

                        // If booking was successful
                        if (response != null)
                        {
                            // Refresh enquiry/inspection info
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                cvSummaryBookingView.RebuildDisplay(response);
                            });

                            // Show toast or dialog
                            string ActivityTabcurrentUserLastUpdateMessage = "Moved property to Activity 'Cancelled'";
                            // This relies on the enum order. Any status at or above Confirmed
                            // counts as a cancellation and gets a toast. Lower statuses fall
                            // through to the dialogs below.
                            if (response?.InspectionStatus >= InspectionStatus.Confirmed)
                            {
                                // Display toast                        
                                DialogService.ShowToast(ActivityTabcurrentUserLastUpdateMessage, 5000);
                            }
                            else
                            {
                                // A TimesNotSuitable status, or a property with no available
                                // inspections, counts as a request, so a simple alert replaces the
                                // booked prompt.
                                if ((response.InspectionStatus == InspectionStatus.TimesNotSuitable) || (cvBookingView?.Property?.InspectionsAvailable== 0))
                                {
                                    await DisplayAlert("Requested", "The enquiry has been sent to the agency. Please check for updates from Activity tab.", "OK");
                                }
                                else
                                {
                                    // Show me returns true and opens the inspection list for the
                                    // booked day; Cancel shows a plain confirmation instead.
                                    if (await DisplayAlert("Booked", $"Make the most out of your day! Book more {Model.Culture.Inspections.ToLower()} " +
                                        $"for nearby properties with {Model.Culture.Inspections.ToLower()} around this time.", "Show me", "Cancel"))
                                    {
                                        // Open inspection list with provided inspection date
                                        var inspectionDateLocal = response.InspectionDateTimeUTC;
                                        // Converting to local time before taking the date can move
                                        // the day. For example, 23:00 UTC seen in a UTC+10 zone is
                                        // 09:00 on the following date, and that later date is the
                                        // one opened.
                                        inspectionDateLocal = inspectionDateLocal.ToLocalTime();
                                        await NavigationService.NavigateToInspectionListPage(inspectionDateLocal.Date);                                        
                                    }
                                    else
                                    {
                                        await DisplayAlert("Booked", $"{Model.Culture.Inspection} has been booked. Please check for updates from Activity tab.", "OK");                                        
                                    }
                                }
                            }

                            OnBookingProcessed?.Invoke(response, null);
                        }
                    }
                    catch(System.Exception ex)
                    {
                        Logger.LogError(nameof(PropertyPage), "cvBookingView.OnBookingProcessed", ex);
                    }
                };

                // Each dialog view raises OnDimmingMenu when it opens and DialogClosed when it
                // closes; the view model's DimmingMenu flag follows that pair.
                cvBookingView.OnDimmingMenu += (object sender, EventArgs e) =>
                {
                    vm.DimmingMenu = true;
                };

                // Seeds the summary view with the values passed to the constructor; later
                // enquiries replace these through the enquiry handlers.
                cvSummaryBookingView.Inspection = vm.Inspection;
                cvSummaryBookingView.Enquiry = vm.Enquiry;
                cvSummaryBookingView.Show();
            }
            catch (System.Exception ex)
            {
                Logger.LogError(nameof(PropertyPage), nameof(AddBookingEvents), ex);
            }
        }

        /// <summary>
        /// Wires the unsubscribe dialog the same way as the booking dialog, then decides whether
        /// the unsubscribe link is shown at all.
        /// </summary>
        private void AddUnsubscribeEvents()
        {
            cvUnsubscribeView.DialogClosed += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cvUnsubscribeView.IsVisible = false;
                });
                vm.DimmingMenu = false;
            };

            cvUnsubscribeView.OnUnsubProcessed += async (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cvUnsubscribeView.IsVisible = false;
                });
                vm.DimmingMenu = false;

                // The sender carries the result as a boxed bool. On success listeners are updated
                // and the stack returns to the root page; on failure only a toast is shown.
                if ((bool)sender)
                {
                    InvokePropertyUpdated();
                    await NavigationService.NavigateToRoot();
                }
                else
                {
                    DialogService.ShowToast("Unsubscribe failed", 5000);
                }
            };

            cvUnsubscribeView.OnDimmingMenu += (object sender, EventArgs e) =>
            {
                vm.DimmingMenu = true;
            };

            // Hide unsubscribe if there's no enquiry or inspection
            if (vm.Enquiry == null && vm.Inspection == null)
            {
                slUnsub.IsVisible = false;
            }

            // Hide unsubscribe text if Enquiry/Inspection is unsubscribed
            else if (vm.Enquiry?.ActiveState == ActiveState.Unsubscribed || ((vm.Inspection?.ID == 0 && vm.Enquiry?.ID == 0))) 
            {
                // The second test hides the link only when both IDs are 0. If either the enquiry
                // or the inspection is null, its ?.ID is null, which is not equal to 0, so that
                // half of the test is false.
                slUnsub.IsVisible = false;
            }
        }

        private async void ShowDirections()
        {            
            bool directionsOpen = false;
            Uri uriToOpen = null;
            var uri = "";

            var addr = System.Net.WebUtility.UrlEncode(vm.Property.Address);
            switch (Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    uri = $"http://maps.apple.com?daddr={addr}";
                    break;
                case Xamarin.Forms.Device.Android:
                    uri = $"google.navigation:q={addr}";
                    break;
                case Xamarin.Forms.Device.UWP:
                    uri = $"bingmaps:?rtp=~adr.{addr}";
                    break;
            }

            Uri.TryCreate(uri, UriKind.Absolute, out uriToOpen);
            if (uriToOpen != null)
            {
                try
                {
                    Device.OpenUri(uriToOpen);
                    directionsOpen = true;
                }
                catch { }
            }
            if (!directionsOpen)
                await DisplayAlert("Load Directions", "Directions to this property couldn't be loaded. Please try again later", "OK");
        }
        /// <summary>
        /// Guests are sent to account creation instead of the review page. The guard is not cleared
        /// here; it stays set until the page appears again.
        /// </summary>
        private async void NavigateToReviewPage()
        {
            if (isNavigating) { return; }
            isNavigating = true;

            try
            {
                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount();
                    return;
                }

                await NavigationService.NavigateTo(
                    new PropertyReviewPage(vm.Property, new Command(() =>
                    {                       
                    })), true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Reloads the user first, so the guest check and ConfirmOnHideProperty use fresh values.
        /// The confirmation is asked only once: after the user agrees, the flag is turned off and
        /// saved.
        /// </summary>
        private async void HideProperty()
        {
            if (isNavigating) { return; }
            isNavigating = true;

            try
            {
                await UserService.Instance.ReloadUser();

                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount();
                    return;
                }

                // Ask user confirmation before hiding propert
                if (App.User.ConfirmOnHideProperty)
                {
                    if(!(await DisplayAlert("Are you sure?", "If you hide this property, it won't show up in your search results", "I'm sure", "Cancel")))
                    {
                        return;
                    }

                    // Unset ConfirmOnHideProperty flag
                    App.User.ConfirmOnHideProperty = false;
                    await UserService.Instance.SaveUser();
                }

                // Set property attributes
                vm.Property.Deleted = true;
                // A hidden property is marked deleted and disliked before anything is saved, and
                // the binding is refreshed right away.
                vm.Property.LikeState = LikeState.Disliked;
                vm.NotifyPropertyChanged(nameof(vm.Property));
                
                // Hide property
                var enquiry = await App.EnquiryService.GetEnquiryOnPropertyFromServer(vm.Property.ID);
                // When the server has an enquiry on this property, unsubscribing it is the hide
                // path; otherwise the property itself is saved with the new flags.
                if (enquiry != null)
                {
                    await App.EnquiryService.UnsubscribeEnquiry(enquiry);
                }
                else
                {
                    await App.PropertyService.SaveAndUpdateProperty(vm.Property);
                }
                InvokePropertyUpdated();

                await NavigationService.NavigateBack(true);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                // Clears the guard on every exit, including the guest return, a cancelled
                // confirmation and a caught exception.
                isNavigating = false;
            }
        }

        /// <summary>
        /// Reverses HideProperty by clearing Deleted and setting LikeState to Neutral, then saves,
        /// notifies listeners and leaves the page. The guard is cleared only when the page appears
        /// again.
        /// </summary>
        async void UnHideProperty()
        {
            if (isNavigating) { return; }
            isNavigating = true;

            // Set property attributes
            vm.Property.Deleted = false;
            vm.Property.LikeState = LikeState.Neutral;

            // Save unhidden property
            await App.PropertyService.SaveAndUpdateProperty(vm.Property);            

            vm.NotifyPropertyChanged(nameof(vm.Property));
            InvokePropertyUpdated();

            await NavigationService.NavigateBack(true);
        }

        /// <summary>
        /// Opens this property's gallery under the shared guard, which OnAppearing releases on
        /// return.
        /// </summary>
        private async Task ShowGallery()
        {
            if (isNavigating)
                return;
            isNavigating = true;

            await NavigationService.NavigateTo(new PropertyGalleryPage(vm.Property.ID), true);
        }

        /// <summary>
        /// Runs once the iOS native map has loaded. It resets the map's search and suburb-circle
        /// state, adds a pin for this property, reads the first entry of PropertyPins as the centre
        /// and shows a region with a 500 metre radius around it before nudging the map.
        /// </summary>
        private void PropertyMap_OnNativeMapLoaded()
        {
            PropertyMap.OnNewPropertySearch?.Invoke();

            // This is important to reset for basic map, better to play it safe
            PropertyMap.SelectedProperty = null;
            PropertyMap.PreviousSuburbCircles = null;
            PropertyMap.OnCurrentSuburbCircleChanged?.Invoke();

            PropertyMap.Pins.Clear();
            PropertyMap.AddPropertyPin(vm.Property);

            MapSpan mapspan = MapSpan.FromCenterAndRadius(PropertyMap.PropertyPins[0].Pin.Position, new Distance(500));
            PropertyMap.MoveToRegion(mapspan);
            PropertyMap.NudgeMap();
        }

        /// <summary>
        /// The image view sends the updated property as sender, and it replaces the view model's
        /// copy. Whether the page then closes depends only on the property's Deleted flag.
        /// </summary>
        private async void PropertyImageView_OnPropertyUpdated(object sender, bool removeProperty)
        {
            var property = sender as PropertyModel;
            vm.Property = property;
            InvokePropertyUpdated();

            if (vm.Property.Deleted)
            {
                await NavigationService.NavigateBack(true);
            }
        }

        /// <summary>
        /// Same adoption as OnEnquiryAddedCommand, except that an enquiry with ID 0 may be replaced
        /// here.
        /// </summary>
        private void ContactAgentView_OnEnquiryAdded(object sender, PropertyChangingEventArgs e)
        {
            var enquiry = sender as EnquiryModel;
            // This replaces only a missing enquiry or a placeholder whose ID is 0. A saved enquiry is kept.
            if (vm.Enquiry == null || vm.Enquiry.ID == 0)
            {
                vm.Enquiry = enquiry;
                cvSummaryBookingView.Enquiry = enquiry;
                cvSummaryBookingView.Show();
                InvokePropertyUpdated();
            }
        }

        /// <summary>
        /// Walks every PropertyFeature value in enum order and keeps only the features this
        /// property has; values without a case are skipped. Kept features alternate between
        /// columns: the 1st, 3rd and 5th go left, and the 2nd and 4th go right. Both columns are
        /// cleared first, so a rebuild does not add duplicate rows.
        /// </summary>
        private void BuildFeatureList()
        {            
            slFeatureListRight.Children.Clear();
            slFeatureListLeft.Children.Clear();

            var counter = 0;
            foreach (PropertyFeature feature in Enum.GetValues(typeof(PropertyFeature)))
            {
                var propFeature = Enumerations.GetDisplayString(feature);

                switch (feature)
                {                    
                    case PropertyFeature.Furnished:
                        if (!vm.Property.Furnished)
                        {
                            continue;
                        }
                        break;
                    case PropertyFeature.PetsAllowed:
                        if (!vm.Property.PetFriendly)
                        {
                            continue;
                        }
                        break;
                    case PropertyFeature.Pool:
                        if (!vm.Property.HasPool)
                        {
                            continue;
                        }
                        break;
                    case PropertyFeature.BathTub:
                        if (!vm.Property.HasBathtub)
                            continue;
                        break;
                    case PropertyFeature.Cooling:
                        if (!vm.Property.HasCooling)                        
                            continue;
                        
                        // A value of yes in any letter case keeps the feature's display name; any
                        // other text replaces it with the property's own Cooling text.
                        propFeature = vm.Property.Cooling.ToLower().Equals("yes") ? propFeature : vm.Property.Cooling;
                        break;
                    case PropertyFeature.Heating:
                        if (!vm.Property.HasHeating)
                            continue;
                        
                        // Same rule as cooling: yes in any case keeps the display name, and any
                        // other text is shown as it stands.
                        propFeature = vm.Property.Heating.ToLower().Equals("yes") ? propFeature : vm.Property.Heating ;                        
                        break;
                    case PropertyFeature.Ensuite:
                        if (vm.Property.Ensuite < 1)
                            continue;
                        break;
                    case PropertyFeature.Alarm:
                        if (!vm.Property.Alarm)
                            continue;
                        break;
                    case PropertyFeature.SolarPanels:
                        if (!vm.Property.SolarPanels)
                            continue;
                        break;
                    case PropertyFeature.Dishwasher:
                        if (!vm.Property.Dishwasher)
                            continue;
                        break;
                    case PropertyFeature.FloorArea:
                        if (vm.Property.FloorArea < 1)
                            continue;
                        
                        // Appends the area in square metres: a FloorArea of 120 gives the display
                        // name followed by ": 120 sqm".
                        propFeature += ": " + vm.Property.FloorArea + " sqm";
                        break;
                    default:
                         continue;
                }

                // The counter rises only for kept features, so skipped ones do not leave gaps in
                // the column alternation.
                counter++;
                var isRight = counter % 2 == 0;

                var outerGrid = new Grid();
                outerGrid.RowDefinitions.Add(new RowDefinition { Height = 60 });
                outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                outerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The icon file name is the display string with all whitespace removed and
                // lower-cased, plus _icon.png; for example, a display string of "Solar Panels"
                // would give solarpanels_icon.png.
                var icon = new Image
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    Margin = new Thickness(20, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = System.Text.RegularExpressions.Regex.Replace(Enumerations.GetDisplayString(feature), @"\s+", "").ToLower() + "_icon.png",
                    ClassId = feature.ToString()
                };

                outerGrid.Children.Add(icon, 0, 0);

                var label = new Label
                {
                    Text = propFeature,
                    TextColor = Colors.Grey,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                outerGrid.Children.Add(label, 1, 0);

                if (isRight)
                    slFeatureListRight.Children.Add(outerGrid);
                else
                    slFeatureListLeft.Children.Add(outerGrid);
            }
        }

        /// <summary>
        /// The image view passes the property as sender and the tapped image index, so the photo
        /// page opens at that image. A null sender does nothing.
        /// </summary>
        private void PropertyImageView_OnPropertySelected(object sender, int index)
        {
            if (sender != null)
            {             
                var property = sender as PropertyModel;
                NavigationService.NavigateTo(new PropertyPhotoPage(property.ID.ToString(), index, property.Images,property.Address), false); 
                return;
            }
        }
        /// <summary>
        /// Opens the ride-share dialog with the property's address and coordinates; a failure is
        /// logged and the dialog stays hidden.
        /// </summary>
        private void btnCallTaxi_Clicked(object sender, EventArgs e)
        {
            try
            {
                rsRideShareView.ShowRideSharePopUp(vm.Property.Address, vm.Property.Latitude, vm.Property.Longitude);
                rsRideShareView.IsVisible = true;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(PropertyPage), nameof(btnCallTaxi_Clicked), ex);
            }
        }
        /// <summary>
        /// Same close and dim wiring as the booking and unsubscribe dialogs.
        /// </summary>
        private void AddRideShareEvents()
        {
            rsRideShareView.DialogClosed += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    rsRideShareView.IsVisible = false;                    
                });
                vm.DimmingMenu = false;
            };

            rsRideShareView.OnDimmingMenu += (object sender, EventArgs e) =>
            {
                vm.DimmingMenu = true;
            };
        }

        /// <summary>
        /// Opens the floor plan page directly, without the navigation guard.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            NavigationService.NavigateTo(new PropertyFloorplanPage(vm.Property.Floorplan),false);
        }

        /// <summary>
        /// On success the guard is cleared right away. If an exception is thrown, it stays set
        /// until OnAppearing.
        /// </summary>
        async Task OnApplyClicked()
        {
            try
            {
                if (isNavigating) { return; }
                isNavigating = true;

                await TwoApplyService.OpenTwoApplyCustomLink(vm.Property.ID);

                isNavigating = false;
            }
            catch(Exception ex)
            {
                Logger.LogError(nameof(PropertyPage), nameof(OnApplyClicked), ex);
            }
        }
        void InvokePropertyUpdated()
        {
            // The callback reaches a listener only for pages built with the callback constructor;
            // the event reaches any page that subscribed, with the listing as sender.
            callbackOnPropertyUpdated?.Invoke(vm.Property);
            OnPropertyUpdated?.Invoke(vm.Property, null);
        }
    }
}
