/*
 * Handles the actions a user can take on the property activity list page: undoing a shortlist,
 * hiding, reviewing, unsubscribing, tapping or removing items, and showing the booking overlay.
 * Most handlers call the property, enquiry, booking or activity services and then reload through
 * PopulatePropertyActivityAsync, which asks the view model to repopulate and then rebuilds the
 * list header from its counts. The handlers share the view model `vm` (its IsLoading and
 * DimmingMenu flags and its ActivityList and FilteredActivityList) and an isNavigating flag that
 * turns away taps while it is set. AddBookingEvents wires the booking overlay so that closing it
 * or finishing a booking reloads the list. Every async void handler catches and logs its own
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.MyActivity;
using TorreLor.View.Property;
using TorreLor.ViewModel.MyActivity;

namespace TorreLor.View
{
    public partial class ActivityListPage : ContentPage
    {
        /// <summary>
        /// Resets the property behind the item to the Neutral like state and saves it, saves it
        /// again with SaveProperty when no enquiry exists on that property, then reloads the list.
        /// </summary>
        async void UndoShortListCommand(PropertyActivityItemModel paItem)
        {
            try
            {
                // The mobile number falls back to an empty string, so the tracked dictionary never
                // holds a null value.
                LoggerService.TrackEvent("ActivityListPage.UndoShortListCommand", new Dictionary<string, string>
                {
                    { "Mobile", App.User.Mobile ?? string.Empty },
                });

                // The property is fetched by the item's PropertyID, and the result is checked for
                // null before its like state is changed.
                PropertyModel property = await App.PropertyService.GetProperty(paItem.PropertyID);

                if (property != null)
                {
                    property.LikeState = LikeState.Neutral;

                    await App.PropertyService.SaveAndUpdateProperty(property);
                }

                // This check and its SaveProperty call sit outside the null check above, so they
                // run whether or not the property was found.
                if (await App.EnquiryService.GetEnquiryOnProperty(paItem.PropertyID) == null)
                {
                    await App.PropertyService.SaveProperty(property);
                }

                // Reloading rebuilds the list and its header, so the item shows the new like
                // state.
                await PopulatePropertyActivityAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "UndoShortListCommand", ex);
            }
        }

        /// <summary>
        /// Hides the property behind the item: asks for confirmation only while the user's
        /// ConfirmOnHideProperty flag is set, then unsubscribes the server-side enquiry if one
        /// exists, or else marks the property Deleted and Disliked locally, and reloads.
        /// </summary>
        async void HideCommand(PropertyActivityItemModel paItem)
        {
            try
            {
                LoggerService.TrackEvent("ActivityListPage.HideCommand", new Dictionary<string, string>
                {
                    { "Mobile", App.User.Mobile ?? string.Empty },
                });

                // The user is reloaded first, so the confirmation flag is read from its saved
                // state rather than from memory.
                await UserService.Instance.ReloadUser();

                if (App.User.ConfirmOnHideProperty)
                {
                    bool ok = await DisplayAlert("Are you sure?", "If you hide this property, it won't show up in your search results", "I'm sure", "Cancel");

                    if (!ok)
                    {
                        // Cancelling returns before IsLoading is set, so a cancelled hide never
                        // shows the loading state.
                        return;
                    }

                    // The flag is cleared and saved once confirmed, so later hides skip the
                    // dialog.
                    App.User.ConfirmOnHideProperty = false;

                    await UserService.Instance.SaveUser();
                }

                vm.IsLoading = true;

                // This asks the server for the enquiry, unlike UndoShortListCommand, which uses
                // GetEnquiryOnProperty.
                EnquiryData enquiryData = await App.EnquiryService.GetEnquiryOnPropertyFromServer(paItem.PropertyID);

                if (enquiryData != null)
                {
                    await App.EnquiryService.UnsubscribeEnquiry(enquiryData);
                }
                else
                {
                    // With no enquiry to unsubscribe, the property is hidden locally by flagging
                    // it deleted and disliked.
                    PropertyModel property = await App.PropertyService.GetProperty(paItem.PropertyID);

                    if (property != null)
                    {
                        property.Deleted = true;
                        property.LikeState = LikeState.Disliked;
                        await App.PropertyService.SaveAndUpdateProperty(property);
                    }
                }

                await PopulatePropertyActivityAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "HideCommand", ex);
            }

            // Sitting after the catch, this clears the loading state whether the hide succeeded or
            // threw.
            vm.IsLoading = false;
        }

        /// <summary>
        /// Opens the review page for the item's property; the review page gets a command that
        /// reloads this list when it runs.
        /// </summary>
        async void ReviewCommand(PropertyActivityItemModel paItem)
        {
            try
            {
                // Taps that arrive while a navigation is under way are dropped.
                if (isNavigating)
                {
                    return;
                }

                LoggerService.TrackEvent("ActivityListPage.ReviewCommand", new Dictionary<string, string>
                {
                    { "Mobile", App.User.Mobile ?? string.Empty },
                });

                isNavigating = true;

                PropertyModel property = await App.PropertyService.GetProperty(paItem.PropertyID);

                if (property == null)
                {
                    // The flag is cleared on this early exit so later taps are not blocked.
                    isNavigating = false;
                    return;
                }

                // The review page can run this command to repopulate the list and its header.
                Command goBackCommand = new Command(async () =>
                {
                    await PopulatePropertyActivityAsync();
                });

                await NavigationService.NavigateTo(new PropertyReviewPage(property, goBackCommand));
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "ReviewCommand", ex);
            }
        }

        /// <summary>
        /// Unsubscribes the enquiry tied to the tapped activity and reloads the list, with the
        /// loading state shown for the whole call.
        /// </summary>
        async void UnsubscribeCommand(PropertyActivityItemModel paItem)
        {
            try
            {
                LoggerService.TrackEvent("ActivityListPage.UnsubscribeCommand", new Dictionary<string, string>
                {
                    { "Mobile", App.User.Mobile ?? string.Empty },
                });

                vm.IsLoading = true;

                // The enquiry is looked up by the item's ActivityID, not by its PropertyID as in
                // HideCommand.
                EnquiryData enquiryData = await App.EnquiryService.GetEnquiryData(paItem.ActivityID);

                if (enquiryData != null)
                {
                    await App.EnquiryService.UnsubscribeEnquiry(enquiryData);
                }

                await PopulatePropertyActivityAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "UnsubscribeCommand", ex);
            }

            // Placed after the catch, so the loading state clears even when the lookup or the
            // unsubscribe throws.
            vm.IsLoading = false;
        }

        /// <summary>
        /// Starts a reload on the thread pool and returns at once; IsLoading is set before the task
        /// starts and cleared when the reload ends.
        /// </summary>
        void PopulatePropertyActivity()
        {
            try
            {
                vm.IsLoading = true;
                // The catch here only covers starting the task; errors inside the reload are
                // caught by PopulatePropertyActivityAsync itself.
                Task.Run(async () =>
                {
                    await PopulatePropertyActivityAsync();
                    vm.IsLoading = false;
                });
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "PopulatePropertyActivity", ex);
            }
        }

        /// <summary>
        /// Refreshes the view model's lists and then rebuilds the header; any exception is logged
        /// and not rethrown, so callers always continue.
        /// </summary>
        async Task PopulatePropertyActivityAsync(bool forceRefresh = false)
        {
            try
            {
                await vm.PopulatePropertyActivityAsync();
                // The header has to follow the repopulate because it is chosen from the
                // ActivityList and FilteredActivityList counts.
                BuildListViewHeaderFooter();
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "PopulatePropertyActivityAsync", ex);
            }
        }

        /// <summary>
        /// Subscribes to the booking overlay's close, processed and dimming events; each call adds
        /// another set of handlers, so calling it twice would run each handler twice.
        /// </summary>
        void AddBookingEvents()
        {
            try
            {
                cvBookingView.DialogClosed += BookingView_HidePopup;
                cvBookingView.OnBookingProcessed += BookingView_RequestProcessed;
                // The overlay can ask to dim the menu; undimming happens in the close and
                // processed handlers.
                cvBookingView.OnDimmingMenu += (sender, e) => { vm.DimmingMenu = true; };
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "AddBookingEvents", ex);
            }
        }

        /// <summary>
        /// Chooses one of three headers: a welcome block when there is no activity, a notice when
        /// activity exists but the filter hides it all, or no header. For example, 5 activity items
        /// with 0 filtered items take the second branch.
        /// </summary>
        void BuildListViewHeaderFooter()
        {
            try
            {
                // With no activity at all, the header is an empty-state welcome that fills the
                // list area.
                if (vm.ActivityList.Count == 0)
                {
                    StackLayout stkHeader = new StackLayout
                    {
                        Spacing = 0,
                        BackgroundColor = Color.White
                    };

                    stkHeader.VerticalOptions = LayoutOptions.FillAndExpand;

                    Image img = new Image
                    {
                        Source = "my_properties_empty_icon.png",
                        WidthRequest = 130,
                        HeightRequest = 130,
                        Margin = new Thickness(10, 30, 10, 20),
                        HorizontalOptions = LayoutOptions.Center
                    };

                    stkHeader.Children.Add(img);

                    // The greeting prefers the first name, then the last name, then a generic
                    // text; FirstName empty and LastName "Smith" gives "Hey Smith".
                    string firstName = "Hey New User";

                    if (!string.IsNullOrEmpty(App.User.FirstName))
                    {
                        firstName = $"Hey {App.User.FirstName}";
                    }
                    else if (!string.IsNullOrEmpty(App.User.LastName))
                    {
                        firstName = $"Hey {App.User.LastName}";
                    }

                    Label lblHey = new Label
                    {
                        Text = firstName,
                        TextColor = Colors.DarkGrey,
                        FontSize = 20,
                        Margin = new Thickness(20, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    stkHeader.Children.Add(lblHey);

                    lblHey = new Label
                    {
                        Text = "Let's get started!",
                        TextColor = Colors.DarkGrey,
                        FontSize = 20,
                        Margin = new Thickness(20, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    stkHeader.Children.Add(lblHey);

                    // The sentence is built from three spans so its middle word can take its own
                    // color while the rest stays grey.
                    FormattedString fs = new FormattedString();

                    Span span = new Span
                    {
                        Text = $"Start searching for your ideal home. All your {Culture.Inspection.ToLower()} times and communications with agencies powered by ",
                        ForegroundColor = Colors.Grey,
                        FontSize = 18
                    };

                    fs.Spans.Add(span);

                    span = new Span
                    {
                        Text = "Nestwise",
                        ForegroundColor = Colors.GetDynamicResource(Colors.Orange, "SecondaryColor"),
                        FontSize = 18
                    };

                    fs.Spans.Add(span);

                    span = new Span
                    {
                        Text = " will be saved here.",
                        FontSize = 18,
                        ForegroundColor = Colors.Grey
                    };

                    fs.Spans.Add(span);

                    lblHey = new Label
                    {
                        FormattedText = fs,
                        FontSize = 18,
                        WidthRequest = 290,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand
                    };

                    stkHeader.Children.Add(lblHey);

                    // EndAndExpand pushes the 1-unit divider and the 10-unit grey band below it to
                    // the bottom of the stretched header.
                    BoxView boxLine = new BoxView
                    {
                        Color = Colors.LightMediumGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                    };

                    stkHeader.Children.Add(boxLine);

                    boxLine = new BoxView
                    {
                        Color = Colors.LightGrey,
                        HeightRequest = 10,
                    };

                    stkHeader.Children.Add(boxLine);

                    // The header is set on the main thread because this method can run on a
                    // thread-pool thread through PopulatePropertyActivity.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityListView.Header = stkHeader;

                        // The header is made at least 11 units taller than the list view; with a
                        // list height of 600, a header still unmeasured (Height -1) gets a
                        // HeightRequest of 611.
                        if (stkHeader.Height < ActivityListView.Height + 11)
                        {
                            stkHeader.HeightRequest = ActivityListView.Height + 11;
                        }
                    });
                }
                else if (vm.FilteredActivityList.Count == 0)
                {
                    StackLayout stkHeader = new StackLayout
                    {
                        Spacing = 0,
                        BackgroundColor = Color.White
                    };

                    Label lblHey = new Label
                    {
                        Text = "No matching activity items.",
                        TextColor = Colors.Grey,
                        FontSize = 16,
                        Margin = 20,
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    stkHeader.Children.Add(lblHey);

                    lblHey = new Label
                    {
                        Text = "Some of your activity may be hidden due to your current category selection",
                        TextColor = Colors.Grey,
                        FontSize = 16,
                        Margin = new Thickness(20, 0),
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    stkHeader.Children.Add(lblHey);

                    // Counts distinct properties rather than items; items for property IDs 7, 7
                    // and 9 give 2.
                    int totalProperties = vm.ActivityList.Select(pa => pa.PropertyID).Distinct().Count();

                    lblHey = new Label
                    {
                        Text = $"(Properties With Activity: {totalProperties})",
                        TextColor = Colors.Grey,
                        FontSize = 16,
                        Margin = new Thickness(0, 0, 0, 20),
                        HorizontalTextAlignment = TextAlignment.Center
                    };

                    stkHeader.Children.Add(lblHey);

                    BoxView boxLine = new BoxView
                    {
                        Color = Colors.LightMediumGrey,
                        HeightRequest = 1,
                    };

                    stkHeader.Children.Add(boxLine);

                    boxLine = new BoxView
                    {
                        Color = Colors.LightGrey,
                        HeightRequest = 10,
                    };

                    stkHeader.Children.Add(boxLine);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityListView.Header = stkHeader;
                    });
                }
                else
                {
                    // When filtered items exist, the header is removed so the list shows only
                    // rows.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ActivityListView.Header = null;
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "BuildListViewHeaderFooter", ex);
            }
        }

        /// <summary>
        /// Shows the booking overlay for the property passed as sender; a sender that is not a
        /// PropertyModel throws here and is logged.
        /// </summary>
        async void BookingView_ShowPopup(object sender, EventArgs e)
        {
            try
            {
                PropertyModel property = (PropertyModel)sender;

                cvBookingView.Property = property;

                // Pre-approval is required only when the property enables it and CheckPreApproval
                // returns false; with EnableAppPreApproval false, or true with a passing check,
                // the normal booking pop-up opens.
                bool requireAppPreApproval = property.EnableAppPreApproval;

                if (requireAppPreApproval)
                {
                    requireAppPreApproval = !await App.BookingService.CheckPreApproval(property);
                }

                if (requireAppPreApproval)
                {
                    cvBookingView.IsVisible = true;
                    cvBookingView.ShowRequireAppPreApproval();
                }
                else
                {
                    cvBookingView.IsVisible = true;
                    cvBookingView.ShowBookingPopUp();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "BookingView_ShowPopup", ex);
            }
        }

        /// <summary>
        /// Same decision as BookingView_ShowPopup, except the normal path opens the request-times
        /// pop-up.
        /// </summary>
        async void BookingView_RequestTimes(object sender, EventArgs e)
        {
            try
            {
                PropertyModel property = (PropertyModel)sender;

                cvBookingView.Property = property;

                bool requireAppPreApproval = property.EnableAppPreApproval;

                if (requireAppPreApproval)
                {
                    requireAppPreApproval = !await App.BookingService.CheckPreApproval(property);
                }

                if (requireAppPreApproval)
                {
                    cvBookingView.IsVisible = true;
                    cvBookingView.ShowRequireAppPreApproval();
                }
                else
                {
                    cvBookingView.IsVisible = true;
                    cvBookingView.ShowBookingPopUpForRequestTimes();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "BookingView_RequestTimes", ex);
            }
        }

        /// <summary>
        /// Hides the overlay, undims the menu and reloads the view model's lists; the header is not
        /// rebuilt on this path because it calls the view model directly.
        /// </summary>
        async void BookingView_HidePopup(object sender, EventArgs e)
        {
            try
            {
                cvBookingView.IsVisible = false;
                vm.DimmingMenu = false;
                await vm.PopulatePropertyActivityAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "BookingView_HidePopup", ex);
            }
        }

        /// <summary>
        /// After a booking is processed, hides the overlay and reloads the list and its header
        /// under the loading state.
        /// </summary>
        async void BookingView_RequestProcessed(object sender, EventArgs e)
        {
            try
            {
                cvBookingView.IsVisible = false;
                vm.DimmingMenu = false;
                vm.IsLoading = true;

                await PopulatePropertyActivityAsync();

                // PopulatePropertyActivityAsync catches its own errors, so this line is reached
                // even when the reload fails.
                vm.IsLoading = false;
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "BookingView_RequestProcessed", ex);
            }
        }

        /// <summary>
        /// Dims the menu when the note view asks for it, then unsubscribes itself so only the first
        /// request after subscribing dims.
        /// </summary>
        void NoteOnProperty_DimmingMenu(object sender, EventArgs e)
        {
            try
            {
                LoggerService.TrackEvent("ActivityListPage.NoteOnProperty_DimmingMenu", new Dictionary<string, string>
                {
                    { "Mobile", App.User.Mobile ?? string.Empty },
                });

                //dimm the menu
                vm.DimmingMenu = true;

                // Removing the handler means later dimming requests from the note view are ignored
                // until it is subscribed again.
                cvNoteOnPropertyView.OnDimmingMenu -= NoteOnProperty_DimmingMenu;
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "NoteOnProperty_DimmingMenu", ex);
            }
        }

        /// <summary>
        /// Opens the activity page for a property, and optionally the property page on top of it;
        /// non-positive IDs are ignored.
        /// </summary>
        async Task NavigateToPropertyActivityAsync(int propertyId, bool showPropertyDetails)
        {
            try
            {
                if (propertyId > 0)
                {
                    if (isNavigating)
                    {
                        return;
                    }

                    isNavigating = true;

                    // The items for the property are sorted newest first, so the activity page
                    // gets them in that order.
                    List<PropertyActivityItemModel> paItems = vm.ActivityList
                    .Where(pa => pa.PropertyID == propertyId)
                    .OrderByDescending(pa => pa.DateAddedUTC)
                    .ToList();

                    // The property details come from the newest item; First throws when no item
                    // matches, which the catch below logs.
                    PropertyModel property = paItems.First().PropDetail;

                    PropertyActivityPage pap = new PropertyActivityPage(property, paItems);
                    // These subscriptions let changes made on the activity page refresh this list.
                    pap.OnActivityItemUpdated += PropertyActivityPage_OnActivityItemUpdated;
                    pap.OnPropertyUpdated += PropertyActivityPage_OnPropertyUpdated;
                    pap.OnSavedNote += PropertyActivityPage_OnSavedNote;

                    await NavigationService.NavigateTo(pap);

                    // The property page is pushed after the activity page, so going back from it
                    // lands on the activity page.
                    if (showPropertyDetails)
                    {
                        await NavigationService.NavigateTo(new PropertyPage(property, null, null));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "NavigateToPropertyActivityAsync", ex);
                // The catch clears the flag so a failed attempt does not block later navigation.
                isNavigating = false;
            }
        }

        /// <summary>
        /// A saved note runs the list view's refresh command.
        /// </summary>
        void PropertyActivityPage_OnSavedNote(object sender, EventArgs e)
        {
            ActivityListView.RefreshCommand.Execute(null);
        }

        /// <summary>
        /// Opens the tapped item's property: most items go to the activity page, while
        /// PendingRating items open the property page directly with the activity page placed
        /// beneath it.
        /// </summary>
        async void ActivityListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                PropertyActivityItemModel paItem = (PropertyActivityItemModel)e.Item;

                if (paItem != null)
                {
                    if (isNavigating)
                    {
                        return;
                    }

                    isNavigating = true;

                    // The same newest-first grouping by property is used as in
                    // NavigateToPropertyActivityAsync.
                    List<PropertyActivityItemModel> paItems = vm.ActivityList
                    .Where(pa => pa.PropertyID == paItem.PropertyID)
                    .OrderByDescending(pa => pa.DateAddedUTC)
                    .ToList();

                    PropertyActivityPage propertyActivityPage = new PropertyActivityPage(paItem.PropDetail, paItems);
                    propertyActivityPage.OnActivityItemUpdated += PropertyActivityPage_OnActivityItemUpdated;
                    propertyActivityPage.OnPropertyUpdated += PropertyActivityPage_OnPropertyUpdated;
                    propertyActivityPage.OnSavedNote += PropertyActivityPage_OnSavedNote;

                    // Any activity type except PendingRating goes straight to the activity page.
                    if (paItem.ActivityType != PropertyActivityItemType.PendingRating)
                    {
                        await NavigationService.NavigateTo(propertyActivityPage);
                    }
                    else
                    {
                        PropertyModel property = await App.PropertyService.GetProperty(paItem.PropertyID);

                        if (property != null)
                        {
                            PropertyPage propertyPage = new PropertyPage(property, null, null);
                            // The property page's booking and update events go to the activity
                            // page's handler, so that page stays current under it.
                            propertyPage.OnBookingProcessed += propertyActivityPage.PropertyPage_PropertyEvent;
                            propertyPage.OnPropertyUpdated += propertyActivityPage.PropertyPage_PropertyEvent;

                            await NavigationService.NavigateTo(propertyPage);

                            // Inserting after the push gives the stack list, activity page,
                            // property page, so going back from the property page lands on the
                            // activity page.
                            NavigationService.Navigation.InsertPageBefore(propertyActivityPage, propertyPage);
                        }
                        else
                        {
                            // Without a property to show, it falls back to the activity page.
                            await NavigationService.NavigateTo(propertyActivityPage);
                        }
                    }
                }

                // Clearing the selection removes the highlight and lets the same row be tapped
                // again; the early return on isNavigating skips it.
                ActivityListView.SelectedItem = null;
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "ActivityListView_ItemTapped", ex);
            }
        }

        /// <summary>
        /// Reloads the list and header with the loading state shown while the activity page reports
        /// a property change.
        /// </summary>
        async void PropertyActivityPage_OnPropertyUpdated(object sender, EventArgs e)
        {
            try
            {
                vm.IsLoading = true;
                await PopulatePropertyActivityAsync();
                vm.IsLoading = false;
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "PropertyActivityPage_OnPropertyUpdated", ex);
            }
        }

        /// <summary>
        /// The sender is the updated item; the list is refiltered, its header rebuilt and the list
        /// view refreshed only when an item with the same ID is in ActivityList.
        /// </summary>
        void PropertyActivityPage_OnActivityItemUpdated(object sender, EventArgs e)
        {
            try
            {
                PropertyActivityItemModel updatedPAItem = (PropertyActivityItemModel)sender;

                if (updatedPAItem != null && vm.ActivityList.Where(pa => pa.ID == updatedPAItem.ID).FirstOrDefault() is PropertyActivityItemModel paItem)
                {
                    paItem = updatedPAItem;
                    // Refiltering comes before the header rebuild because the header reads the
                    // filtered count.
                    vm.FilterActivity();
                    BuildListViewHeaderFooter();
                    ActivityListView.RefreshCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "PropertyActivityPage_OnActivityItemUpdated", ex);
            }
        }

        /// <summary>
        /// Clears any selection at once, so rows never stay selected; the sender is cast to
        /// ListView.
        /// </summary>
        void ActivityListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListPage", "ActivityListView_ItemSelected", ex);
            }
        }

        /// <summary>
        /// Marks every unviewed activity item of the chosen property as viewed: each one is saved
        /// through ActivityService and passed through the item-updated handler, which refilters and
        /// refreshes the list.
        /// </summary>
        async void ExecutePropertyRemovedCommand(object o)
        {
            try
            {
                // Object from menu
                ViewCell menu = o as ViewCell;

                // The command parameter is the menu's ViewCell; any other or null parameter ends
                // the command.
                if (menu == null)
                {
                    return;
                }

                // Convert back to the real object type - makes hidden assumptions about the underlying type
                PropertyActivityItemModel paItem = menu.BindingContext as PropertyActivityItemModel;

                if (paItem == null)
                {
                    return;
                }

                int propertyID = paItem.PropertyID;

                // Non-positive property IDs, an empty activity list or no matching items end the
                // command before anything is saved.
                if (propertyID <= 0)
                {
                    return;
                }

                if (vm.ActivityList.IsEmpty())
                {
                    return;
                }

                // The matching items are copied into a list before the loop, so the loop works on
                // that copy.
                var allPAItems = vm.ActivityList.Where(x => x.PropertyID == propertyID).ToList();

                if (allPAItems.IsEmpty())
                {
                    return;
                }

                foreach (var item in allPAItems)
                {
                    // Items already viewed are skipped; 3 items with 1 viewed give 2 saves and 2
                    // refreshes.
                    if (item != null && !item.Viewed)
                    {
                        item.Viewed = true;

                        await ActivityService.Instance.Update(item);

                        // The item is passed as the sender with null arguments; the handler reads
                        // only the sender.
                        PropertyActivityPage_OnActivityItemUpdated(item, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here go to TrackError rather than Logger.LogError as in the other
                // handlers.
                LoggerService.TrackError(ex);
            }
        }
    }
}
