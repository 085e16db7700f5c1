/*
 * Shows activity items grouped by property, one row per property for the chosen tab, with that
 * property's newest item as the row. PopulatePropertyActivityAsync fills ActivityList from
 * ActivityService, then calls FilterActivity. FilterActivity builds per-property dictionaries and
 * lets one or two Assign helpers collect the property IDs that belong on SelectedTab. It then
 * passes those IDs to GenerateRecentActivityList, which fills FilteredActivityList. Toggling group
 * activity and loading more data both end in FilterActivity, so the visible list is rebuilt from
 * the whole ActivityList rather than patched item by item.
 */
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorreLor.View;
using TorreLor.Model;
using TorreLor.Services;
using Plugin.FacebookClient.Abstractions;
using Newtonsoft.Json;
using Xamarin.Essentials;
using TorreLor.Extensions;
using TorreLor.Helpers;
using Xamarin.CommunityToolkit.Helpers;
using Plugin.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace TorreLor.ViewModel.MyActivity
{
    public class ActivityListPageViewModel : BaseNavigationPageViewModel
    {
        #region Public Properties

        /// <summary>
        /// Starts true, so items from every user are shown at first; this matches the filled group
        /// icon that groupActivityImage starts with.
        /// </summary>
        bool showGroupActivity = true;
        public bool ShowGroupActivity
        {
            get
            {
                return showGroupActivity;
            }
            set
            {
                // GroupActivityTextColor is also notified because it has no backing field and is
                // computed from this flag; without that call the bound text colour would not
                // refresh on toggle.
                showGroupActivity = value;
                NotifyPropertyChanged("ShowGroupActivity");
                NotifyPropertyChanged("GroupActivityTextColor");
            }
        }

        ImageSource groupActivityImage = "inboxmenu_group_filled.png";

        public ImageSource GroupActivityImage
        {
            get
            {
                return groupActivityImage;
            }
            set
            {
                groupActivityImage = value;
                NotifyPropertyChanged("GroupActivityImage");
            }
        }

        /// <summary>
        /// Read again each time ShowGroupActivity raises its notification. It returns the colour
        /// from Colors.GetDynamicResource, given Maroon and the PrimaryColor key, while group
        /// activity is on, and Grey while it is off.
        /// </summary>
        public Color GroupActivityTextColor
        {
            get
            {
                if (ShowGroupActivity)
                {
                    return Colors.GetDynamicResource(Colors.Maroon, "PrimaryColor");
                }
                else
                {
                    return Colors.Grey;
                }
            }
        }

        bool showGroupOption;

        public bool ShowGroupOption
        {
            get
            {
                return showGroupOption;
            }
            set
            {
                showGroupOption = value;
                NotifyPropertyChanged(nameof(ShowGroupOption));
            }
        }

        Command toggleGroupActivity;

        public Command ToggleGroupActivity
        {
            get
            {
                // Created on first read and cached, so the view binds to one Command instance.
                return toggleGroupActivity ?? (toggleGroupActivity = new Command(ExecuteToggleGroupActivity));
            }
        }

        /// <summary>
        /// Flips the flag, swaps the icon to match, then re-filters locally; no data is fetched
        /// here.
        /// </summary>
        void ExecuteToggleGroupActivity()
        {
            ShowGroupActivity = !ShowGroupActivity;

            if (ShowGroupActivity)
            {
                GroupActivityImage = "inboxmenu_group_filled.png";
            }
            else
            {
                GroupActivityImage = "inboxmenu_group.png";
            }

            // GenerateRecentActivityList reads ShowGroupActivity, so the flag must be flipped
            // before this call for the new filter to apply.
            FilterActivity();
        }

        /// <summary>
        /// The unfiltered items from the last fetch; the view shows FilteredActivityList, which is
        /// derived from this.
        /// </summary>
        public List<PropertyActivityItemModel> ActivityList
        {
            get
            {
                return activityList;
            }
            set
            {
                activityList = value;
                NotifyPropertyChanged("ActivityList");
            }
        }

        /// <summary>
        /// FilterActivity refills this instance with ReplaceRange instead of assigning a new one,
        /// so this setter is normally not called during filtering.
        /// </summary>
        public ObservableRangeCollection<PropertyActivityItemModel> FilteredActivityList
        {
            get
            {
                return filteredActivityList;
            }
            set
            {
                filteredActivityList = value;
                NotifyPropertyChanged("FilteredActivityList");
            }
        }

        /// <summary>
        /// Earliest date sent to ActivityService. It starts 7 days back, and each load-more moves
        /// it another 21 days back.
        /// </summary>
        public DateTime PeriodStart
        {
            get
            {
                return periodStart;
            }
            set
            {
                periodStart = value;
                NotifyPropertyChanged("PeriodStart");
            }
        }

        /// <summary>
        /// Computed on every read and never notified here, so a change of country shows only when
        /// the binding is read again.
        /// </summary>
        public bool IsShowApplyIcon
        {
            get
            {
                return PreferencesService.Country != Model.Country.Scotland;
            }
        }

        /// <summary>
        /// Notifies only on a real change, so setting the same value twice raises no extra event.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged("IsLoading");
                }
            }
        }

        public bool IsLoadingMore
        {
            get
            {
                return isLoadingMore;
            }
            set
            {
                if (isLoadingMore != value)
                {
                    isLoadingMore = value;
                    NotifyPropertyChanged("IsLoadingMore");
                }
            }
        }

        public bool IsRefreshing
        {
            get
            {
                return isRefreshing;
            }
            set
            {
                isRefreshing = value;
                NotifyPropertyChanged("IsRefreshing");
            }
        }

        public List<ActivityTab> IncludedTabs
        {
            get
            {
                return includedTabs;
            }
            set
            {
                if (includedTabs != value)
                {
                    includedTabs = value;
                    NotifyPropertyChanged("IncludedTabs");
                }
            }
        }

        public ActivityTab SelectedTab
        {
            get
            {
                return selectedTab;
            }
            set
            {
                if (selectedTab != value)
                {
                    selectedTab = value;
                    NotifyPropertyChanged("SelectedTab");
                }
            }
        }

        public Command RefreshActivity
        {
            get
            {
                return refreshActivity;
            }
            set
            {
                if (refreshActivity != value)
                {
                    refreshActivity = value;
                    NotifyPropertyChanged("RefreshActivity");
                }
            }
        }

        public Command RefreshAllActivities
        {
            get
            {
                return refreshAllActivities;
            }
            set
            {
                if (refreshAllActivities != value)
                {
                    refreshAllActivities = value;
                    NotifyPropertyChanged("RefreshAllActivities");
                }
            }
        }

        public Command<ActivityTab> UpdateSelectedTab
        {
            get
            {
                return updateSelectedTab;
            }
            set
            {
                if (updateSelectedTab != value)
                {
                    updateSelectedTab = value;
                    NotifyPropertyChanged("UpdateSelectedTab");
                }
            }
        }

        #endregion

        #region Private Variables

        DateTime periodStart;
        bool isLoading;
        bool isLoadingMore;
        bool isRefreshing;
        List<ActivityTab> includedTabs;
        ActivityTab selectedTab;
        Command refreshActivity;
        Command refreshAllActivities;
        Command<ActivityTab> updateSelectedTab;
        List<PropertyActivityItemModel> activityList = new List<PropertyActivityItemModel>();
        ObservableRangeCollection<PropertyActivityItemModel> filteredActivityList = new ObservableRangeCollection<PropertyActivityItemModel>();
        #endregion


        #region Constructors

        /// <summary>
        /// Sets the footer, the chat button and the initial filter state: the All tab with a 7-day
        /// window.
        /// </summary>
        public ActivityListPageViewModel(BindableObject page) : base(page)
            {
            ActiveFooterMenu = FooterMenuOption.Activity;

            MenuRightButtonImage = "chat_title_bar.png";
            MenuRightButtonCommand = LiveChatCommand;
            IsMenuRightButtonVisible = true;

            IncludedTabs = new List<ActivityTab>();
            SelectedTab = ActivityTab.All;
            // Example: with Now on the 20th, the first fetch starts on the 13th.
            PeriodStart = DateTime.Now.AddDays(-7);
        }

        #endregion

        #region Commands

        Command loadMoreData;

        public Command LoadMoreData
        {
            get
            {
                return loadMoreData ?? (loadMoreData = new Command(ExecuteLoadMoreData));
            }
        }

        /// <summary>
        /// async void because Command needs a void handler. IsLoadingMore guards re-entry while a
        /// fetch runs, so repeated triggers while scrolling start only one load.
        /// </summary>
        async void ExecuteLoadMoreData()
        {
            if (IsLoadingMore) return;

            IsLoadingMore = true;

            try
            {
                // Widens the window instead of paging. Starting from Now−7 days, the first call
                // gives Now−28 and the second Now−49. The whole list from the new start replaces
                // ActivityList rather than being appended to it.
                PeriodStart = PeriodStart.AddDays(-21);
                await PopulatePropertyActivityAsync();
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListViewViewModel", "ExecuteLoadMoreData", ex);
            }
            finally
            {
                // Cleared in finally so that a failed fetch does not block later load-more
                // requests.
                IsLoadingMore = false;
            }
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Passes the periodStart field, which PeriodStart keeps in step. If GetAll throws, the
        /// error goes to LoggerService, FilterActivity is skipped, and both lists keep their
        /// previous contents.
        /// </summary>
        public async Task PopulatePropertyActivityAsync()
            {
            try
            {
                ActivityList = await ActivityService.Instance.GetAll(periodStart, true);                
                FilterActivity();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public void FilterActivity()
        {
            try
            {
                // activityDictionary holds every item per property and is used to pick the row
                // shown. eventDictionary leaves out Shortlisted and AgentContacted items, so the
                // newest-item checks in the Assign helpers look past shortlisting and agent
                // contact.
                Dictionary<int, List<PropertyActivityItemModel>> activityDictionary = new Dictionary<int, List<PropertyActivityItemModel>>();
                Dictionary<int, List<PropertyActivityItemModel>> eventDictionary = new Dictionary<int, List<PropertyActivityItemModel>>();
                foreach (var item in ActivityList)
                {
                    if (!activityDictionary.ContainsKey(item.PropertyID))
                    {
                        activityDictionary.Add(item.PropertyID, new List<PropertyActivityItemModel>());
                    }

                    activityDictionary[item.PropertyID].Add(item);

                    // Example: a property with a ROLEvent on day 1 and a Shortlisted item on day 2
                    // has both in activityDictionary. Only the ROLEvent goes into eventDictionary,
                    // so the ROL checks still see it as the newest event.
                    if (item.ActivityType != PropertyActivityItemType.Shortlisted && item.ActivityType != PropertyActivityItemType.AgentContacted)
                    {
                        if (!eventDictionary.ContainsKey(item.PropertyID))
                        {
                            eventDictionary.Add(item.PropertyID, new List<PropertyActivityItemModel>());
                        }

                        eventDictionary[item.PropertyID].Add(item);
                    }
                }

                // Used as a set of property IDs: only the keys matter, and each value is true.
                Dictionary<int, bool> pIDs = new Dictionary<int, bool>();
                switch (SelectedTab)
                {
                    case ActivityTab.Shortlist:
                    {
                        // Matches a property with any Shortlisted item, not only one whose newest
                        // item is Shortlisted.
                        AssignPropertiesThatContainActivity(PropertyActivityItemType.Shortlisted, pIDs);
                        break;
                    }
                    // Both tabs share one helper, which picks its status range by the tab passed
                    // in.
                    case ActivityTab.Waiting:
                    case ActivityTab.Registered:
                    {
                        AssignPropertiesWithRecentROLEvent(SelectedTab, eventDictionary, pIDs);
                        break;
                    }
                    case ActivityTab.Inspected:
                    {
                        // A property can qualify through either test. Each helper skips IDs that
                        // are already present, so a property that passes both is added only once.
                        AssignPropertiesWithRecentROLEvent(SelectedTab, eventDictionary, pIDs);

                        //Check whether this is a pending rating item
                        AssignPropertiesWithRecentActivity(PropertyActivityItemType.PendingRating, eventDictionary, pIDs);
                        break;
                    }
                    case ActivityTab.Applied:
                    {
                        // Matches a property with any ApplicationUpdate item, at any age.
                        AssignPropertiesThatContainActivity(PropertyActivityItemType.ApplicationUpdate, pIDs);
                        break;
                    }
                    case ActivityTab.Cancelled:
                    {
                        // Adds properties whose newest event is a PropertyRemoved item to those
                        // with a cancelled ROL status.
                        AssignPropertiesWithRecentROLEvent(SelectedTab, eventDictionary, pIDs);

                        //Check whether it was cancelled because the property was removed
                        AssignPropertiesWithRecentActivity(PropertyActivityItemType.PropertyRemoved, eventDictionary, pIDs);
                        break;
                    }
                    case ActivityTab.Unread:
                    {
                        // A single unviewed item is enough to list the property. The row shown is
                        // still the property's newest item, which may itself be viewed.
                        foreach (var pa in ActivityList.Where(pa => pa.Viewed == false))
                        {
                            if (!pIDs.ContainsKey(pa.PropertyID))
                            {
                                pIDs.Add(pa.PropertyID, true);
                            }
                        }

                        break;
                    }
                    // Covers All, the tab the constructor starts on, and any other tab value not
                    // handled above: every property in ActivityList gets a row.
                    default:
                    {
                        foreach (var item in ActivityList)
                        {
                            if (!pIDs.ContainsKey(item.PropertyID))
                            {
                                pIDs.Add(item.PropertyID, true);
                            }
                        }

                        break;
                    }
                }
                
                // Guards against FilteredActivityList having been set to null from outside, since
                // ReplaceRange needs an instance.
                if (FilteredActivityList == null) FilteredActivityList = new ObservableRangeCollection<PropertyActivityItemModel>();
                // Rows come from activityDictionary, not eventDictionary, so a row can show a
                // Shortlisted or AgentContacted item even on an event-based tab.
                FilteredActivityList.ReplaceRange(GenerateRecentActivityList(pIDs, activityDictionary));
            }
            catch (Exception ex)
            {
                // On any exception the visible list keeps its previous contents.
                Logger.LogError("ActivityListViewViewModel", "FilterActivity", ex);
            }
        }

        /// <summary>
        /// Sends the whole item serialized as JSON. Failures are logged and not rethrown, so the
        /// caller cannot tell whether the server accepted the update.
        /// </summary>
        public async Task UpdateActivityItemOnServer(PropertyActivityItemModel paItem)
        {
            try
            {
                var json = JsonConvert.SerializeObject(paItem);
                await RemoteDataService.Instance.HttpPost("api/Activity/Item/Update", json);
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListViewViewModel", "UpdateActivityItemOnServer", ex);
            }
        }

        void AssignPropertiesThatContainActivity(PropertyActivityItemType activityType, Dictionary<int, bool> pIDs)
        {
            try
            {
                // A property with several matching items comes up once per item; the ContainsKey
                // check skips the repeats.
                foreach(var propertyID in ActivityList.Where(a => a.ActivityType == activityType).Select(a => a.PropertyID))
                {                    
                    if (!pIDs.ContainsKey(propertyID))
                    {
                        if (activityType == PropertyActivityItemType.Shortlisted)
                        {
                            //Make sure the property wasn't removed
                            var removedItem = ActivityList.Where(a => a.PropertyID == propertyID && a.ActivityType == PropertyActivityItemType.PropertyRemoved).FirstOrDefault();

                            if (removedItem == null)
                            {
                                pIDs.Add(propertyID, true);                            
                            }
                        }
                        else
                        {
                            pIDs.Add(propertyID, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListViewViewModel", "AssignPropertiesThatContainActivity", ex);
            }
        }

        /// <summary>
        /// Chooses properties by their newest event, which must be a ROLEvent; its StatusID and
        /// EventDate then decide the tab. A property whose newest event is of another type is
        /// skipped, even if it has older ROL events.
        /// </summary>
        void AssignPropertiesWithRecentROLEvent(ActivityTab tab, Dictionary<int, List<PropertyActivityItemModel>> paDictionary, Dictionary<int, bool> pIDs)
        {
            try
            {
                foreach (var pid in paDictionary)
                {
                    int key = pid.Key;

                    // Every list in the dictionaries FilterActivity builds holds at least one
                    // item, so FirstOrDefault returns null only for lists passed in from
                    // elsewhere.
                    PropertyActivityItemModel pa = pid.Value.OrderByDescending(paItem => paItem.DateAddedUTC).FirstOrDefault();

                    // check that the top item is ROLEvent - only then is it relevant for the current tab
                    if (pa != null && pa.ActivityType == PropertyActivityItemType.ROLEvent)
                    {
                        switch (tab)
                        {
                            case ActivityTab.Waiting:
                            {
                                // Example: a StatusID of 429 is Waiting, and 430 is not.
                                if (pa.StatusID < 430 && !pIDs.ContainsKey(key))
                                {
                                    pIDs.Add(key, true);
                                }
                            
                                break;
                            }
                            case ActivityTab.Registered:
                            {
                                // Example: StatusID 500 with an EventDate tomorrow is Registered.
                                // StatusID 600 with a future EventDate matches neither Registered
                                // nor Inspected. An EventDate equal to Globals.Epoch never
                                // qualifies.
                                if (pa.StatusID >= 430 && 
                                    pa.StatusID <= 560 && 
                                    pa.EventDate != Globals.Epoch && 
                                    pa.EventDate > DateTime.Now && 
                                    !pIDs.ContainsKey(key))
                                {
                                    pIDs.Add(key, true);
                                }

                                break;
                            }
                            case ActivityTab.Inspected:
                            {
                                // Overlaps Registered for StatusID 430 to 560, and EventDate
                                // decides between them: a future date means Registered, now or
                                // past means Inspected. Example: StatusID 500 on yesterday's date
                                // is Inspected.
                                if (pa.StatusID >= 430 && 
                                    pa.StatusID <= 1000 && 
                                    pa.EventDate != Globals.Epoch && 
                                    pa.EventDate <= DateTime.Now && 
                                    !pIDs.ContainsKey(key))
                                {
                                    pIDs.Add(key, true);
                                }

                                break;
                            }
                            case ActivityTab.Cancelled:
                            {
                                // StatusID 1000 still counts as Inspected, and 1001 or above
                                // counts as Cancelled, whatever the EventDate. Any tab other than
                                // the four handled here adds nothing.
                                if (pa.StatusID > 1000 && !pIDs.ContainsKey(key))
                                {
                                    pIDs.Add(key, true);
                                }

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListViewViewModel", "AssignPropertiesWithRecentROLEvent", ex);
            }
        }

        /// <summary>
        /// Unlike AssignPropertiesThatContainActivity, this matches only when the newest event of
        /// the property is of the given type, so an older match does not count.
        /// </summary>
        void AssignPropertiesWithRecentActivity(PropertyActivityItemType activityType, Dictionary<int, List<PropertyActivityItemModel>> paDictionary, Dictionary<int, bool> pIDs)
        {
            try
            {
                foreach (var pid in paDictionary)
                {
                    int key = pid.Key;
                    PropertyActivityItemModel pa = pid.Value.OrderByDescending(paItem => paItem.DateAddedUTC).FirstOrDefault();

                    // check that the top item is of the type that we're interested in - only then is it relevant for the current tab
                    if (pa != null && pa.ActivityType == activityType && !pIDs.ContainsKey(key))
                    {
                        pIDs.Add(key, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListViewViewModel", "AssignPropertiesWithRecentActivity", ex);
            }
        }

        /// <summary>
        /// Returns at most one item per property in pIDs: the newest item from paDictionary. An ID
        /// with no entry in paDictionary is skipped.
        /// </summary>
        List<PropertyActivityItemModel> GenerateRecentActivityList(Dictionary<int, bool> pIDs, Dictionary<int, List<PropertyActivityItemModel>> paDictionary)
        {
            try
            {
                List<PropertyActivityItemModel> list = new List<PropertyActivityItemModel>();

                foreach (var pid in pIDs)
                {
                    int key = pid.Key;
                    if (paDictionary.ContainsKey(key))
                    {
                        PropertyActivityItemModel pa = paDictionary[key].OrderByDescending(pai => pai.DateAddedUTC).FirstOrDefault();

                        if (pa != null)
                        {
                            // With group activity off, a property whose newest item belongs to
                            // another user is dropped entirely. The current user's older items for
                            // that property are not used instead.
                            if (ShowGroupActivity)
                            {
                                list.Add(pa);
                            }
                            else if (!ShowGroupActivity && pa.UserID == App.User.UserID)
                            {
                                list.Add(pa);
                            }
                        }
                    }
                }

                // Rows are ordered newest first. The order of pIDs does not matter.
                return list.OrderByDescending(pa => pa.DateAddedUTC).ToList();
            }
            catch (Exception ex)
            {
                Logger.LogError("ActivityListViewViewModel", "GenerateRecentActivityList", ex);
                // On failure an empty list is returned, so ReplaceRange clears the visible list
                // rather than leaving stale rows.
                return new List<PropertyActivityItemModel>();
            }
        }

        #endregion


    }
}
