/*
 * Keeps a local cache of inspection records in sync with a remote API, and mirrors inspections
 * into the device calendar. Reads go to the local store first. The whole list is refetched from
 * the server when a reload is forced, when this instance has not yet reloaded, or when the stored
 * timestamp is more than ten minutes old. A single inspection is fetched only when it is missing
 * from the cache. Confirm and cancel write the change to the cache first and then PUT the whole
 * record to the server. Every public method catches and logs its own exceptions and falls back to
 * an empty list, null or zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.Services
{
    public class InspectionService
    {
        /// <summary>
        /// Key under which the time of the last full reload is kept in the same local store as the
        /// inspection records.
        /// </summary>
        private const string keyInspectionDataLastUpdatedUTC = "InspectionDataLastUpdatedUTC";

        private static InspectionService instance;
        /// <summary>
        /// Per-instance flag, so the first GetInspections call on a fresh instance always
        /// refetches, even when the stored timestamp is recent.
        /// </summary>
        private bool reloaded;

        /// <summary>
        /// Created lazily on first access; DisposeObject clears it, so the next access builds a new
        /// instance with reloaded back to false.
        /// </summary>
        public static InspectionService Instance => instance ?? (instance = new InspectionService());

        private InspectionService() { }

        ~InspectionService() => instance = null;

        public static void DisposeObject() => instance = null;

        public async Task<List<InspectionData>> GetInspections(bool forceReload = false)
        {
            var items = new List<InspectionData>();
            try
            {
                // A failed reload leaves the existing cache in place, and the read below still
                // returns whatever is stored.
                if ((forceReload) || (!reloaded) || (await Expired())) await Reload();

                items = await GetAll();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items ?? new List<InspectionData>();
        }

        public async Task<InspectionModel> GetInspection(int inspectionID)
        {
            InspectionModel item = null;
            try
            {
                // Looks in the cache first. On a miss it fetches only that inspection by ID and
                // stores it, then reads the cache again; the result is null if either step yields
                // nothing.
                var inspData = await Get(inspectionID);
                if (inspData == null)
                {
                    await Reload(inspectionID);

                    inspData = await Get(inspectionID);
                }

                item = inspData?.InspDetail;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        public async Task AddOrUpdateCalendarEntry(InspectionModel inspDetail, PropertyModel propDetail)
        {
            try
            {
                // Returns quietly when the calendar cannot be used, so callers need no permission
                // checks of their own.
                if (!await App.CalendarService.CanAddToCalendar()) return;

                // Events are matched by inspection ID, so repeated calls update one event rather
                // than adding duplicates.
                var calendarEvent = await App.CalendarService.GetExistingCalendarEvent(inspDetail.ID)
                                ?? new Plugin.Calendars.Abstractions.CalendarEvent();

                calendarEvent.Name = $"Inspection of {propDetail.Address}";
                // Stored times are UTC; the calendar event gets local times.
                calendarEvent.Start = inspDetail.StartDayTimeUTC.ToLocalTime();
                calendarEvent.End = inspDetail.EndDayTimeUTC.ToLocalTime();
                calendarEvent.AllDay = false;
                calendarEvent.Location = $"{propDetail.StreetNo} {propDetail.Street} {propDetail.Suburb} {propDetail.PostCode}";
                calendarEvent.Description = "This inspection was booked by TenantApp ";

                await App.CalendarService.AddOrUpdateCalendarEntry(calendarEvent, inspDetail.ID);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task AddCalendarEntries(List<InspectionData> inspections)
        {
            try
            {
                if (!await App.CalendarService.CanAddToCalendar()) return;

                // The try wraps the whole loop, so an exception on one item ends processing of the
                // items after it.
                foreach (var item in inspections)
                {
                    var inspDetail = item.InspDetail;
                    var propDetail = item.PropDetail;

                    var calendarEvent = await App.CalendarService.GetExistingCalendarEvent(inspDetail.ID)
                                ?? new Plugin.Calendars.Abstractions.CalendarEvent();

                    calendarEvent.Name = $"Inspection of {propDetail.Address}";
                    calendarEvent.Start = inspDetail.StartDayTimeUTC.ToLocalTime();
                    calendarEvent.End = inspDetail.EndDayTimeUTC.ToLocalTime();
                    // The location here is built from Address and PostCode, unlike the street-part
                    // format in AddOrUpdateCalendarEntry.
                    calendarEvent.Location = $"{propDetail.Address} {propDetail.PostCode}";
                    calendarEvent.AllDay = false;
                    calendarEvent.Description = "This inspection was booked by TenantApp";

                    await App.CalendarService.AddOrUpdateCalendarEntry(calendarEvent, inspDetail.ID);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task<int> GetFutureInspectionCount()
        {
            var count = 0;
            try
            {
                var items = await GetInspections();

                // Counts inspections that are not cancelled and whose StartDayTime is later than
                // the local clock.
                if (items.IsNotEmpty())
                    count = items.Count(x => (x.InspDetail.StartDayTime > DateTime.Now) && (!x.InspDetail.IsCancelled));
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return count;
        }

        public async Task<InspectionData> GetNextInspectionAsync(DateTime date)
        {
            InspectionData item = null;
            try
            {
                var items = await GetInspections();

                if (items.IsNotEmpty())
                {
                    // Picks the earliest uncancelled inspection that starts on the current UTC day
                    // and has not yet ended. For example, with one entry ending 09:00 UTC and
                    // another starting 14:00 UTC on the same day, at 10:00 UTC only the second is
                    // returned.
                    item = items
                        .Where(x => (!x.InspDetail.IsCancelled) && (x.InspDetail.StartDayTimeUTC.Date == DateTime.UtcNow.Date) && (x.InspDetail.EndDayTimeUTC > DateTime.UtcNow))
                        .OrderBy(x => x.InspDetail.StartDayTimeUTC)
                        .FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        public async Task ConfirmInspection(InspectionData inspData)
        {
            try
            {
                // The status is set before either save, so both the cached copy and the server
                // receive the confirmed record.
                inspData.InspDetail.EnquiryInspectionStatus = InspectionStatus.ConfirmedSMSReply;

                // The remote Save logs and swallows its own errors, so the local change persists
                // even when the PUT fails.
                await Save(inspData);

                await Save("api/Inspection/Confirm", inspData);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task CancelInspection(InspectionData inspData)
        {
            try
            {
                // The later steps always run, because the remote save swallows its errors: the
                // booking response for the property is cleared and the calendar event is deleted.
                inspData.InspDetail.IsCancelled = true;

                await Save(inspData);

                await Save("api/Inspection/Cancel", inspData);

                await App.BookingService.ClearBookingResponse(inspData.PropDetail.ID);

                await App.CalendarService.DeleteCalendarEntry(inspData.InspDetail.ID);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task RemoveInspection(int inspectionID)
        {
            try
            {
                // The key is the inspection ID as a string, the same key the Save methods use.
                await LocalDataService.Instance.Remove<InspectionData>(inspectionID.ToString());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task UpdateInspections(List<InspectionModel> inspDetails)
        {
            try
            {
                if (inspDetails.IsEmpty()) return;

                // Items are updated one at a time. UpdateInspection catches its own errors, so one
                // failure does not stop the rest.
                foreach (var item in inspDetails)
                    await UpdateInspection(item);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task UpdateInspection(InspectionModel inspDetail)
        {
            try
            {
                // Only inspections already in the cache are replaced. Null details, IDs of zero or
                // less, and uncached IDs are ignored.
                if ((inspDetail == null) || (inspDetail.ID <= 0)) return;

                var inspData = await Get(inspDetail.ID);

                if (inspData == null) return;

                inspData.InspDetail = inspDetail;

                await Save(inspData);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task Save(string apiPath, InspectionData inspData)
        {
            try
            {
                // The full InspectionData, both inspection and property details, is serialized and
                // sent as the body.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(inspData);

                await RemoteDataService.Instance.HttpPut(apiPath, json);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task Reload(int inspectionID)
        {
            try
            {
                var inspData = await RemoteDataService.Instance.HttpGet<InspectionData>($"api/Inspection/{inspectionID}", false);

                await Save(inspData);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task Reload()
        {
            try
            {
                // The fetch window starts three months before the current UTC time, formatted with
                // dashes between every part, down to the minute.
                var startDate = DateTime.UtcNow.AddMonths(-3).ToString("yyyy-MM-dd-HH-mm");

                var inspections = await RemoteDataService.Instance.HttpGet<List<InspectionData>>($"api/Inspection?startDate={startDate}", false);
                // A null response leaves both the cache and the reloaded flag untouched, so the
                // next GetInspections call tries again.
                if (inspections == null)
                {
                    return;
                }

                await Save(inspections);
                // Save logs its own errors, so this flag is set even when the local write failed.
                // It stays false only if the fetch fails.
                reloaded = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task Save(InspectionData item)
        {
            try
            {                
                // The lifted comparison is false for a null item, null details or a non-positive
                // ID, so these are skipped rather than stored under a bad key.
                if (item?.InspDetail?.ID > 0)                
                    await LocalDataService.Instance.Save(item?.InspDetail?.ID.ToString(), item);                
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task Save(List<InspectionData> items)
        {
            try
            {
                // The store is cleared first, so inspections the server no longer returns also
                // vanish locally.
                await LocalDataService.Instance.RemoveAll<InspectionData>();

                await LocalDataService.Instance.Save(items.ToSafeDictionary(x => x.InspDetail.ID.ToString()));

                // The timestamp is written last. If an earlier step throws, it stays old, and
                // Expired keeps triggering reloads.
                await LocalDataService.Instance.Save(keyInspectionDataLastUpdatedUTC, DateTimeOffset.UtcNow);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task<InspectionData> Get(int inspectionID)
        {
            InspectionData item = null;
            try
            {
                item = await LocalDataService.Instance.Get<InspectionData>(inspectionID.ToString());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        public async Task<List<InspectionData>> GetAll()
        {
            var items = new List<InspectionData>();
            try
            {
                items = await LocalDataService.Instance.GetAll<InspectionData>();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items ?? new List<InspectionData>();
        }

        /// <summary>
        /// True when the last reload was more than ten minutes ago. For example, a reload at 09:45
        /// read at 10:00 compares 09:45 with 09:50, so the data counts as expired.
        /// </summary>
        private async Task<bool> Expired() => await GetLastUpdatedUTC() < DateTimeOffset.UtcNow.AddMinutes(-10);

        private async Task<DateTimeOffset> GetLastUpdatedUTC() => await LocalDataService.Instance.Get<DateTimeOffset>(keyInspectionDataLastUpdatedUTC);
    }
}
