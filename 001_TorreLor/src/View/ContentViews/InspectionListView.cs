/*
 * Shows one day's inspections and property-match dividers in a list, with a calendar for changing
 * the day, pull-to-refresh, and per-row actions to confirm, cancel or map an inspection. The
 * constructor creates the view model and builds the list's row templates, then loads the markup
 * and wires the calendar, the refresh command and an "UpdateOrganiseDay" message subscription.
 * Most paths follow one pattern: fetch inspections from App.InspectionService, assign them to
 * vm.InspectionList, then call vm.BuildDisplayListForDay to rebuild the rows. Tapping a row pushes
 * either a property page or an organise-times page. Two flags stop the same calendar change or
 * navigation from running twice at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Selectors;
using TorreLor.Services;
using TorreLor.View.ContentViews.Inspections;
using TorreLor.View.Inspections;
using TorreLor.View.Property;
using TorreLor.ViewModel.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    public partial class InspectionListView : ContentView
    {
        /// <summary>
        /// True while a calendar date change is being loaded; any DateUpdated events that arrive
        /// meanwhile are dropped, not queued.
        /// </summary>
        bool isDateUpdatedProcessing;
        /// <summary>
        /// Set when a tap starts navigation and cleared only in OnAppearing, so further taps are
        /// ignored until this view appears again.
        /// </summary>
        bool isNavigating;
        InspectionListViewViewModel vm;
        /// <summary>
        /// Raised when an inspection row asks for the ride share dialog; ShowRideShareDialog
        /// forwards the row's sender with null event args.
        /// </summary>
        public EventHandler openRideShare;

        public InspectionListView(DateTime selectedDate)
        {
            // The view model must exist before PopulateTemplateSelector, whose templates and
            // commands read vm.
            vm = new InspectionListViewViewModel(selectedDate);
            BindingContext = vm;

            // Builds the row templates and stores the selector in application resources before
            // InitializeComponent loads the markup.
            PopulateTemplateSelector();

            InitializeComponent();

            txtLoading.Text = "Loading " + Culture.Inspection + "s";

            CalendarView.DateUpdated += CalendarView_DateUpdated;

            // Pull-to-refresh forces a reload from the service; a null result leaves the current
            // list in place. ContinueWith rebuilds the day's rows after the property match list
            // has been repopulated.
            lvDisplayListForDay.RefreshCommand = new Command(async () =>
            {
                try
                {
                    var listInspections = await App.InspectionService.GetInspections(forceReload: true);
                    if (listInspections != null)
                    {
                        vm.InspectionList = listInspections;
                        await vm.PopulatePropertyMatchList(false).ContinueWith(o => vm.BuildDisplayListForDay());
                    }
                    lvDisplayListForDay.EndRefresh();
                }
                catch (Exception ex)
                {
                    Logger.LogError("InspectionListView", "lvDisplayListForDay refresh command", ex);
                }
            });

            vm.Populate(false);

            // Any ContentPage can send "UpdateOrganiseDay" with an OrganiseDataModel;
            // MergeDayAndFullData folds that day's changes into the full lists held here.
            Xamarin.Forms.MessagingCenter.Subscribe<ContentPage, OrganiseDataModel>(this, "UpdateOrganiseDay", MergeDayAndFullData);
        }

        /// <summary>
        /// Clears isNavigating so taps work again after a pushed page is popped, then reloads
        /// inspections without forcing and rebuilds the rows.
        /// </summary>
        public async void OnAppearing()
        {
            isNavigating = false;
            await vm.PopulateInspections(false).ContinueWith(o => vm.BuildDisplayListForDay());
        }

        /// <summary>
        /// Replaces every inspection on the message's day with the ones it carries. It then drops
        /// property matches that now have an inspection, copies that day's times onto matching
        /// properties and rebuilds the rows. Example: 3 inspections on the day and 2 on other days,
        /// plus a message bringing 4, leaves 2 + 4 = 6 inspections.
        /// </summary>
        private void MergeDayAndFullData(ContentPage sender, OrganiseDataModel orgDataForDay)
        {
            try
            {
                var day = orgDataForDay.SelectedDate;

                if (vm.InspectionList != null)
                {
                    //remove inspections for this day
                    vm.InspectionList.RemoveAll(i => i.InspDetail.StartDayTime.Date == day);

                    //insert inspections from organise data
                    vm.InspectionList.AddRange(orgDataForDay.Inspections);

                    // Raised by hand because the list is changed in place, not reassigned.
                    vm.NotifyPropertyChanged(nameof(vm.InspectionList));

                    //remove properties that are now inspections
                    foreach (var inspection in vm.InspectionList)
                    {
                        // Checks every inspection, not only the newly added ones, and removes
                        // property matches by property ID.
                        vm.PropertyMatchList?.RemoveAll(p => p.PropDetail.ID == inspection.PropDetail.ID);
                    }
                }

                if (orgDataForDay != null && orgDataForDay.Properties != null)
                {
                    foreach (var property in orgDataForDay.Properties)
                    {
                        // A property is updated only if it is already in the full list and both
                        // copies already have an entry for the day; all other properties in the
                        // message are ignored.
                        var propInFullList = vm.PropertyMatchList.Where(p => p.PropDetail.ID == property.PropDetail.ID).FirstOrDefault();
                        if (propInFullList != null
                            && propInFullList.AllInspectionTimes.ContainsKey(day)
                            && property.AllInspectionTimes.ContainsKey(day))
                        {
                            propInFullList.AllInspectionTimes[day] = property.AllInspectionTimes[day];
                        }
                    }
                }

                vm.BuildDisplayListForDay();
                // Raised explicitly after the rebuild so the bound list picks up the new rows.
                vm.NotifyPropertyChanged(nameof(vm.DisplayListForDay));

            }
            catch (Exception e)
            {
                TorreLor.Services.LoggerService.TrackError(e);
            }
        }

        /// <summary>
        /// Creates three row templates: an empty-day divider, a property-match divider and an
        /// inspection row. The selector stored in resources chooses among them.
        /// </summary>
        private void PopulateTemplateSelector()
        {
            try
            {
                //create templates
                var templateSelector = new InspectionTemplateSelector();

                templateSelector.EmptyListTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();
                    var view = new NoInspectionsDividerView();
                    // Each divider view gets the row's ListItem through its OrganisePropertyList
                    // bindable property.
                    view.SetBinding(NoInspectionsDividerView.OrganisePropertyListProperty, nameof(OrganiseListItemModel.ListItem));
                    cell.View = view;
                    return cell;
                });

                templateSelector.PropertyMatchDividerTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();
                    var view = new InspectionDividerView();
                    view.SetBinding(InspectionDividerView.OrganisePropertyListProperty, nameof(OrganiseListItemModel.ListItem));
                    cell.View = view;
                    return cell;
                });

                templateSelector.InspectionTemplate = new DataTemplate(() =>
                {
                    var cell = new ViewCell();
                    // The handler trims this cell's context actions once its row data is known, so
                    // the order they are added below matters.
                    cell.BindingContextChanged += InspectionTemplateView_BindingContextChanged;

                    var menuItem = new MenuItem
                    {
                        Text = "Confirm",
                        Command = new Command<InspectionData>(async (inspData) => {
                            try
                            {
                                await App.InspectionService.ConfirmInspection(inspData);
                                var listInspections = await App.InspectionService.GetInspections();
                                vm.InspectionList = listInspections ?? new List<InspectionData>();
                                vm.BuildDisplayListForDay();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("InspectionListView", "Confirm inspection command", ex);
                            }
                        }),
                    };
                    // Binding the parameter to ListItem makes each command receive the row's
                    // InspectionData.
                    menuItem.SetBinding(MenuItem.CommandParameterProperty, nameof(OrganiseListItemModel.ListItem));

                    // Confirm is added first and sits at index 0, which
                    // InspectionTemplateView_BindingContextChanged removes by position.
                    cell.ContextActions.Add(menuItem);

                    menuItem = new MenuItem
                    {
                        Text = "Cancel",
                        Command = new Command<InspectionData>(ConfirmCancelInspection),
                        IsDestructive = true
                    };
                    menuItem.SetBinding(MenuItem.CommandParameterProperty, nameof(OrganiseListItemModel.ListItem));

                    cell.ContextActions.Add(menuItem);

                    menuItem = new MenuItem
                    {
                        Text = "Map",
                        Command = new Command<InspectionData>(OpenOnDeviceMap),
                    };
                    menuItem.SetBinding(MenuItem.CommandParameterProperty, nameof(OrganiseListItemModel.ListItem));
                    cell.ContextActions.Add(menuItem);


                    var view = new InspectionView();
                    // OrganiseList is assigned the DisplayListForDay value current when the cell
                    // is created; it is not a binding.
                    view.OrganiseList = vm.DisplayListForDay;
                    view.InspectionType = OrganiseListItemType.Inspection;
                    view.SetBinding(InspectionView.InspectionDataProperty, nameof(OrganiseListItemModel.ListItem));
                    view.openRideShareDialog += ShowRideShareDialog;
                    cell.View = view;
                    return cell;
                });

                //set into resources
                Xamarin.Forms.Application.Current.Resources["InspectionTemplateSelector"] = templateSelector;
                return;
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListView", "PopulateTemplateSelector", ex);
            }
        }

        private void ShowRideShareDialog(object sender, EventArgs e)
        {
            try
            {
                openRideShare?.Invoke(sender, null);
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListView", "ShowRideShareDialog", ex);
            }
        }

        /// <summary>
        /// Runs whenever an inspection cell gets new row data. Past inspections (UTC start before
        /// now) lose all actions. Future ones keep Confirm only when their status is
        /// RemindedSMSReply, otherwise Confirm at index 0 is removed, leaving Cancel and Map.
        /// </summary>
        private void InspectionTemplateView_BindingContextChanged(object sender, EventArgs e)
        {
            try
            {
                // The null check reads this view's BindingContext (the view model), not the
                // cell's.
                OnBindingContextChanged();
                
                if (BindingContext == null)
                    return;

                var cell = (ViewCell)sender;

                var organiseItem = cell.BindingContext as OrganiseListItemModel;
                if (organiseItem != null)
                {
                    // The cast relies on this handler being attached only to cells built by the
                    // inspection template.
                    var inspection = (InspectionData)organiseItem.ListItem;

                    if (inspection.InspDetail.StartDayTimeUTC < DateTime.UtcNow)
                    {
                        cell.ContextActions.Clear();
                    }
                    else if (inspection.InspDetail.EnquiryInspectionStatus != InspectionStatus.RemindedSMSReply)
                    {
                        cell.ContextActions.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListView", "InspectionTemplateView_BindingContextChanged", ex);
            }
        }

        /// <summary>
        /// Cancels only when the user answers "Yes". It then reloads without forcing, treats null
        /// as an empty list and rebuilds the rows.
        /// </summary>
        private async void ConfirmCancelInspection(InspectionData insp)
        {
            try
            {
                var confirmResult = await TorreLor.Services.DialogService.DisplayConfirm("Cancel " + Culture.Inspection, "Are you sure you wish to cancel you " + Culture.Inspection + "?", "Yes", "No");
                if (confirmResult)
                {
                    await App.InspectionService.CancelInspection(insp);
                    var listInspections = await App.InspectionService.GetInspections();
                    vm.InspectionList = listInspections ?? new List<InspectionData>();
                    vm.BuildDisplayListForDay();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListView", "ConfirmCancelInspection", ex);
            }
        }

        /// <summary>
        /// Builds a directions link from the property's address and opens it in the platform's map
        /// app. Any failure along the way ends in the same alert: a failed or empty encoding, an
        /// unsupported platform, an unparsable URI or OpenUri throwing.
        /// </summary>
        private async void OpenOnDeviceMap(InspectionData inspData)
        {
            bool isOpened = false;

            var addressEncoded = "";
            try
            {
                // UrlEncode turns spaces into '+' and escapes reserved characters, so the address
                // fits into a query value.
                addressEncoded = WebUtility.UrlEncode(inspData.PropDetail.Address);
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListView", "Address encoding failed: " + inspData.PropDetail.Address, ex);
            }
            // An empty or null address, or a failed encoding, skips straight to the alert.
            if (!string.IsNullOrEmpty(addressEncoded))
            {
                string url = "";
                // Platforms other than iOS, Android and UWP leave url empty and fall through to
                // the alert.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        url = "http://maps.apple.com/?daddr=" + addressEncoded;
                        break;
                    case Device.Android:
                        url = "google.navigation:q=" + addressEncoded;
                        break;
                    case Device.UWP:
                        url = "bingmaps:?rtp=~adr." + addressEncoded;
                        break;
                }

                if (!string.IsNullOrEmpty(url))
                {
                    Uri uri;
                    // Custom schemes such as google.navigation and bingmaps still parse as
                    // absolute URIs, so all three branches reach OpenUri.
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                    {
                        try
                        {
                            Device.OpenUri(uri);
                            isOpened = true;
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("InspectionListView", "Device.OpenUri: " + uri.ToString(), ex);
                            isOpened = false;
                        }
                    }
                }
            }

            if (!isOpened)
            {
                await TorreLor.Services.DialogService.DisplayAlert("Load Directions", "Directions to this property couldn't be loaded. Please try again later", "OK");
            }
        }

        /// <summary>
        /// The sender is the newly chosen DateTime, not the calendar, so the handler unboxes it.
        /// The flag is reset in finally, so a failed load does not block later date changes.
        /// </summary>
        private async void CalendarView_DateUpdated(object sender, System.EventArgs e)
        {
            if (isDateUpdatedProcessing)
                return;

            isDateUpdatedProcessing = true;

            try
            {
                var selectedDate = (DateTime)sender;
                vm.SelectedDate = selectedDate;
                await vm.PopulateInspections(forceRefresh: false).ContinueWith(o => vm.BuildDisplayListForDay());
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListView", "CalendarView_DateUpdated", ex);
            }
            finally
            {
                isDateUpdatedProcessing = false;
            }
        }

        /// <summary>
        /// Divider rows open the organise-times page for their time span, and inspection rows open
        /// the property page. Clearing SelectedItem afterwards lets the same row be tapped again.
        /// </summary>
        private async void lvDisplayListForDay_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null || e.Item == null)
                    return;

                OrganiseListItemModel item = (OrganiseListItemModel)e.Item;

                switch (item.Type)
                {
                    case OrganiseListItemType.PropertyMatchDivider:
                        // For a divider row, ListItem holds the properties available in that span,
                        // and TimeSpanStart and TimeSpanEnd bound it.
                        await NavigateToOrganiseDay((List<OrganisePropertyModel>)item.ListItem, item.TimeSpanStart, item.TimeSpanEnd);
                        break;

                    case OrganiseListItemType.Inspection:

                        if (!isNavigating)
                        {
                            isNavigating = true;

                            var inspectionItem = (InspectionData)item.ListItem;
                            // Opens the property page with no value for its second argument and
                            // with this inspection's details.
                            var propertyPage = new PropertyPage(inspectionItem.PropDetail, null, inspectionItem.InspDetail);
                            // A processed booking forces a fresh reload so the list shows the
                            // booking's effect.
                            propertyPage.OnBookingProcessed += PropPage_OnBookingProcessed;
                            await NavigationService.NavigateTo(propertyPage, true);
                        }

                        break;

                    default:
                        break;
                }

                lvDisplayListForDay.SelectedItem = null;
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListView", "lvDisplayListForDay_ItemTapped", ex);
            }
        }

        private async void PropPage_OnBookingProcessed(object sender, EventArgs e)
        {
            await vm.PopulateInspections(forceRefresh: true).ContinueWith(o => vm.BuildDisplayListForDay());
        }

        /// <summary>
        /// Opens the organise-times page for a span of the selected day. It passes the span's
        /// properties, every property viewable that day, an empty list for the sixth argument and
        /// the inspections already booked on that day.
        /// </summary>
        private async System.Threading.Tasks.Task NavigateToOrganiseDay(List<OrganisePropertyModel> propsAvailInTimeSpan, DateTime spanStart, DateTime spanEnd)
        {
            try
            {
                if (isNavigating)
                    return;

                isNavigating = true;

                var allProperties = vm.GetPropertiesAvailableToViewOnDay(vm.SelectedDate);

                if (vm.InspectionList != null)
                {
                    // Matches on the date part of each inspection's start, against SelectedDate.
                    var inspectionsOnSelectedDay = vm.InspectionList.Where(i => i.InspDetail.StartDayTime.Date == vm.SelectedDate).ToList();

                    var selectTimesPage = new OrganiseSelectTimesPage(vm.SelectedDate, spanStart, spanEnd, propsAvailInTimeSpan, allProperties, new List<OrganisePropertyModel>(), inspectionsOnSelectedDay);
                    selectTimesPage.OnPropertyUpdated += SelectTimesPage_OnPropertyUpdated;
                    await NavigationService.NavigateTo(selectTimesPage, true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListView", "NavigateToOrganiseDay", ex);
            }
        }

        /// <summary>
        /// The sender is the updated property itself. A deleted one is removed from
        /// PropertyMatchList by ID; when none matches, Remove(null) leaves the list unchanged. The
        /// rows are not rebuilt here but on the next BuildDisplayListForDay call, such as the one
        /// in OnAppearing.
        /// </summary>
        private void SelectTimesPage_OnPropertyUpdated(object sender, EventArgs e)
        {
            try
            {
                var property = (PropertyModel)sender;
                if (property.Deleted)
                {
                    var propertyInList = vm.PropertyMatchList.Where(p => p.PropDetail.ID == property.ID).FirstOrDefault();
                    vm.PropertyMatchList.Remove(propertyInList);
                }                
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListView", "SelectTimesPage_OnPropertyUpdated", ex);
            }
        }

    }
}
