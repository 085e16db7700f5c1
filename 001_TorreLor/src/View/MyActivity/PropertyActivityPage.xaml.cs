/*
 * Code-behind for a page that shows one property and its activity items, with the view model
 * created here as the binding context. Taps on the property header open either an application page
 * or a property page. Taps on a list row first mark that item viewed and save it, then open a page
 * chosen by its activity type. The "more" button opens an action sheet, and the note popup reports
 * back through events that remove themselves after one use. The isNavigating flag, reset in
 * OnAppearing, blocks a second navigation from starting while one is already under way.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorreLor.View.MyActivity {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PropertyActivityPage : global::Xamarin.Forms.ContentPage, global::System.ComponentModel.INotifyPropertyChanged {

        /// <summary>
        /// Raised only by cvNoteOnPropertyView_OnSavedNote, which passes its own sender and
        /// arguments straight through.
        /// </summary>
        public event global::System.EventHandler OnSavedNote;
        private global::TorreLor.View.Property.PropertyPage _propertyPage;

        /// <summary>
        /// Set only by the three-argument constructor; the setter raises a change notification for
        /// bindings.
        /// </summary>
        public global::TorreLor.View.Property.PropertyPage PropertyPage {
            get {
                return _propertyPage;
            }
            set {
                _propertyPage = value;
                OnPropertyChanged("PropertyPage");
            }
        }

        /// <summary>
        /// Raised with the updated item as sender and null arguments, only after that item has been
        /// marked viewed and saved.
        /// </summary>
        public event global::System.EventHandler OnActivityItemUpdated;
        /// <summary>
        /// Raised with a null sender after the activity list reloads, or with the property itself
        /// after it is hidden or un-hidden.
        /// </summary>
        public event global::System.EventHandler OnPropertyUpdated;

        /// <summary>
        /// Built in the constructor with this page passed in, and used as the BindingContext for
        /// the whole page.
        /// </summary>
        private global::TorreLor.ViewModel.MyActivity.PropertyActivityPageViewModel vm;

        //Page state		
        private bool isNavigating;
        /// <summary>
        /// True while the action sheet is open, so a second "more" tap cannot open another sheet.
        /// </summary>
        private bool moreClicked;


        /// <summary>
        /// Several methods below write the isNavigating field directly, which raises no
        /// PropertyChanged; only writes through this property notify bindings.
        /// </summary>
        public bool IsNavigating {
            get { return isNavigating; }
            set {
                isNavigating = value;
                OnPropertyChanged(nameof(IsNavigating));
            }
        }

        /// <summary>
        /// Chains to the two-argument constructor first, so vm and the controls already exist. It
        /// then subscribes to the given page so a booking or property update there reloads this
        /// page's activity list.
        /// </summary>
        public PropertyActivityPage(Model.PropertyModel property, System.Collections.Generic.List<Model.PropertyActivityItemModel> activityItems, global::TorreLor.View.Property.PropertyPage propertyPage) : this(property, activityItems) {
            PropertyPage = propertyPage;
            PropertyPage.OnBookingProcessed += PropertyPage_PropertyEvent;
            PropertyPage.OnPropertyUpdated += PropertyPage_PropertyEvent;
        }

        /// <summary>
        /// The order matters: vm is filled before BindingContext and InitializeComponent, so
        /// bindings see the data. AddGestures and ShowNote run after InitializeComponent because
        /// they use the named controls.
        /// </summary>
        public PropertyActivityPage(Model.PropertyModel property, System.Collections.Generic.List<Model.PropertyActivityItemModel> activityItems) {
            vm = new ViewModel.MyActivity.PropertyActivityPageViewModel(this);
            vm.Property = property;
            vm.ActivityItems = new System.Collections.ObjectModel.ObservableCollection<TorreLor.Model.PropertyActivityItemModel>(activityItems);
            vm.SetUpRightNavButton(OnMoreClicked, "more_icon_white.png");
            BackButtonSetActivityToRead();
            BindingContext = vm;
            InitializeComponent();
            AddGestures();
            ShowNote();
        }

        private void BackButtonSetActivityToRead() {
            try {
                // Replaces the view model's back command so that leaving the page marks every
                // unread item as read. The saves are queued to the main thread, so they can finish
                // after the navigation back has started.
                vm.BackCommand = new Xamarin.Forms.Command(async () => {
                    SetActivityViewToRead(vm.ActivityItems);
                    await Services.NavigationService.NavigateBack(true);
                });
            } catch (global::System.Exception e) {
                Extensions.Logger.LogError(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        protected override void OnAppearing() {
            // Returning from any pushed page resets the flag, which turns the header tap and other
            // guarded actions back on.
            IsNavigating = false;
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed() {
            // While the note popup is open, the hardware back button only closes the popup and
            // returns true to consume the press. Otherwise it returns false so the platform
            // handles normal back navigation.
            if (cvNoteOnPropertyView.IsVisible) {
                cvNoteOnPropertyView.CloseNoteOnPropertyPopUp();
                App.DialogBack = true;
                return true;
            } else {
                base.OnBackButtonPressed();
                return false;
            }
        }

        private void AddGestures() {

            // The second lambda is the command's CanExecute, so the header tap is ignored while
            // IsNavigating is true.
            slPropertyDetail.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer {
                Command = new Xamarin.Forms.Command(async () => {
                    try {
                        if (vm.Property is null)
                            return;

                        IsNavigating = true;

                        // Picks the item with the highest ID as the latest one. It is null when
                        // the list is empty or null, which skips the application branch.
                        var latestPropertyActivityItem = vm.ActivityItems?.OrderByDescending(x => x.ID).FirstOrDefault();
                        // An application update whose status is anything other than "Pre-Approved"
                        // opens the application page instead of the property page. If no
                        // application data comes back, the flag is cleared, and the method returns
                        // in both cases.
                        if (latestPropertyActivityItem?.ActivityType == PropertyActivityItemType.ApplicationUpdate && latestPropertyActivityItem?.StatusName != "Pre-Approved") {
                            var applicationData = await App.ApplicationService.GetApplicationData(latestPropertyActivityItem.ActivityID);
                            if (applicationData != null)
                                await Services.NavigationService.NavigateTo(new Applications.ApplicationPage(applicationData, null), true);
                            else
                                IsNavigating = false;
                            return;
                        }

                        Model.EnquiryModel enquiry = null;
                        Model.InspectionModel inspection = null;
                        // A null result leaves both enquiry and inspection null, so the property
                        // page opens without them.
                        var enquiryOnProperty = await App.EnquiryService.GetEnquiryOnProperty(vm.Property.ID);
                        if(enquiryOnProperty != null) {
                            enquiry = enquiryOnProperty.EnqDetail;
                            inspection = enquiryOnProperty.InspDetail;
                        }


                        var page = new Property.PropertyPage(vm.Property, enquiry, inspection);
                        // Subscribes so that bookings or updates made on the new property page
                        // reload this page's activity list.
                        page.OnBookingProcessed += PropertyPage_PropertyEvent;
                        page.OnPropertyUpdated += PropertyPage_PropertyEvent;
                        await Services.NavigationService.NavigateTo(page, true);
                    } catch (global::System.Exception e) {
                        Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(AddGestures), e);
                        // Clears the flag after a failure, because no page was pushed and
                        // OnAppearing will not run to reset it.
                        IsNavigating = false;
                    }
                }, () => {
                    return !IsNavigating;
                })
            });

        }

        private void ShowNote() {
            // A blank or whitespace note hides the note label and lets the address use two lines
            // with spacing 2. Otherwise the address is held to one line so the note fits
            // underneath.
            if (string.IsNullOrWhiteSpace(vm.Property.Note)) {
                slDetails.Spacing = 2;
                lblAddress.MaxLines = 2;
                lblNote.IsVisible = false;
            } else {
                slDetails.Spacing = 0;
                lblAddress.MaxLines = 1;
                lblNote.IsVisible = true;
            }
        }

        #region PropertyActivity

        /// <summary>
        /// Called on every Note_Clicked. Both handlers unsubscribe themselves after their first
        /// run, so each opening of the popup gets a fresh one-time subscription.
        /// </summary>
        private void AddNoteOnPropertyEvents() {
            void dialogClosedHandler(object sender, string e) {
                Services.LoggerService.TrackEvent(nameof(PropertyActivityPage) + "." + nameof(dialogClosedHandler), new Dictionary<string, string> { { "Mobile", App.User.Mobile ?? string.Empty } });
                // Re-raises Property so bindings read the edited note again, then ShowNote redoes
                // the layout for the new value.
                vm.NotifyPropertyChanged(nameof(vm.Property));
                ShowNote();

                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                    cvNoteOnPropertyView.IsVisible = false;
                });
                vm.DimmingMenu = false;
                // Removes itself so later closes of the popup do not run this handler again.
                cvNoteOnPropertyView.DialogClosed -= dialogClosedHandler;
            }
            try {
                cvNoteOnPropertyView.DialogClosed += dialogClosedHandler;
                cvNoteOnPropertyView.OnDimmingMenu += NoteOnProperty_DimmingMenu;
            } catch(global::System.Exception e) {
                Extensions.Logger.LogError(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private void NoteOnProperty_DimmingMenu(object sender, System.EventArgs e) {
            try {
                Services.LoggerService.TrackEvent(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, new Dictionary<string, string> { { "Mobile", App.User.Mobile ?? string.Empty } });
                vm.DimmingMenu = true;
                // Unsubscribes after the first dimming, matching the one-time wiring set up in
                // AddNoteOnPropertyEvents.
                cvNoteOnPropertyView.OnDimmingMenu -= NoteOnProperty_DimmingMenu;
            } catch (global::System.Exception ex) {
                Extensions.Logger.LogError(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Shared handler for booking and property-update events from any property page opened
        /// here. It reloads activity through vm and then forwards OnPropertyUpdated with a null
        /// sender.
        /// </summary>
        public async void PropertyPage_PropertyEvent(object sender, EventArgs e) {
            try {
                await vm.GetDevicePropertyActivityAsync();
                OnPropertyUpdated?.Invoke(null, null);
            } catch (global::System.Exception ex) {
                Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(PropertyPage_PropertyEvent), ex);
            }
        }

        private void ActivityListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e) {
            try {
                // Clearing SelectedItem keeps the row from staying highlighted, so the same row
                // raises selection again on its next tap.
                if (sender == null) return;
                ((Xamarin.Forms.ListView)sender).SelectedItem = null;
            } catch (global::System.Exception ex) {
                Extensions.Logger.LogError(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private async void ActivityListView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e) {
            try {
                // A hard cast; an item of any other type throws, and the catch below logs it.
                var updatedPAItem = (Model.PropertyActivityItemModel)e.Item;

                if(updatedPAItem != null) {
                    // The item is marked viewed and saved before the navigation guard, so a tap
                    // during navigation still records it as read.
                    if (!updatedPAItem.Viewed) {
                        updatedPAItem.Viewed = true;

                        await vm.SaveActivityItem(updatedPAItem);
                        OnActivityItemUpdated?.Invoke(updatedPAItem, null);
                    }

                    if (isNavigating)
                        return;

                    isNavigating = true;

                    // ApplicationUpdate, AgentContacted and ROLEvent all open the email page.
                    // PendingRating opens the review page, and any other type clears the flag
                    // without navigating.
                    switch ((PropertyActivityItemType)updatedPAItem.ActivityType) {
                        case PropertyActivityItemType.ApplicationUpdate:
                            await Services.NavigationService.NavigateTo(new EmailPage(updatedPAItem), true);
                            break;
                        case PropertyActivityItemType.PendingRating:
                            // Runs after a rating is created: it reloads activity and forwards
                            // OnPropertyUpdated, the same way PropertyPage_PropertyEvent does.
                            var createdCallBack = new Xamarin.Forms.Command(async () => {
                                await vm.GetDevicePropertyActivityAsync();
                                OnPropertyUpdated?.Invoke(null, null);
                            });
                            await Services.NavigationService.NavigateTo(new Property.PropertyReviewPage(updatedPAItem.PropDetail, createdCallBack), true);
                            break;
                        case PropertyActivityItemType.AgentContacted:
                            await Services.NavigationService.NavigateTo(new EmailPage(updatedPAItem), true);
                            break;
                        case PropertyActivityItemType.ROLEvent:
                            await Services.NavigationService.NavigateTo(new EmailPage(updatedPAItem), true);
                            break;
                        default:
                            isNavigating = false;
                            break;
                    }

                }

                ((Xamarin.Forms.ListView)sender).SelectedItem = null;
            } catch (global::System.Exception ex) {
                Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(ActivityListView_ItemTapped), ex);
                IsNavigating = false;
            }
        }

        #endregion

        #region PropertyImageView
        /// <summary>
        /// The sender is the property model; it opens the photo page at the tapped image index. The
        /// navigation is not awaited.
        /// </summary>
        private void PropertyImageView_OnPropertySelected(object sender, int index) {
            if (sender != null) {
                var property = (TorreLor.Model.PropertyModel)sender;
                Services.NavigationService.NavigateTo(new Property.PropertyPhotoPage(property.ID.ToString(), index, property.Images, property.Address), false);
            }
        }

        /// <summary>
        /// Reloads the activity list, tells listeners, and then leaves this page.
        /// </summary>
        private async void PropertyImageView_OnPropertyUpdated(object sender, bool removeProperty) {
            try {
                await vm.GetDevicePropertyActivityAsync();
                OnPropertyUpdated?.Invoke(null, null);
                await Services.NavigationService.NavigateBack(true);
            } catch(global::System.Exception e) {
                Extensions.Logger.LogError(nameof(PropertyActivityPage), "PropertyImageView_OnOnPropertyUpdated", e);
            }
        }

        #endregion

        #region PropertyPageOptions
        private void OnMoreClicked() {
            try {
                // Runs on the main thread because it shows an action sheet. The outer catch only
                // covers queueing the work; failures inside are caught by the inner catch.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
                    try {
                    if (moreClicked)
                        return;

                    moreClicked = true;
                    // When an agent is set, this call finishes before the options are built, so
                    // the option list is only built after it completes.
                    if (vm.Property.Agent != null)
                        await App.PropertyService.GetEnableTenantAppSharing(vm.Property.Agent.ID);
                    var optionsList = await Helpers.PropertyPageActionSheetHelper.GetPropertyPageOptions(vm.Property);
                    var option = await Services.DialogService.DisplayActionSheet("Choose Action", optionsList.ToArray());
                    // Reset as soon as the sheet returns, before the chosen action runs, so a long
                    // action does not block the menu.
                    moreClicked = false;
                    // Matches the exact option strings. Dismissing the sheet, or any text not
                    // listed here, does nothing.
                    switch (option) {
                        case "Apply with 2Apply":
                            await OnApplyClicked();
                            break;
                        case "Show Directions To Property":
                            ShowDirections();
                            break;
                        case "Review Property":
                            NavigateToReviewPage();
                            break;
                        case "Share Property":
                            await Services.PropertyService.Instance.ShareProperty(vm.Property);
                            break;
                        case "Hide Property":
                            HideProperty();
                            break;
                        case "Un-Hide Property":
                            UnHideProperty();
                            break;
                        case "Show My Gallery for This Property":
                            await ShowGallery();
                            break;
                    }
                    } catch (global::System.Exception ex) {
                        moreClicked = false;
                        Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(OnMoreClicked), ex);
                    }
                });
            } catch(global::System.Exception e) {
                Extensions.Logger.LogError(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private async void ShowDirections() {
            try {
                bool launchMaps = false;

                //Navigate app with map
                Uri googleMapsAppUri = null;
                string urlToOpen = "";
                // The address is URL-encoded so that spaces and symbols survive inside the query
                // string of each map URI.
                var propertyAddress = System.Net.WebUtility.UrlEncode(vm.Property.Address);
                // Each platform gets its own maps scheme. Any other platform keeps the empty
                // string, TryCreate then fails, the URI stays null and the alert is shown.
                if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)//ios
                    urlToOpen = $"http://maps.apple.com?daddr={propertyAddress}";
                else if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)//android
                    urlToOpen = $"google.navigation:q={propertyAddress}";
                else if (Xamarin.Forms.Device.RuntimePlatform == Device.UWP)//windows phone
                    urlToOpen = $"bingmaps:?rtp=~adr.{propertyAddress}";

                Uri.TryCreate(urlToOpen, UriKind.Absolute, out googleMapsAppUri);

                if (googleMapsAppUri != null) {
                    try {
                        // An exception from OpenUri is swallowed here, and launchMaps stays false
                        // so the user sees the alert below.
                        Xamarin.Forms.Device.OpenUri(googleMapsAppUri);
                        launchMaps = true;
                    } catch {
                    }
                }

                if (!launchMaps) {
                    //Unable to show directions
                    await DisplayAlert("Load Directions", "Directions to this property couldn't be loaded. Please try again later", "OK");
                }
            } catch(global::System.Exception e) {
                Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(ShowDirections), e);
            }
        }

        private async void NavigateToReviewPage() {
            try {
                if (isNavigating) return;
                isNavigating = true;
                // Passes a command that does nothing, so creating a review here triggers no
                // reload. The flag is cleared later by OnAppearing.
                await Services.NavigationService.NavigateTo(new Property.PropertyReviewPage(vm.Property, new Xamarin.Forms.Command(() => {})), true);
            } catch (global::System.Exception e) {
                Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(NavigateToReviewPage), e);
            } 
        }

        private async void HideProperty() {
            try {
                if (isNavigating) return;
                isNavigating = true;
                // Reloads the user first so the ConfirmOnHideProperty check uses the saved
                // setting.
                await Services.UserService.Instance.ReloadUser();

                // Confirmation is asked only while this setting is on. After the first confirmed
                // hide it is turned off and saved, so later hides skip the dialog.
                if (App.User.ConfirmOnHideProperty) {
                    var confirmed = await DisplayAlert("Are you sure?", "If you hide this property, it won't show up in your search results", "I'm sure", "Cancel");
                    // A cancel clears the flag because nothing was pushed.
                    if (!confirmed) {
                        isNavigating = false;
                        return;
                    }

                    App.User.ConfirmOnHideProperty = false;
                    await Services.UserService.Instance.SaveUser();
                }

                // The property is marked deleted and disliked locally before saving, and bindings
                // are told so the page reflects it.
                vm.Property.Deleted = true;
                vm.Property.LikeState = Model.LikeState.Disliked;
                vm.NotifyPropertyChanged(nameof(vm.Property));

                var enquiry = await App.EnquiryService.GetEnquiryOnPropertyFromServer(vm.Property.ID);
                // If the server has an enquiry on this property, unsubscribing that enquiry takes
                // the place of saving the property directly.
                if (enquiry != null) {
                    await App.EnquiryService.UnsubscribeEnquiry(enquiry);
                } else {
                    await App.PropertyService.SaveAndUpdateProperty(vm.Property);
                }

                // Passes the property as sender so listeners can tell which one changed, then
                // leaves the page.
                OnPropertyUpdated?.Invoke(vm.Property, null);
                await Services.NavigationService.NavigateBack(true);
            } catch(global::System.Exception e) {
                Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(HideProperty), e);
            }
        }

        private async void UnHideProperty() {
            try {
                if (isNavigating) return;
                isNavigating = true;
                // Reverses HideProperty: not deleted and a neutral like state. It always saves the
                // property, with no enquiry check.
                vm.Property.Deleted = false;
                vm.Property.LikeState = Model.LikeState.Neutral;
                await App.PropertyService.SaveAndUpdateProperty(vm.Property);
                vm.NotifyPropertyChanged(nameof(vm.Property));
                OnPropertyUpdated?.Invoke(vm.Property, null);
                await Services.NavigationService.NavigateBack(true);
            } catch(global::System.Exception e) {
                Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(UnHideProperty), e);
            }
        }

        private async Task ShowGallery() {
            try {
                if (isNavigating) return;
                // Guarded like the other navigations; OnAppearing clears the flag after the
                // gallery page closes.
                isNavigating = true;
                await Services.NavigationService.NavigateTo(new Property.PropertyGalleryPage(vm.Property.ID), true);
            } catch (global::System.Exception e) {
                Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(ShowGallery), e);
            }
        }
        #endregion

        private void Note_Clicked(object sender, System.EventArgs e) {
            try {
                Services.LoggerService.TrackEvent(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, new Dictionary<string, string> { { "Mobile", App.User.Mobile ?? string.Empty } });
                // The popup gets the property first, then its events are wired before it is made
                // visible, so the close and dimming events are not missed.
                cvNoteOnPropertyView.Property = vm.Property;
                AddNoteOnPropertyEvents();
                cvNoteOnPropertyView.IsVisible = true;
                cvNoteOnPropertyView.ShowNoteOnPropertyPopUp(false);
            } catch (global::System.Exception ex) {
                Extensions.Logger.LogError(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Called by the back command. Viewed is checked both when queueing and again on the main
        /// thread, so an item marked viewed in between is not saved or reported twice.
        /// </summary>
        private void SetActivityViewToRead(System.Collections.ObjectModel.ObservableCollection<TorreLor.Model.PropertyActivityItemModel> activityItems) {
            try {
                foreach (var item in activityItems) {
                    if (!item.Viewed) {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
                            if (!item.Viewed) {
                                item.Viewed = true;
                                await vm.SaveActivityItem(item);
                                OnActivityItemUpdated?.Invoke(item, null);
                            }
                        });
                    }
                }
            } catch (global::System.Exception e) {
                Extensions.Logger.LogError(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private void cvNoteOnPropertyView_OnSavedNote(object sender, EventArgs e) {
            try {
                OnSavedNote?.Invoke(sender, e);
            } catch (global::System.Exception ex) {
                Extensions.Logger.LogError(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private async Task OnApplyClicked() {
            try {
                if (isNavigating)
                    return;
                isNavigating = true;

                // Opens a link rather than pushing a page, so OnAppearing will not run to reset
                // the flag; it is cleared by hand below.
                await Services.TwoApplyService.OpenTwoApplyCustomLink(vm.Property.ID);

                isNavigating = false;
            } catch (global::System.Exception e) {
                Extensions.Logger.LogError(nameof(PropertyActivityPage), nameof(OnApplyClicked), e);
            } 
        }
    }
}
#pragma warning restore 1591
