/*
 * Shows suggested properties loaded from SuggestedPropertyService and lets the user open a
 * property's detail page or book an inspection in the embedded booking view; properties are
 * dropped from the list once booked, enquired about or disliked. The view model holds a plain
 * PropertyList and an ObservablePropertyList bound to the list view; removals edit PropertyList,
 * then copy it into the observable list with ReplaceRange. The canExecute flag is shared by the
 * booking, navigate and header-tap commands and is cleared while one of them runs.
 * selectedProperty and prevProperty record the user's place, so ScrollToSelectedProperty can bring
 * that row, or the row above it, back into view after a rebuild; that method is also what clears
 * IsLoading afterwards.
 */
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Helpers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.Search;
using TorreLor.View.Property;
using TorreLor.Extensions;
using TorreLor.View.ContentViews;

namespace TorreLor.View.Search
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertySuggestionsListPage : ContentPage
    {
        #region Private Members

        private const byte MaxNumberSmartSuggestionPopUp = 2;
        private PropertySuggestionsListPageViewModel vm;

        /// <summary>
        /// False only for the first appearance, so OnAppearing skips a rebuild the constructor is
        /// already doing; set true from then on, so a return from another page rebuilds the list.
        /// </summary>
        private bool refreshPropertyList = false;
        /// <summary>
        /// Shared gate read by the CanExecute delegates of the booking, navigate and header
        /// commands and by ImgView_OnPropertySelected; each handler clears it while it runs and
        /// sets it back when done.
        /// </summary>
        private bool canExecute = true;

        /// <summary>
        /// Property the user last acted on; ScrollToSelectedProperty scrolls to it and then clears
        /// it, and PopulatePropertyList clears it before a fresh load.
        /// </summary>
        private PropertyModel selectedProperty;
        /// <summary>
        /// Row just above selectedProperty, or the first row when selectedProperty is first or
        /// absent; used as the scroll target once selectedProperty has been removed.
        /// </summary>
        private PropertyModel prevProperty;

        #endregion Private Members

        #region Constructor

        public PropertySuggestionsListPage()
        {
            vm = new PropertySuggestionsListPageViewModel(this);
            vm.IsLoading = true;
            // CanExecute returns the shared canExecute flag, so a booking is refused while another
            // command is running.
            vm.BookingCommand = new Command<PropertyModel>(async (property) =>
            {
                await BookingPopup(property);
            },
            (property) =>
            {
                return canExecute;
            });
            vm.NavigateCommand = new Command<PropertyModel>(async (property) =>
            {
                await NavigateToPropertyPage(property);
            },
            (property) =>
            {
                return canExecute;
            });
            // Set before InitializeComponent, so bindings made by the XAML resolve against this
            // view model as soon as they exist.
            BindingContext = vm;

            // Must run before AddGestures, AddBookingEvents and the RefreshCommand setup, which
            // use slHeader, cvBookingView and PropertyListView created here.
            InitializeComponent();
            AddGestures();
            AddBookingEvents();
            // Pull-to-refresh reloads with forceRefresh left false, then EndRefresh stops the list
            // view's refresh indicator.
            PropertyListView.RefreshCommand = new Command(async () =>
            {
                await PopulatePropertyList();
                PropertyListView.EndRefresh();
            });
            // The first load is posted to the main thread so the constructor returns at once. IsLoading
            // stays true until PopulatePropertyList finishes, which keeps the list hidden behind
            // the loading row.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopulatePropertyList();
            });

            // Runs on every construction of the page, so the new-feature popup shows each time the
            // page is created.
            PopUpNewFeature();
        }

        #endregion Constructor

        #region Protected Members

        /// <summary>
        /// On Appearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On a later appearance the observable list is replaced by a new empty one, and after
            // 200 ms it is refilled from PropertyList; this is where removals made with
            // replaceRange false reach the screen.
            if (refreshPropertyList)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    vm.ObservablePropertyList = new ObservableRangeCollection<PropertyModel>();
                    await Task.Delay(200);
                    if (vm.PropertyList != null)
                    {
                        vm.ObservablePropertyList.ReplaceRange(vm.PropertyList);
                        ScrollToSelectedProperty();
                    }
                });
            }

            // Set after the check, so only the first appearance is skipped.
            refreshPropertyList = true;
        }

        /// <summary>
        /// Called when [back button pressed].
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // While the booking popup is open, back closes the popup and returning true consumes
            // the press, so the page stays.
            if (cvBookingView.IsVisible)
            {
                cvBookingView.CloseBookingPopUp();
                App.DialogBack = true;
                return true;
            }

            base.OnBackButtonPressed();
            // Returning false leaves the back press to the platform's default handling.
            return false;
        }

        #endregion Protected Members

        #region Private Members

        private void AddGestures()
        {
            // Tapping the header opens the description page; canExecute stays false until that
            // navigation call returns.
            slHeader.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    canExecute = false;
                    await NavigationService.NavigateTo(new PropertySuggestionsDescPage(), true);
                    canExecute = true;
                },
                () =>
                {
                    return canExecute;
                })
            });
        }

        /// <summary>
        /// Shows the loading row, fetches the suggestions and copies them into the bound list; a
        /// null result leaves the bound list unchanged, and any exception is logged so IsLoading is
        /// still cleared at the end.
        /// </summary>
        private async Task PopulatePropertyList(bool forceRefresh = false)
        {
            vm.IsLoading = true;
            try
            {
                // Cleared first so no later scroll aims at a row from the previous load.
                selectedProperty = null;

                vm.PropertyList = await SuggestedPropertyService.Instance.GetAll(forceRefresh);

                if (vm.PropertyList != null)
                {
                    vm.ObservablePropertyList.ReplaceRange(vm.PropertyList);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertySuggestionsListPage", "PopulatePropertyList", ex);
            }

            vm.IsLoading = false;
        }

        /// <summary>
        /// Opens the booking view for one property; a property with zero available inspections gets
        /// the request-times flow instead of the normal booking popup.
        /// </summary>
        private async Task BookingPopup(PropertyModel property)
        {
            canExecute = false;

            try
            {
                cvBookingView.Property = property;
                cvBookingView.IsVisible = true;

                if (property.InspectionsAvailable == 0)
                {
                    cvBookingView.ShowBookingPopUpForRequestTimes();
                }
                else
                {
                    cvBookingView.ShowBookingPopUp();
                }

                // Keeps canExecute false for at least 100 ms after the popup opens.
                await Task.Delay(100);
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertySuggestionsListPage", "BookingPopup", ex);
            }

            canExecute = true;
        }

        /// <summary>
        /// Builds a PropertyPage for the property, hooks its events so changes made there are
        /// applied to PropertyList, records the scroll position, then navigates.
        /// </summary>
        private async Task NavigateToPropertyPage(PropertyModel property)
        {
            canExecute = false;

            try
            {
                if (property != null)
                {
                    var propPage = new PropertyPage(property, null, null);

                    if (propPage != null)
                    {
                        propPage.Title = "";

                        // A response with a positive EnquiryID fetches that enquiry's data and
                        // removes the property through App.PropertyService; a positive PropertyID
                        // also drops the matching local item, with replaceRange false so only
                        // PropertyList changes until OnAppearing rebuilds the bound list.
                        propPage.OnBookingProcessed += async (sender, e) =>
                        {
                            var response = ((BookingResponse)sender);

                            if (response?.EnquiryID > 0)
                            {
                                var result = await App.EnquiryService.GetEnquiryData(response.EnquiryID);
                                await App.PropertyService.RemoveProperty(property);
                            }

                            if (response?.PropertyID > 0)
                            {
                                var matchingProperty = vm.PropertyList?.Where(i => i.ID == response.PropertyID).FirstOrDefault();
                                if (matchingProperty != null && vm.PropertyList != null)
                                {
                                    RemoveProperty(matchingProperty, false);
                                }
                            }
                        };

                        // A property the user disliked on the detail page is dropped from
                        // PropertyList only; the bound list catches up in OnAppearing.
                        propPage.OnPropertyUpdated += (sender, e) =>
                        {
                            PropertyModel updatedProperty = ((PropertyModel)sender);

                            if (updatedProperty != null && vm.PropertyList != null)
                            {
                                if (updatedProperty.LikeState == LikeState.Disliked)
                                {
                                    RemoveProperty(updatedProperty, false);
                                }
                            }
                        };

                        selectedProperty = property;
                        // Example: if the property is at index 3, prevProperty becomes the row at
                        // index 2; at index 0, or when IndexOf returns -1, it becomes the first
                        // row.
                        int index = vm.ObservablePropertyList.IndexOf(selectedProperty);

                        if (index > 0)
                            prevProperty = vm.ObservablePropertyList[index - 1];
                        else
                            prevProperty = vm.ObservablePropertyList[0];


                        await NavigationService.NavigateTo(propPage, true);

                        // Clearing the selection lets the same row be tapped again; IsLoading is
                        // set again, and ScrollToSelectedProperty is the call that clears it.
                        PropertyListView.SelectedItem = null;
                        vm.IsLoading = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertySuggestionsListPage", "NavigateToPropertyPage", ex);
            }

            canExecute = true;
        }

        /// <summary>
        /// Always removes the item from PropertyList and sets IsLoading; with replaceRange true it
        /// also rebuilds the bound list and calls ScrollToSelectedProperty, which clears IsLoading,
        /// while with false both are left for OnAppearing.
        /// </summary>
        private void RemoveProperty(PropertyModel removeProp, bool replaceRange = true)
        {
            vm.IsLoading = true;

            vm.PropertyList.Remove(removeProp);

            if (replaceRange)
            {
                vm.ObservablePropertyList.ReplaceRange(vm.PropertyList);

                ScrollToSelectedProperty();
            }
        }

        private void AddBookingEvents()
        {
            try
            {
                // After a booking or request completes, hides the popup, shows a message chosen by
                // status and availability, then drops the booked property from the list.
                cvBookingView.OnBookingProcessed += async (sender, e) =>
                {
                    try
                    {
                        BookingResponse response = ((BookingResponse)sender);
                        vm.DimmingMenu = false;

                        if (response != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                cvBookingView.IsVisible = false;
                            });

                            string toastMsg = $"Added property to Activity '{InspectionStatus.Cancelled}'";

                            // A status at or past Cancelled in the enum's order gets only a
                            // 5-second toast; otherwise a property with no available inspections
                            // was a request, and any other property was booked.
                            if (response?.InspectionStatus >= InspectionStatus.Cancelled)
                            {
                                DialogService.ShowToast(toastMsg, 5000);
                            }
                            else
                            {
                                if (cvBookingView?.Property?.InspectionsAvailable == 0)
                                {
                                    await DisplayAlert("Requested", $"The enquiry has been sent to the agency. Please check for updates from Activity tab.", "OK");
                                }
                                else
                                {
                                    var viewNow = await DisplayAlert("Booked", $"Make the most out of your day! Book more {Culture.Inspections.ToLower()} for nearby properties with {Culture.Inspections.ToLower()} around this time.", "Show me", "Cancel");

                                    if (viewNow == true)
                                    {
                                        // The UTC time is made local before taking Date, so the
                                        // list opens on the user's calendar day; for example 23:30
                                        // UTC is the next day in a zone two hours ahead.
                                        DateTime selectedDate = response.InspectionDateTimeUTC;
                                        selectedDate = selectedDate.ToLocalTime();

                                        await NavigationService.NavigateToInspectionListPage(selectedDate.Date);
                                    }
                                    else
                                    {
                                        await DisplayAlert("Booked", $"{Culture.Inspection} has been booked. Please check for updates from Activity tab.", "OK");
                                    }
                                }
                            }


                            //Remove item
                            var matchingProperty = vm.PropertyList.Where(i => i.ID == response.PropertyID).FirstOrDefault();

                            // Position is recorded before removal, so the rebuilt list scrolls to
                            // the row above the booked one, which is no longer in the list.
                            selectedProperty = matchingProperty;
                            int index = vm.ObservablePropertyList.IndexOf(selectedProperty);

                            if (index > 0)
                                prevProperty = vm.ObservablePropertyList[index - 1];
                            else
                                prevProperty = vm.ObservablePropertyList[0];

                            if (matchingProperty != null && vm.PropertyList != null)
                            {
                                RemoveProperty(matchingProperty);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("PropertyListPage", "cvBookingView.OnBookingProcessed", ex);
                    }
                };

                // Closing the booking view hides it on the main thread and lifts the dimming.
                cvBookingView.DialogClosed += (sender, e) =>
                {
                    var success = ((PropertyModel)sender);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        cvBookingView.IsVisible = false;
                    });
                    vm.DimmingMenu = false;
                };

                // The booking view asks for the menu to be dimmed while it is open; DialogClosed
                // and OnBookingProcessed set DimmingMenu back to false.
                cvBookingView.OnDimmingMenu += (sender, e) =>
                {
                    vm.DimmingMenu = true;
                };
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertySuggestionsListPage", "AddBookingEvents", ex);
            }
        }

        /// <summary>
        /// Events are wired before the popup is shown, so its close and dimming requests are
        /// handled.
        /// </summary>
        private void PopUpNewFeature()
        {
            AddNewFeatureEvents();

            cvNewFeatureView.IsVisible = true;
            cvNewFeatureView.ShowNewFeaturePopUp();
        }

        private void AddNewFeatureEvents()
        {
            cvNewFeatureView.DialogClosed += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cvNewFeatureView.IsVisible = false;
                });
                vm.DimmingMenu = false;
            };

            cvNewFeatureView.OnDimmingMenu += (sender, e) =>
            {
                vm.DimmingMenu = true;
            };
        }

        /// <summary>
        /// Resets the property's Inspections text to Culture.BookInspection, and if the property is
        /// now disliked records its position and removes it with a full rebuild and scroll.
        /// </summary>
        private void PropertyImageView_OnPropertyUpdated(object sender, bool removeProperty)
        {
            try
            {
                PropertyModel property = ((PropertyModel)sender);

                property.Inspections = Culture.BookInspection;

                if (property != null && vm.PropertyList != null)
                {
                    if (property.LikeState == LikeState.Disliked)
                    {
                        selectedProperty = property;
                        int index = vm.ObservablePropertyList.IndexOf(selectedProperty);

                        if (index > 0)
                            prevProperty = vm.ObservablePropertyList[index - 1];
                        else
                            prevProperty = vm.ObservablePropertyList[0];

                        RemoveProperty(property);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertySuggestionsListPage", "PropertyImageView_OnPropertyUpdated", ex);
            }
        }

        /// <summary>
        /// Checks canExecute directly because this handler is not a command, then opens the detail
        /// page for the tapped property.
        /// </summary>
        private async void ImgView_OnPropertySelected(object sender, int index)
        {
            try
            {
                if (canExecute)
                {
                    PropertyModel property = ((PropertyModel)sender);

                    if (property != null)
                    {
                        await NavigateToPropertyPage(property);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("PropertySuggestionsListPage", "ImgView_OnPropertySelected", ex);
            }
        }

        /// <summary>
        /// Runs on the main thread; matches rows by ID, scrolling to selectedProperty if it is
        /// still listed, otherwise to prevProperty, centred and without animation.
        /// </summary>
        private void ScrollToSelectedProperty()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Returning here leaves the cleanup below unrun, so IsLoading keeps its
                    // current value.
                    if (selectedProperty == null)
                        return;

                    var selectedPropertyModel = vm.ObservablePropertyList.Where(i => i.ID == selectedProperty.ID).FirstOrDefault();

                    if (selectedPropertyModel != null)
                    {
                        PropertyListView.ScrollTo(selectedPropertyModel, ScrollToPosition.Center, false);
                    }
                    else
                    {
                        if (prevProperty != null)
                        {
                            var prevPropertyModel = vm.ObservablePropertyList.Where(i => i.ID == prevProperty.ID).FirstOrDefault();

                            if (prevPropertyModel != null)
                            {
                                PropertyListView.ScrollTo(prevPropertyModel, ScrollToPosition.Center, false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("PropertySuggestionListPage", "ScrollToLastSelected", ex);
                }

                // After scrolling, the selection is cleared and IsLoading is turned off only once
                // a further 750 ms have passed.
                selectedProperty = null;
                await Task.Delay(750);
                vm.IsLoading = false;
            });
        }

        #endregion Private Members
    }
}
