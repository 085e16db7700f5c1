/*
 * Loads the user's booked inspections and the list of properties with open inspection times, then
 * merges them into one time-ordered list for SelectedDate. Populate runs the steps in order: it
 * fetches inspections, then fetches property matches without rebuilding, and then calls
 * BuildDisplayListForDay once both lists are in place. The Loading* flags are raised around each
 * fetch for the view to bind to. BuildDisplayListForDay places each inspection between divider
 * items that hold the properties whose open times fit in the gap before the next inspection. The
 * two filter helpers build new property models trimmed to the matching day or span, and leave the
 * PropertyMatchList entries unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Model;
using TorreLor.Extensions;
using Newtonsoft.Json;
using TorreLor.Services;

namespace TorreLor.ViewModel.ContentViews
{
    internal class InspectionListViewViewModel : BaseViewModel
    {
        // CONSTANTS
        public int TotalDays { get { return 42; } }

        // DATE TIMES
        private DateTime inspListStart = Globals.Epoch;
        private DateTime inspListEnd = Globals.Epoch;

        // SELECTED DATE
        private bool loadingDays;
        /// <summary>
        /// BuildDisplayListForDay matches it with StartDayTime.Date using ==, and it is also the
        /// AllInspectionTimes dictionary key, so it must carry no time of day or nothing will
        /// match.
        /// </summary>
        private DateTime selectedDate;
        /// <summary>
        /// Populate checks this flag and returns early while an inspection fetch is still running,
        /// so two loads cannot overlap.
        /// </summary>
        private bool loadingInspections;
        private List<InspectionData> inspectionList;
        private bool loadingProperties;
        private List<OrganisePropertyModel> propertyMatchList;
        private List<OrganiseListItemModel> displayListForDay;

        public bool LoadingDays
        {
            get { return loadingDays; }
            set
            {
                loadingDays = value;
                NotifyPropertyChanged("LoadingDays");
            }
        }
        public DateTime SelectedDate
        {
            get { return selectedDate; }
            set
            {
                selectedDate = value;
                NotifyPropertyChanged("SelectedDate");
            }
        }
        public bool LoadingInspections
        {
            get { return loadingInspections; }
            set
            {
                loadingInspections = value;
                NotifyPropertyChanged("LoadingInspections");
            }
        }
        public List<InspectionData> InspectionList
        {
            get { return inspectionList; }
            set
            {
                inspectionList = value;
                NotifyPropertyChanged("InspectionList");
            }
        }
        public bool LoadingProperties
        {
            get { return loadingProperties; }
            set
            {
                loadingProperties = value;
                NotifyPropertyChanged("LoadingProperties");
            }
        }
        public List<OrganisePropertyModel> PropertyMatchList
        {
            get { return propertyMatchList; }
            set
            {
                propertyMatchList = value;
                NotifyPropertyChanged("PropertyMatchList");
            }
        }
        public List<OrganiseListItemModel> DisplayListForDay
        {
            get { return displayListForDay; }
            set
            {
                displayListForDay = value;
                NotifyPropertyChanged("DisplayListForDay");
            }
        }

        // CONSTRUCTORS
        public InspectionListViewViewModel(DateTime selectedDate) : base()
        {
            // Both lists start empty so that the filters and BuildDisplayListForDay have non-null
            // input before the first fetch completes.
            InspectionList = new List<InspectionData>();
            PropertyMatchList = new List<OrganisePropertyModel>();
            SelectedDate = selectedDate;
        }

        /// <summary>
        /// This method is async void, so callers cannot await it and get no error back; failures
        /// are logged here instead.
        /// </summary>
        public async void Populate(bool forceRefresh)
        {
			try
			{
				if (LoadingInspections) return;
				// The share-group flag is used once: it forces a refresh on this call and is then
				// cleared, so later calls use the cache again.
				if (ShareGroupService.Instance.ForceInspectionCacheRefresh)
				{
					forceRefresh = true;
					ShareGroupService.Instance.ForceInspectionCacheRefresh = false;
				}
				// The property list is fetched with buildListForDay false so the display list is
				// built only once, in the inner continuation, after both lists have loaded.
				await PopulateInspections(forceRefresh).ContinueWith(async _ =>
				{
					LoadingProperties = true;
					await PopulatePropertyMatchList(false).ContinueWith(x =>
					{
						BuildDisplayListForDay();
						LoadingProperties = false;
					});
				});
			}
			catch(Exception e)
            {
				Logger.LogError(nameof(InspectionListViewViewModel), nameof(Populate), e);
			}
		}

        /// <summary>
        /// The finally block clears LoadingInspections even if the service throws; without it,
        /// Populate would return early on every later call.
        /// </summary>
        public async Task PopulateInspections(bool forceRefresh)
        {
            LoadingInspections = true;
            try
            {
                InspectionList = await App.InspectionService.GetInspections(forceRefresh);
            }
            finally
            {
                LoadingInspections = false;
            }
        }

        /// <summary>
        /// This calls PopulatePropertyMatchList with its default of true, so it also rebuilds the
        /// display list. That method catches its own exceptions, so the flag is always reset when
        /// it returns.
        /// </summary>
        public async Task PopulatePropertyMatches()
        {
            LoadingProperties = true;
            await PopulatePropertyMatchList();
            LoadingProperties = false;
        }

        /// <summary>
        /// Output for one day: with no inspections, a single EmptyList or whole-day divider item;
        /// otherwise an optional divider before the first inspection, then each inspection followed
        /// by an optional divider for the gap after it. For example, inspections at 10:00–10:30 and
        /// 13:00–13:20 give a divider ending at 10:00, the first inspection, a divider for
        /// 10:30–13:00, the second inspection, and a divider for 13:20 to 13:20 on the next day.
        /// </summary>
        public void BuildDisplayListForDay()
        {
            try
            {
                // Keeps only the inspections that start on SelectedDate and sorts them by start,
                // so neighbouring items in the list bound each gap.
                var filteredInspections = InspectionList?.Where(i => i.InspDetail.StartDayTime.Date == SelectedDate)?.OrderBy(i => i.InspDetail.StartDayTime)?.ToList();
                var allPropsAvailableOnDay = GetPropertiesAvailableToViewOnDay(SelectedDate);
                if (filteredInspections == null || filteredInspections.Count == 0)
                {
                    var item = new OrganiseListItemModel();
                    // When the selected day has no open times, the EmptyList item carries the next
                    // day's available properties in its place.
                    if (allPropsAvailableOnDay.Count == 0)
                    {
                        item.Type = OrganiseListItemType.EmptyList;
                        item.ListItem = GetPropertiesAvailableToViewOnDay(SelectedDate.AddDays(1));
                    }
                    else
                    {
                        // With properties but no inspections, a single divider covers the whole
                        // day, from midnight to the next midnight.
                        item.Type = OrganiseListItemType.PropertyMatchDivider;
                        item.TimeSpanStart = SelectedDate;
                        item.TimeSpanEnd = SelectedDate.AddDays(1);
                        item.ListItem = allPropsAvailableOnDay;
                    }
                    DisplayListForDay = new List<OrganiseListItemModel>();
                    DisplayListForDay.Add(item);
                }
                else
                {
                    List<OrganiseListItemModel> list = new List<OrganiseListItemModel>();

                    // Add divider for all props available before first inspection
                    DateTime start = Globals.Epoch;
                    // The first divider runs from Globals.Epoch to the first inspection's start,
                    // so any open time that ends by then qualifies.
                    DateTime end = filteredInspections[0].InspDetail.StartDayTime;
                    List<OrganisePropertyModel> propsAvailableBeforeFirstInspect = GetPropertiesAvailableToViewInTimeSpan(allPropsAvailableOnDay, start, end);
                    if (propsAvailableBeforeFirstInspect.Count > 0)
                    {
                        var item = new OrganiseListItemModel();
                        item.Type = OrganiseListItemType.PropertyMatchDivider;
                        item.TimeSpanStart = start;
                        item.TimeSpanEnd = end;
                        item.ListItem = propsAvailableBeforeFirstInspect;
                        list.Add(item);
                    }

                    for (int i = 0; i < filteredInspections.Count; i++)
                    {
                        // Add inspection
                        var item = new OrganiseListItemModel();
                        item.Type = OrganiseListItemType.Inspection;
                        item.ListItem = filteredInspections[i];
                        list.Add(item);

                        // Add divider for all props available between this and next inspection
                        start = filteredInspections[i].InspDetail.EndDayTime;
                        // After the last inspection there is no next start, so the gap runs from
                        // its end to the same time on the following day.
                        end = start.AddDays(1);
                        if (i < filteredInspections.Count - 1)
                            end = filteredInspections[i + 1].InspDetail.StartDayTime;

                        // Only properties with at least one open time wholly inside this gap are
                        // returned, and empty gaps add no divider.
                        List<OrganisePropertyModel> propsAvailableBetweenInspectTimes = GetPropertiesAvailableToViewInTimeSpan(allPropsAvailableOnDay, start, end);
                        if (propsAvailableBetweenInspectTimes.Count > 0)
                        {
                            item = new OrganiseListItemModel();
                            item.Type = OrganiseListItemType.PropertyMatchDivider;
                            item.TimeSpanStart = start;
                            item.TimeSpanEnd = end;
                            item.ListItem = propsAvailableBetweenInspectTimes;
                            list.Add(item);
                        }
                    }

                    DisplayListForDay = list;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("InspectionListView", "BuildDisplayListForDay", e);
            }
        }

        /// <summary>
        /// On a null or error response, the existing PropertyMatchList is kept and nothing is
        /// rebuilt. An empty body, or JSON with no Properties, sets an empty list.
        /// </summary>
        public async Task PopulatePropertyMatchList(bool buildListForDay = true)
        {
            try
            {
                var results = await RemoteDataService.Instance.HttpGet("api/Organise", false);
                if (results != null && !results.Error)
                {
                    if (string.IsNullOrEmpty(results.Value))
                    {
                        PropertyMatchList = new List<OrganisePropertyModel>();
                    }
                    else
                    {
                        var organiseData = JsonConvert.DeserializeObject<OrganiseDataModel>(results.Value);
                        if (organiseData != null && organiseData.Properties != null)
                            PropertyMatchList = organiseData.Properties;
                        else
                            PropertyMatchList = new List<OrganisePropertyModel>();
                    }
                    // Populate passes false here so it can build the list itself after both
                    // fetches have finished.
                    if (buildListForDay) BuildDisplayListForDay();
                }
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(InspectionListViewViewModel), nameof(PopulatePropertyMatchList), e);
            }
        }

        /// <summary>
        /// Returns copies of the properties that have times keyed exactly on date, each holding
        /// only that day's entry in AllInspectionTimes.
        /// </summary>
        public List<OrganisePropertyModel> GetPropertiesAvailableToViewOnDay(DateTime date)
        {
            try
            {
                if (PropertyMatchList == null)
                    PropertyMatchList = new List<OrganisePropertyModel>();

                var propMatchOnDay = new List<OrganisePropertyModel>();


                // Days before today return an empty list. Today is still included whatever the
                // time of day, because only the date part of DateTime.Now is compared.
                if (date < DateTime.Now.Date)
                    return propMatchOnDay;

                foreach (var item in PropertyMatchList)
                {
                    var inspDates = new List<OrganiseInspectionTimeModel>();
                    // When the key is missing, TryGetValue sets inspDates to null, so the pre-made
                    // list is discarded and the null check below skips the property.
                    item.AllInspectionTimes.TryGetValue(date, out inspDates);

                    if (inspDates != null && inspDates?.Count != 0)
                    {
                        // The copy shares the day's time list and the other property fields, but
                        // it gets its own dictionary holding only this date.
                        var matchedProp = new OrganisePropertyModel();
                        matchedProp.AllInspectionTimes.Add(date, inspDates);
                        matchedProp.Available = item.Available;
                        matchedProp.EnquiryID = item.EnquiryID;
                        matchedProp.EnquiryInspectionStatusID = item.EnquiryInspectionStatusID;
                        matchedProp.PropDetail = item.PropDetail;
                        matchedProp.SelectedDateTime = item.SelectedDateTime;
                        matchedProp.TravelTimes = item.TravelTimes;
                        propMatchOnDay.Add(matchedProp);
                    }
                }

                return propMatchOnDay;
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(InspectionListViewViewModel), nameof(GetPropertiesAvailableToViewOnDay), e);
                return new List<OrganisePropertyModel>();
            }
        }

        /// <summary>
        /// The properties passed in are expected to come from
        /// GetPropertiesAvailableToViewOnDay(SelectedDate), because times are looked up under the
        /// SelectedDate key. Each slot's StartTime and EndTime strings are joined to SelectedDate
        /// as text and then parsed back into DateTime values.
        /// </summary>
        private List<OrganisePropertyModel> GetPropertiesAvailableToViewInTimeSpan(List<OrganisePropertyModel> propMatchOnDay, DateTime startSpan, DateTime endSpan)
        {
            try
            {
                var propsAvailableInSpan = new List<OrganisePropertyModel>();
                var dateStr = SelectedDate.ToString("dd MMM yy");

                foreach (var prop in propMatchOnDay)
                {
                    List<OrganiseInspectionTimeModel> inspTimes = null;
                    prop.AllInspectionTimes.TryGetValue(SelectedDate, out inspTimes);
                    if (inspTimes != null)
                    {
                        List<OrganiseInspectionTimeModel> inspTimesInSpan = new List<OrganiseInspectionTimeModel>();
                        foreach (var inspectionTime in inspTimes)
                        {
                            var inspTimeStart = DateTime.Parse(dateStr + " " + inspectionTime.StartTime);
                            var inspTimeEnd = DateTime.Parse(dateStr + " " + inspectionTime.EndTime);

                            // A slot counts only if it lies wholly inside the span. For the span
                            // 10:30–13:00, a 12:00–12:30 slot is kept, but 12:45–13:15 is dropped
                            // because its end passes endSpan.
                            if (inspTimeStart >= startSpan && inspTimeStart < endSpan && inspTimeEnd > startSpan && inspTimeEnd <= endSpan)
                                inspTimesInSpan.Add(inspectionTime);
                        }
                        // Properties with no slots in the span are left out, and the ones returned
                        // carry only the slots that fit.
                        if (inspTimesInSpan.Count != 0)
                        {
                            var propAvailable = new OrganisePropertyModel();
                            propAvailable.AllInspectionTimes.Add(SelectedDate, inspTimesInSpan);
                            propAvailable.Available = prop.Available;
                            propAvailable.EnquiryID = prop.EnquiryID;
                            propAvailable.EnquiryInspectionStatusID = prop.EnquiryInspectionStatusID;
                            propAvailable.PropDetail = prop.PropDetail;
                            propAvailable.SelectedDateTime = prop.SelectedDateTime;
                            propAvailable.TravelTimes = prop.TravelTimes;
                            propsAvailableInSpan.Add(propAvailable);
                        }
                    }
                }
                return propsAvailableInSpan;
            }
            catch (Exception e)
            {
                Logger.LogError(nameof(InspectionListViewViewModel), nameof(GetPropertiesAvailableToViewInTimeSpan), e);
                return new List<OrganisePropertyModel>();
            }
        }
    }
}
