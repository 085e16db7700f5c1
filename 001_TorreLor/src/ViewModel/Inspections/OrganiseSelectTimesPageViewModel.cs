/*
 * Lets the user choose inspection times for a set of properties on one day (SelectedDate) within a
 * time window (TimeSpanStart to TimeSpanEnd), either one at a time or automatically. Choosing a
 * time for one property marks nearby slots of the remaining properties unavailable, using travel
 * times, through the shared Available flags on OrganiseInspectionTimeModel objects. Chosen
 * properties move from PropsAvailInTimeSpan to PropsWithTimeSelected. MergeTimeSpanAndDayLists
 * then folds the window's results into the whole-day lists and fills PropsSelectedTimeOnDay.
 * SaveInspectionsToServerAsync posts that list, so the merge must run first, and InspOnDay must be
 * set by the caller because the constructor does not create it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Inspections 
{
    public class OrganiseSelectTimesPageViewModel : BaseNavigationPageViewModel 
    {
        bool isLoading;
        DateTime selectedDate;
        DateTime timeSpanStart;
        DateTime timeSpanEnd;
        /// <summary>
        /// Every property that can be inspected anywhere on SelectedDate; the merge writes window
        /// results back into these objects.
        /// </summary>
        List<OrganisePropertyModel> propsAvailOnDay;
        List<InspectionData> inspOnDay;
        List<OrganisePropertyModel> propsSelectedTimeOnDay;
        
        /// <summary>
        /// Properties still waiting for a time inside the current window; the page's Title count is
        /// taken from this collection.
        /// </summary>
        ObservableCollection<OrganisePropertyModel> propsAvailInTimeSpan;
        ObservableCollection<OrganisePropertyModel> propsWithTimeSelected;

        public bool IsLoading {
            get { return isLoading; }
            set {
                if (isLoading != value) {
                    isLoading = value;
                    NotifyPropertyChanged ("IsLoading");
                }
            }
        }

        public DateTime SelectedDate {
            get { return selectedDate; }
            set {
                selectedDate = value;
                NotifyPropertyChanged ("SelectedDate");
            }
        }

        public DateTime TimeSpanStart {
            get { return timeSpanStart; }
            set {
                timeSpanStart = value;
                NotifyPropertyChanged ("TimeSpanStart");
            }
        }
        
        public DateTime TimeSpanEnd {
            get { return timeSpanEnd; }
            set {
                timeSpanEnd = value;
                NotifyPropertyChanged ("TimeSpanEnd");
            }
        }

        public List<OrganisePropertyModel> PropsAvailOnDay {
            get {
                return propsAvailOnDay;
            }
            set {
                propsAvailOnDay = value;
                NotifyPropertyChanged("PropsAvailOnDay");
            }
        }

        public List<InspectionData> InspOnDay {
            get {
                return inspOnDay;
            }
            set {
                inspOnDay = value;
                NotifyPropertyChanged("InspOnDay");
            }
        }

        public List<OrganisePropertyModel> PropsSelectedTimeOnDay {
            get {
                return propsSelectedTimeOnDay;
            }
            set {
                propsSelectedTimeOnDay = value;
                NotifyPropertyChanged("PropsSelectedTimeOnDay");
            }
        }
        
        public ObservableCollection<OrganisePropertyModel> PropsAvailInTimeSpan {
            get {
                return propsAvailInTimeSpan;
            }
            set {
                propsAvailInTimeSpan = value;
                NotifyPropertyChanged("PropsAvailInTimeSpan");
                // Title is derived from this collection, so it is refreshed only when the
                // collection is reassigned, not when items are removed in place.
                NotifyPropertyChanged("Title");
            }
        }

        public ObservableCollection<OrganisePropertyModel> PropsWithTimeSelected {
            get {
                return propsWithTimeSelected;
            }
            set {
                propsWithTimeSelected = value;
                NotifyPropertyChanged("PropsWithTimeSelected");
            }
        }

        /// <summary>
        /// Any count below 2 gives the singular form, so 0 gives "0 property", 1 gives "1 property"
        /// and 3 gives "3 properties".
        /// </summary>
        public string Title {
            get {
                int count = PropsAvailInTimeSpan.Count;
                if (count < 2) {
                    return count.ToString() + " property";
                }
                return count.ToString() + " properties";
            }
        }

        /// <summary>
        /// Creates the four collections so Title and the loops can run before any data arrives; the
        /// dates and InspOnDay start unset.
        /// </summary>
        public OrganiseSelectTimesPageViewModel (BindableObject page) : base (page) 
        {
            PropsSelectedTimeOnDay = new List<OrganisePropertyModel>();
            PropsWithTimeSelected = new ObservableCollection<OrganisePropertyModel>();
            PropsAvailInTimeSpan = new ObservableCollection<OrganisePropertyModel>();
            PropsAvailOnDay = new List<OrganisePropertyModel>();
        }

        public async Task AutoAddInspectionTimes()
        {
            try
            {
                // Orders properties by how many slots their first AllInspectionTimes entry holds,
                // most first, so walking from the end gives properties with the fewest options the
                // first pick.
                PropsAvailInTimeSpan = new ObservableCollection<OrganisePropertyModel>(PropsAvailInTimeSpan.OrderByDescending(p => p.AllInspectionTimes.FirstOrDefault().Value.Count));

                // Works backwards so RemoveAt(idx) never shifts the items still to be visited;
                // each branch removes the visited item, so the loop always ends.
                int i = PropsAvailInTimeSpan.Count;
                while (i > 0)
                {
                    int idx = i - 1;
                    OrganisePropertyModel orgProp = PropsAvailInTimeSpan[idx];

                    // The pre-approval call is awaited only for properties with
                    // EnableAppPreApproval set; those that fail it are dropped without getting a
                    // time.
                    if (orgProp.PropDetail.EnableAppPreApproval && !await App.BookingService.CheckAppPreApprovalWithoutEmailAgents(orgProp.PropDetail))
                    {
                        PropsAvailInTimeSpan.RemoveAt(idx);
                    }
                    else 
                    {
                        // Takes the earliest slot still marked Available, which earlier picks in
                        // this loop may already have cleared.
                        List<OrganiseInspectionTimeModel> insp = orgProp.AllInspectionTimes.FirstOrDefault().Value.Where(time => time.Available).ToList();
                        
                        if (insp != null && insp.Count > 0)
                        {
                            orgProp.Available = false;
                            // Joins the day as "dd MMM yy" text with the slot's StartTime text,
                            // such as "9:30 AM", and parses the result back into a full date and
                            // time.
                            orgProp.SelectedDateTime = DateTime.Parse(SelectedDate.ToString("dd MMM yy") + " " + insp[0].StartTime);
                            orgProp.SelectedDateTimeUTC = insp[0].StartDayTimeUTC;
                            PropsWithTimeSelected.Add(orgProp);
                            PropsAvailInTimeSpan.RemoveAt(idx);
                            // Blocks slots of the properties not yet visited that fall within
                            // travel time of this pick. UpdateAvailableTimes returns the same
                            // collection, so indexes below idx stay valid.
                            PropsAvailInTimeSpan = UpdateAvailableTimes(orgProp, PropsAvailInTimeSpan);
                        }
                        else 
                        {
                            PropsAvailInTimeSpan.RemoveAt(idx);
                        }
                    }
                    i--;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("OrganiseConfirmTimesPageViewModel", "AutoAddInspectionTimes", e);
            }
        }
        
        /// <summary>
        /// Maps each property with a chosen time to its agent's ID. A property ID that appears
        /// twice makes Dictionary.Add throw, and nothing here catches it.
        /// </summary>
        public Dictionary<int, Guid> GetPropertyIDsWithAgentIDs()
        {
            Dictionary<int, Guid> propIDsWithAgentIDs = new Dictionary<int, Guid>();
            foreach (OrganisePropertyModel organiseProperty in PropsWithTimeSelected)
            {
                propIDsWithAgentIDs.Add(organiseProperty.PropDetail.ID, organiseProperty.PropDetail.Agent.ID);
            }
            return propIDsWithAgentIDs;
        }

        /// <summary>
        /// Called after the user picks a time for updatedProperty. Its SelectedDateTime must
        /// already be set, because UpdateAvailableTimes finds the chosen slot from it.
        /// </summary>
        public void SelectInspectionTime(OrganisePropertyModel updatedProperty)
        {
            try
            {
                // propsCopy is the same collection, not a copy; the Available flags are changed in
                // place.
                ObservableCollection<OrganisePropertyModel> propsCopy = UpdateAvailableTimes(updatedProperty, PropsAvailInTimeSpan);
                List<OrganisePropertyModel> updatedProps = new List<OrganisePropertyModel>();
                foreach(OrganisePropertyModel prop in propsCopy)
                {
                    // Drops the property that was just given a time, and any property left with no
                    // available slot.
                    if (prop.PropDetail.ID != updatedProperty.PropDetail.ID)
                    {
                        if (prop.AllInspectionTimes.FirstOrDefault().Value.Where(t => t.Available).Count() > 0)
                        {
                            updatedProps.Add(prop);
                        }
                    }
                }
                // Sorts by the earliest available start time. The fixed date makes only the time
                // of day count, so a first slot at 8:30 AM comes before one at 9:00 AM.
                updatedProps = updatedProps.OrderBy(p => DateTime.Parse("1 Jan 00 " + p.AllInspectionTimes.FirstOrDefault().Value.Where(t => t.Available).First().StartTime)).ToList();
                // Reassigning the collection, rather than editing it, also raises the Title
                // change.
                PropsAvailInTimeSpan = new ObservableCollection<OrganisePropertyModel>(updatedProps);
            }
            catch (Exception e)
            {
                Logger.LogError("OrganiseConfirmTimesPageViewModel", "SelectInspectionTime", e);
            }
        }
        
        public void MergeTimeSpanAndDayLists() {
            try {
                // For window properties that also exist in the day list, replaces the day's slots
                // for SelectedDate with the old slots outside the window plus the window's current
                // slots.
                foreach (OrganisePropertyModel propertyFromTimeSpan in PropsAvailInTimeSpan) {
                    OrganisePropertyModel propWithTime = PropsAvailOnDay.Where (p => p.PropDetail.ID == propertyFromTimeSpan.PropDetail.ID).FirstOrDefault ();
                    if (propWithTime != null) {
                        propWithTime.AllInspectionTimes[SelectedDate] = GetMergedTimes(propWithTime, propertyFromTimeSpan);
                    }
                }

                foreach (OrganisePropertyModel propWithTime in PropsWithTimeSelected) {
                    // Adds each property only once by ID, so running the merge again for another
                    // window does not duplicate entries in the list to be saved.
                    if (PropsSelectedTimeOnDay.Where (p => p.PropDetail.ID == propWithTime.PropDetail.ID).FirstOrDefault() == null) {
                        PropsSelectedTimeOnDay.Add(propWithTime);
                    }

                    OrganisePropertyModel prop = PropsAvailOnDay.Where (p => p.PropDetail.ID == propWithTime.PropDetail.ID).FirstOrDefault ();
                    if (prop != null) {
                        // Marks the day-list copy of the property as taken and gives it the merged
                        // slots as well.
                        prop.Available = false;
                        prop.AllInspectionTimes[SelectedDate] = GetMergedTimes(prop, propWithTime);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("OrganiseConfirmTimesPageViewModel", "MergeTimeSpanAndDayLists", e);
            }
        }

        public async Task SaveInspectionsToServerAsync()
        {
            try
            {
                foreach(OrganisePropertyModel organiseProp in PropsSelectedTimeOnDay)
                {
                    // Runs on each selected property before serialization, so whatever it sets is
                    // part of the posted JSON.
                    organiseProp.SetSelectedDateTimeString();
                }

                string orgInspectionStr = JsonConvert.SerializeObject(PropsSelectedTimeOnDay);
                HttpResponse propResponse = await RemoteDataService.Instance.HttpPost("api/Organise", orgInspectionStr);

                // Counts as success only when a response arrived and its Error flag is false. An
                // empty body then gives zero new inspections.
                if (propResponse != null && propResponse.Error == false)
                {
                    List<InspectionData> newInspections = new List<InspectionData>();
                    if (!String.IsNullOrEmpty(propResponse.Value))
                    {
                        newInspections = JsonConvert.DeserializeObject<List<InspectionData>>(propResponse.Value);
                    }

                    // Fewer returned inspections than were sent means some times were refused. The
                    // user is told, but the accepted ones are still stored and added to the
                    // calendar.
                    if(newInspections.Count != PropsSelectedTimeOnDay.Count) 
                    {
                        await DialogService.DisplayAlert("Error!", "Some of your selected times could not be confirmed as they were no longer available", "OK");
                    }
                    InspOnDay.AddRange(newInspections);

                    // Creates calendar entries only for inspections the server returned, not for
                    // every selection that was sent.
                    await App.InspectionService.AddCalendarEntries(newInspections);
                }
                else
                {
                    await DialogService.DisplayAlert("Error!", "Your selected times could not be saved. Please try again.", "OK");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("OrganiseConfirmTimesPageViewModel", "SaveInspectionsToServerAsync", e);
                await DialogService.DisplayAlert("Error!", "Your selected times could not be saved. Please try again.", "OK");
            }
        }

        /// <summary>
        /// Builds the slot list for SelectedDate. Old slots that lie wholly inside the window are
        /// dropped, all other old slots are kept, and every slot from the new property is appended.
        /// If anything throws, an empty list is returned.
        /// </summary>
        private List<OrganiseInspectionTimeModel> GetMergedTimes(OrganisePropertyModel propWithOldTimes, OrganisePropertyModel propWithNewTimes) {
            try
            {
                List<OrganiseInspectionTimeModel> mergedList = new List<OrganiseInspectionTimeModel>();

                List<OrganiseInspectionTimeModel> prop1 = null;
                propWithOldTimes.AllInspectionTimes.TryGetValue (SelectedDate, out prop1);
                if (prop1 != null) {
                    // The old slots are given SelectedDate's date, so TimeSpanStart and
                    // TimeSpanEnd must fall on that same day for the window test to match.
                    string dateStr = SelectedDate.ToString ("dd MMM yy");
                    foreach (OrganiseInspectionTimeModel inspTime in prop1) {
                        // Only add these from propWithOldTimes if it outside of the current time span
                        DateTime StartDate = DateTime.Parse (dateStr + " " + inspTime.StartTime);
                        DateTime EndDate = DateTime.Parse (dateStr + " " + inspTime.EndTime);
                        // With a window of 9:00 to 12:00, a 10:00 to 10:30 slot is dropped, while
                        // an 11:30 to 12:30 slot is kept because its end is outside the window.
                        if (StartDate >= TimeSpanStart && StartDate < TimeSpanEnd && EndDate > TimeSpanStart && EndDate <= TimeSpanEnd) {
                            continue;
                        }
                        mergedList.Add (inspTime);
                    }
                }

                List<OrganiseInspectionTimeModel> prop2 = null;
                propWithNewTimes.AllInspectionTimes.TryGetValue (SelectedDate, out prop2);
                if (prop2 != null) {
                    foreach (OrganiseInspectionTimeModel inspTime in prop2) {
                        mergedList.Add (inspTime);
                    }
                }
                return mergedList;
            }
            catch (Exception e)
            {
                Logger.LogError("OrganiseConfirmTimesPageViewModel", "GetMergedTimes", e);
                return new List<OrganiseInspectionTimeModel>();
            }
        }

        /// <summary>
        /// Marks as unavailable any slot of a listed property that lies within travel time of
        /// updatedProperty's chosen slot. The flags are changed in place and propList itself is
        /// returned.
        /// </summary>
        private ObservableCollection<OrganisePropertyModel> UpdateAvailableTimes(OrganisePropertyModel updatedProperty, ObservableCollection<OrganisePropertyModel> propList)
        {
            try
            {
                OrganiseInspectionTimeModel selectedTime = null;
                List<OrganiseInspectionTimeModel> updatedPropertyTimes = updatedProperty.AllInspectionTimes.FirstOrDefault().Value;
                for (int i = 0; i < updatedPropertyTimes.Count; i++)
                {
                    // The chosen slot is found by text comparison, so StartTime must use the "h:mm
                    // tt" form, such as "9:30 AM", to match SelectedDateTime.
                    if (updatedPropertyTimes[i].StartTime == updatedProperty.SelectedDateTime.ToString("h:mm tt"))
                    {
                        selectedTime = updatedPropertyTimes[i];
                        break;
                    }
                }

                // If no slot matches, the error is logged and nothing is blocked.
                if (selectedTime == null)
                {
                    Logger.LogError(App.User.ID.ToString(), "OrganiseSelectTimesPageViewModel", "Update Available Times: Updated property time not found");
                    return propList;
                }

                foreach (OrganisePropertyModel organiseProperty in propList)
                {
                    // Uses 20 minutes unless this property lists a travel time to the chosen
                    // property.
                    int travelTime = 20;
                    for (int i = 0; i < organiseProperty.TravelTimes.Count; i++) 
                    {
                        if (organiseProperty.TravelTimes[i].PropertyID == updatedProperty.PropDetail.ID)
                        {
                            travelTime = organiseProperty.TravelTimes[i].TimeToProperty;
                            break;
                        }
                    }

                    // Only the first AllInspectionTimes entry is checked, the same entry used when
                    // choosing times.
                    List<OrganiseInspectionTimeModel> updatedTimes = organiseProperty.AllInspectionTimes.FirstOrDefault().Value;
                    for (int i = 0; i < updatedTimes.Count; i++)
                    {
                        OrganiseInspectionTimeModel thisTime = updatedTimes[i];
                        // Slots that are already unavailable are left untouched.
                        if (!thisTime.Available)
                        {
                            continue;
                        }

                        // The fixed date lets times of day be compared as DateTime values.
                        DateTime thisTimeStart = DateTime.Parse("1/1/2000 " + thisTime.StartTime);
                        DateTime thisTimeEnd = DateTime.Parse("1/1/2000 " + thisTime.EndTime);
                        DateTime updatedTimeStart = DateTime.Parse("1/1/2000 " + selectedTime.StartTime);
                        DateTime updatedTimeEnd = DateTime.Parse("1/1/2000 " + selectedTime.EndTime);

                        // The blocked window is the chosen slot widened by the travel time on both
                        // sides. For a 10:00 to 10:30 pick with 15 minutes of travel, the window
                        // runs from 9:45 to 10:45.
                        DateTime travelTimePreUpdatedTime = updatedTimeStart.AddMinutes(-1 * travelTime);
                        DateTime travelTimePostUpdatedTime = updatedTimeEnd.AddMinutes(travelTime);
                        
                        //If the time is less than travel time from updated time
                        if (thisTimeStart >= travelTimePreUpdatedTime && thisTimeStart <= travelTimePostUpdatedTime)
                        {
                            // The slot starts inside the window. For example, a 10:40 to 11:10
                            // slot is blocked because 10:40 is no later than 10:45.
                            thisTime.Available = false;
                        }
                        else if (thisTimeEnd >= travelTimePreUpdatedTime && thisTimeEnd <= travelTimePostUpdatedTime)
                        {
                            // The slot ends inside the window. For example, a 9:00 to 9:50 slot is
                            // blocked, while a 10:50 to 11:20 slot stays available.
                            thisTime.Available = false;
                        }
                        else if (thisTimeStart <= travelTimePreUpdatedTime && thisTimeEnd >= travelTimePostUpdatedTime)
                        {
                            // The slot encloses the whole window, such as 9:30 to 11:00 around
                            // 9:45 to 10:45.
                            thisTime.Available = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // If an error is logged here, the flags already cleared before it stay cleared,
                // and the list is still returned.
                Logger.LogError("OrganiseSelectedTimesPage", "UpdateAvailableTimes", e);
            }
            return propList;
        }
    }
}
