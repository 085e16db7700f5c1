/*
 * Drives the page where a user reviews the inspection times they picked for one day and sends them
 * to the server. Callers fill SelectedDate, PropsAvailOnDay, PropsWithTimeSelected and
 * InspectionsOnDay before calling BuildDisplayListForDay. That method merges the picked times, as
 * temporary entries, with existing inspections and orders them by start. Between the entries it
 * places dividers that list other properties whose free slots fit inside each gap.
 * SaveInspectionsToServerAsync posts the picked times, appends the inspections the server returns
 * to InspectionsOnDay and adds them to the calendar. Separate methods confirm or cancel a single
 * inspection, and GetPropertyIDsWithAgentIDs maps each picked property to its agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Collections.ObjectModel;

using Newtonsoft.Json;

using Xamarin.Forms;

namespace TorreLor.ViewModel.Inspections
{
    using Extensions;
    using Model;
    using Services;

    public class OrganiseConfirmTimesPageViewModel : BaseNavigationPageViewModel
    {
        private bool loading = false;
        private bool confirmingInspections = false;
        private DateTime selectedDate;
        private List<OrganisePropertyModel> propsAvailOnDay;
        private List<OrganisePropertyModel> propsWithTimeSelected;
        private List<InspectionData> inspectionsOnDay;
        private ObservableCollection<OrganiseListItemModel> displayListForDay;

        public bool Loading
        {
            get => this.loading;
            set
            {
                this.loading = value;
                NotifyPropertyChanged(nameof(Loading));
            }
        }

        public bool ConfirmingInspections
        {
            get => this.confirmingInspections;
            set
            {
                this.confirmingInspections = value;
                NotifyPropertyChanged(nameof(ConfirmingInspections));
            }
        }

        // The selected day/time
        public DateTime SelectedDate
        {
            get => this.selectedDate;
            set
            {
                this.selectedDate = value;
                NotifyPropertyChanged(nameof(SelectedDate));
            }
        }

        // Properties (and timeslots) available on the currently selected date
        public List<OrganisePropertyModel> PropsAvailOnDay
        {
            get => this.propsAvailOnDay;
            set
            {
                this.propsAvailOnDay = value;
                NotifyPropertyChanged(nameof(PropsAvailOnDay));
            }
        }

        // A list of only those properties with a time already selected
        // This is used to view other properties available within the same time period
        public List<OrganisePropertyModel> PropsWithTimeSelected
        {
            get => this.propsWithTimeSelected;
            set
            {
                this.propsWithTimeSelected = value;
                NotifyPropertyChanged(nameof(PropsWithTimeSelected));
                // CombinedInspectionsCount is computed from both lists and has no setter of its
                // own, so each list's setter raises its notice as well.
                NotifyPropertyChanged(nameof(CombinedInspectionsCount));
            }
        }

        // A list of existing inspections the user has on the currently selected date
        public List<InspectionData> InspectionsOnDay
        {
            get => this.inspectionsOnDay;
            set
            {
                this.inspectionsOnDay = value;
                NotifyPropertyChanged(nameof(InspectionsOnDay));
                NotifyPropertyChanged(nameof(CombinedInspectionsCount));
            }
        }

        // This is the overall count of the PropsWithTimeSelected and InspectionsOnDay
        // It is used by the CollectionView within the OrganiseConfirmTimesPage to show when there are no items to show
        public int CombinedInspectionsCount => this.InspectionsOnDay.Count + this.PropsWithTimeSelected.Count;

        // The display list. This is the main list containing all the properties and inspections on the same day sorted by time.
        // It also contains the divider indicating when other properties are available to view
        public ObservableCollection<OrganiseListItemModel> DisplayListForDay
        {
            get => this.displayListForDay;
            set
            {
                this.displayListForDay = value;
                NotifyPropertyChanged(nameof(DisplayListForDay));
            }
        }

        public OrganiseConfirmTimesPageViewModel(BindableObject page) : base(page)
        {

        }

        /// <summary>
        /// Being async void, this cannot be awaited and its exceptions cannot be observed by the
        /// caller; the inspection is serialized to JSON on the thread pool and sent as a PUT to the
        /// confirm endpoint.
        /// </summary>
        public async void ConfirmInspectionRegistration(InspectionData inspData)
        {
            string postData = await Task.Run(() => { return JsonConvert.SerializeObject(inspData); });
            var response = await RemoteDataService.Instance.HttpPut("api/Inspection/Confirm", postData);
        }

        /// <summary>
        /// Same pattern as ConfirmInspectionRegistration, sent to the cancel endpoint instead.
        /// </summary>
        public async void CancelInspectionRegistration(InspectionData inspData)
        {
            string postData = await Task.Run(() => { return JsonConvert.SerializeObject(inspData); });
            var response = await RemoteDataService.Instance.HttpPut("api/Inspection/Cancel", postData);
        }

        public async Task SaveInspectionsToServerAsync()
        {
            try
            {
                // SetSelectedDateTimeString runs on every picked property before serialization, so
                // whatever it sets is included in the posted JSON.
                foreach (var prop in PropsWithTimeSelected)
                {
                    prop.SetSelectedDateTimeString();
                }

                var postData = await Task.Run(() => { return JsonConvert.SerializeObject(PropsWithTimeSelected); });
                var response = await RemoteDataService.Instance.HttpPost("api/Organise", postData);

                if (response != null && response.Error == false)
                {
                    List<InspectionData> newInspectionsList = new List<InspectionData>();

                    // An empty or null response body counts as no new inspections, so the calendar
                    // call below receives an empty list.
                    if (string.IsNullOrEmpty(response.Value) == false)
                    {
                        newInspectionsList = JsonConvert.DeserializeObject<List<InspectionData>>(response.Value);
                    }

                    // AddRange changes the existing list in place, so neither InspectionsOnDay nor
                    // CombinedInspectionsCount raises a change notice here.
                    this.InspectionsOnDay.AddRange(newInspectionsList);

                    await App.InspectionService.AddCalendarEntries(newInspectionsList);
                }
                else
                {
                    // A null response or one flagged Error becomes an exception; the catch below
                    // logs it and rethrows, so the caller sees every failure, including ones
                    // thrown by the request or by deserialization.
                    throw new InvalidOperationException("Saving the selected inspections failed.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(OrganiseConfirmTimesPageViewModel), nameof(SaveInspectionsToServerAsync), ex);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds DisplayListForDay from scratch. The new collection is assigned only at the end,
        /// so if anything throws, for example when the combined list is empty and orderedList[0]
        /// fails, the error is logged and the previous display list stays in place.
        /// </summary>
        public void BuildDisplayListForDay()
        {
            try
            {
                //== Combine both inspections and properties with time in to a single list and sort.
                List<OrganiseListItemModel> orderedList = new List<OrganiseListItemModel>();

                //== Loop properties with a selected time and convert to OrganiseListItem
                foreach (var prop in PropsWithTimeSelected)
                {
                    var organiseListItem = new OrganiseListItemModel();
                    organiseListItem.Type = OrganiseListItemType.TempInspection;

                    InspectionData inspData = new InspectionData();
                    // These entries are built from the property's chosen slot rather than taken
                    // from the server, and they carry ID 0; the start, local time and duration all
                    // come from that pick.
                    inspData.InspDetail.ID = 0;
                    inspData.InspDetail.StartDayTimeUTC = prop.SelectedDateTimeUTC;
                    inspData.InspDetail.StartDayTime = prop.SelectedDateTime;
                    inspData.InspDetail.Duration = GetDurationFromSelectedDateTime(prop);
                    inspData.PropDetail = prop.PropDetail;

                    organiseListItem.ListItem = inspData;

                    orderedList.Add(organiseListItem);
                }

                foreach (var inspData in InspectionsOnDay)
                {
                    var organiseListItem = new OrganiseListItemModel();
                    organiseListItem.Type = OrganiseListItemType.DisabledInspection;
                    organiseListItem.ListItem = inspData;

                    orderedList.Add(organiseListItem);
                }

                //== Sort combined list by start date
                orderedList = orderedList.OrderBy(li => ((InspectionData)li.ListItem).InspDetail.StartDayTimeUTC).ToList();

                //== Create display list from combined ordered list and add dividers
                ObservableCollection<OrganiseListItemModel> displayList = new ObservableCollection<OrganiseListItemModel>();

                // The first gap runs from Globals.Epoch up to the first entry's local start, so
                // any fitting slot before the first entry is offered ahead of it.
                var startOfDay = Globals.Epoch;
                var nextDate = ((InspectionData)orderedList[0].ListItem).InspDetail.StartDayTime;
                var possbileProps = GetPropertiesAvailableToViewInTimeSpan(PropsAvailOnDay, startOfDay, nextDate);

                if (possbileProps.Count > 0)
                {
                    var divider = new OrganiseListItemModel();
                    divider.Type = OrganiseListItemType.PropertyMatchDivider;
                    divider.ListItem = possbileProps;
                    displayList.Add(divider);
                }

                //== Loop ordered list adding divider in between items
                for (int i = 0; i < orderedList.Count; i++)
                {
                    var listItem = orderedList[i];
                    displayList.Add(listItem);

                    // Worked example: entries at 10:00–10:30 and 11:30–12:00 give gaps before
                    // 10:00, from 10:30 to 11:30, and from 12:00 to 12:00 the next day. Each gap
                    // with at least one fitting property gets a divider placed right after the
                    // entry that opens it.
                    startOfDay = ((InspectionData)listItem.ListItem).InspDetail.EndDayTime;

                    // After the last entry the gap runs to the same time on the next day. For
                    // example, a last entry ending at 3:00 PM gives a window up to 3:00 PM tomorrow,
                    // which covers the rest of the day.
                    nextDate = startOfDay.AddDays(1);
                    if (i < orderedList.Count - 1)
                    {
                        nextDate = ((InspectionData)orderedList[i + 1].ListItem).InspDetail.StartDayTime;
                    }

                    var displayProps = GetPropertiesAvailableToViewInTimeSpan(PropsAvailOnDay, startOfDay, nextDate);

                    if (displayProps.Count > 0)
                    {
                        var divider = new OrganiseListItemModel();
                        divider.Type = OrganiseListItemType.PropertyMatchDivider;
                        divider.ListItem = displayProps;
                        displayList.Add(divider);
                    }
                }

                //== Update Display List
                this.DisplayListForDay = displayList;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(OrganiseConfirmTimesPageViewModel), nameof(BuildDisplayListForDay), ex);
            }
        }

        /// <summary>
        /// Looks up the slot list for the chosen day and finds the slot whose StartTime text equals
        /// the chosen time formatted as "h:mm tt", so a 9:30 morning pick matches "9:30 AM"; with
        /// no entry for the day, no matching text, or an error, it falls back to 15.
        /// </summary>
        private int GetDurationFromSelectedDateTime(OrganisePropertyModel orgProp)
        {
            try
            {
                int duration = 15;
                List<OrganiseInspectionTimeModel> inspTimes = null;
                orgProp.AllInspectionTimes.TryGetValue(orgProp.SelectedDateTime.Date, out inspTimes); // Fetch inspection times for the selected date

                if (inspTimes != null)
                {
                    // Fetch the duration for the selected start time
                    for (int i = 0; i < inspTimes.Count; i++)
                    {
                        if (inspTimes[i].StartTime == orgProp.SelectedDateTime.ToString("h:mm tt"))
                        {
                            duration = inspTimes[i].Duration;
                            break;
                        }
                    }
                }

                return duration;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(OrganiseConfirmTimesPageViewModel), nameof(GetDurationFromSelectedDateTime), ex);
                return 15;
            }
        }

        // Returns a list of all the properties available to view within a given timespan on the same day
        private List<OrganisePropertyModel> GetPropertiesAvailableToViewInTimeSpan(List<OrganisePropertyModel> propMatchOnDay, DateTime startSpan, DateTime endSpan)
        {
            try
            {
                List<OrganisePropertyModel> result = new List<OrganisePropertyModel>();
                // Slot times are stored as text, so each one becomes a full DateTime by prefixing
                // SelectedDate written as "dd MMM yy" and parsing the pair with DateTime.Parse
                // under the current culture.
                var uiDate = this.SelectedDate.ToString("dd MMM yy");

                foreach (var prop in propMatchOnDay)
                {
                    if (prop.Available)
                    {
                        List<OrganiseInspectionTimeModel> allTimes = null;
                        // Slots are looked up by SelectedDate itself, so the key must match it
                        // exactly, including its time part; a property with no entry for it is
                        // skipped.
                        prop.AllInspectionTimes.TryGetValue(SelectedDate, out allTimes);

                        if (allTimes != null)
                        {
                            var availableTimes = new List<OrganiseInspectionTimeModel>();

                            foreach (var time in allTimes)
                            {
                                if (time.Available)
                                {
                                    var startTime = DateTime.Parse(uiDate + " " + time.StartTime);
                                    var endTime = DateTime.Parse(uiDate + " " + time.EndTime);

                                    // Both ends must fall strictly inside the span: with a gap
                                    // from 10:30 to 11:30, a 10:45–11:15 slot qualifies, but a
                                    // 10:30–11:00 slot does not because its start equals the
                                    // span's start.
                                    if (startTime > startSpan && startTime < endSpan && endTime > startSpan && endTime < endSpan)
                                    {
                                        availableTimes.Add(time);
                                    }
                                }
                            }

                            if (availableTimes.Count > 0)
                            {
                                // A fresh model is built that holds only the qualifying slots
                                // under SelectedDate, with the other fields copied across, so the
                                // slot dictionaries of the models in propMatchOnDay are left
                                // unchanged.
                                OrganisePropertyModel property = new OrganisePropertyModel();
                                property.AllInspectionTimes.Add(SelectedDate, availableTimes);
                                property.Available = prop.Available;
                                property.EnquiryID = prop.EnquiryID;
                                property.EnquiryInspectionStatusID = prop.EnquiryInspectionStatusID;
                                property.PropDetail = prop.PropDetail;
                                property.SelectedDateTime = prop.SelectedDateTime;
                                property.TravelTimes = prop.TravelTimes;

                                result.Add(property);
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any failure, such as a time string that cannot be parsed, yields an empty list,
                // which the caller treats as no divider for that gap.
                Logger.LogError(nameof(OrganiseConfirmTimesPageViewModel), nameof(GetPropertiesAvailableToViewInTimeSpan), ex);
                return new List<OrganisePropertyModel>();
            }
        }

        /// <summary>
        /// Keys are property IDs, so two picked entries for the same property make Dictionary.Add
        /// throw an ArgumentException, which this method does not catch.
        /// </summary>
        public Dictionary<int, Guid> GetPropertyIDsWithAgentIDs()
        {
            Dictionary<int, Guid> propertyIDsWithAgentIDs = new Dictionary<int, Guid>();

            foreach (var prop in this.PropsWithTimeSelected)
            {
                propertyIDsWithAgentIDs.Add(prop.PropDetail.ID, prop.PropDetail.Agent.ID);
            }

            return propertyIDsWithAgentIDs;
        }
    }
}
