/*
 * Keeps a local cache of property activity items in step with the server through one lazily
 * created shared instance. GetAll fetches from the server the items since a period start, once per
 * instance or when forced, filters them, replaces the whole local store with them and then reads
 * back from the local store. Update, Create and the Remove overloads write to the server first and
 * then to the local store, and raise the activity data-changed event so listeners can refresh.
 * Each public method catches and logs its own exceptions, so callers get an empty list or nothing
 * instead of an error.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorreLor.Services
{
    public class ActivityService
    {
        /// <summary>
        /// Created on first access to Instance and cleared by DisposeObject or the finalizer, after
        /// which the next access builds a new object with reloaded false and periodStart reset.
        /// </summary>
        private static ActivityService instance;
        /// <summary>
        /// Set only after a successful Reload; while false, every GetAll call tries the server
        /// again, so calls made while offline keep retrying until a reload succeeds.
        /// </summary>
        private bool reloaded;

        public static ActivityService Instance
        {
            get
            {
                return instance ?? (instance = new ActivityService());
            }
        }

        /// <summary>
        /// Start of the fetch window, seven days before construction in local time; GetRemoteItems
        /// only ever moves it earlier, never later.
        /// </summary>
        private DateTime periodStart = DateTime.Now.AddDays(-7);

        private ActivityService()
        {
        }

        ~ActivityService()
        {
            // The reference check stops an older, finalized object from clearing a newer instance
            // that replaced it.
            if (ReferenceEquals(instance, this))
                instance = null;
        }

        public static void DisposeObject()
        {
            instance = null;
        }

        public async Task<List<PropertyActivityItemModel>> GetAll(bool forceReload = false)
        {
            var result = new List<PropertyActivityItemModel>();
            try
            {
                // Passing the current window start means this overload never widens the window.
                result = await GetAll(periodStart, forceReload);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return result;
        }

        public async Task<List<PropertyActivityItemModel>> GetAll(DateTime dateTime, bool forceReload = false)
        {
            var result = new List<PropertyActivityItemModel>();
            try
            {
                if (forceReload || !reloaded)
                {
                    await Reload(dateTime);
                }
                
                // The result always comes from the local store, so when the reload is skipped or
                // fails, the last cached items are returned.
                result = await GetLocalItems();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return result;
        }

        public async Task Update(PropertyActivityItemModel item)
        {
            // Items without a positive ID are ignored, since the ID is the key both on the server
            // and in the local store.
            if(item == null || item.ID <= 0)
            {
                return;
            }
            try
            {
                var body = JsonConvert.SerializeObject(item);
                // If the post throws, the local save and the event are skipped, leaving the cache
                // unchanged.
                await RemoteDataService.Instance.HttpPost("api/Activity/Item/Update", body);
                await LocalDataService.Instance.Save(item.ID.ToString(), item);
                DataChangedEventService.RaiseActivityDataChanged(this);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task Create(PropertyActivityItemModel item)
        {
            if(item == null)
            {
                return;
            }
            try
            {
                var body = JsonConvert.SerializeObject(item);
                // The item is kept under the ID the server gave it, so a later remove names it there.
                item.ID = (await RemoteDataService.Instance.HttpPost<PropertyActivityItemModel>("api/Activity/Item/Create", body))?.ID ?? item.ID;
                // When the server returns nothing, the item is stored under the ID it came with.
                await LocalDataService.Instance.Save(item.ID.ToString(), item);
                DataChangedEventService.RaiseActivityDataChanged(this);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task Remove(int propertyID)
        {
            try
            {
                // GetAll may reload from the server first when no reload has happened yet, so
                // matching runs on fresh items in that case.
                var localItems = (await GetAll()).Where(x => x.PropertyID == propertyID).ToList();
                await Remove(localItems);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task Remove(int propertyID, PropertyActivityItemType activityType)
        {
            try
            {
                // Same as the overload above, narrowed to one activity type for the property.
                var localItems = (await GetAll()).Where(x => x.PropertyID == propertyID && x.ActivityType == activityType).ToList();
                await Remove(localItems);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task RemoveAll(bool raiseDataChanged = true)
        {
            try
            {
                // Clears only the local store; nothing is deleted on the server.
                await LocalDataService.Instance.RemoveAll<PropertyActivityItemModel>();
                if (raiseDataChanged)
                {
                    DataChangedEventService.RaiseActivityDataChanged(this);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task Reload(DateTime dateTime)
        {
            // While offline, the cache is left as it is and reloaded stays false.
            if (ConnectivityService.IsOffline)
            {
                return;
            }

            try
            {
                var items = await GetRemoteItems(dateTime);
                // A failed fetch returns null, which keeps the existing cache instead of wiping
                // it.
                if (items == null)
                {
                    return;
                }
                // Booking responses are cleared over the full fetched list, then invalid items are
                // dropped, then the cache is emptied and refilled; RemoveAll gets false so only
                // the single event below is raised.
                await ClearBookingResponse(items);
                await RemoveInvalidItems(items);
                await RemoveAll(false);
                await LocalDataService.Instance.Save(items.ToSafeDictionary(x => x.ID.ToString()));
                DataChangedEventService.RaiseActivityDataChanged(this);
                reloaded = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task RemoveInvalidItems(List<PropertyActivityItemModel> items)
        {
            if(items.IsEmpty())
            {
                return;
            }

            try
            {
                var shareGroups = await ShareGroupService.Instance.GetShareGroups();
                // Only the first share group's users are consulted.
                var shareGroupUsers = shareGroups.IsEmpty() ? null : shareGroups.First().Users;
                // Iterates over a copy because items is changed inside the loop.
                foreach (var item in items.ToList())
                {
                    // An item is dropped when its type is not a defined enum value, or, with no
                    // share groups, when it belongs to another user, or, with share groups, when
                    // its user is not in the first group; for example, with no groups and
                    // App.User.UserID 5, an item with UserID 7 is removed.
                    var remove = !Enum.IsDefined(typeof(PropertyActivityItemType), item.ActivityType)
                        || (shareGroups.IsEmpty() && item.UserID != App.User.UserID)
                        || !shareGroups.IsEmpty() && !shareGroupUsers.Any(x => x.UserID == item.UserID);

                    if (remove)
                    {
                        items.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // If the share-group lookup or the loop throws, filtering stops there and the list
                // keeps every item not yet removed.
                LoggerService.TrackError(ex);
            }
        }

        private async Task ClearBookingResponse(List<PropertyActivityItemModel> items)
        {
            if (items.IsEmpty())
            {
                return;
            }

            try
            {
                foreach (var item in items)
                {
                    // Only ROLEvent and PropertyRemoved items clear the booking response for their
                    // property.
                    if (item.ActivityType == PropertyActivityItemType.ROLEvent || item.ActivityType == PropertyActivityItemType.PropertyRemoved)
                    {
                        await App.BookingService.ClearBookingResponse(item.PropertyID);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task<List<PropertyActivityItemModel>> GetRemoteItems(DateTime dateTime)
        {
            try
            {
                // An earlier date moves the window back for this and all later fetches; a later
                // date is ignored and the stored start is used.
                if(periodStart > dateTime)
                {
                    periodStart = dateTime;
                }
                // The pattern gives hyphen-separated year, month, day, hour, minute, second and
                // seven fraction digits in local time, so the query value holds only digits and
                // hyphens.
                var url = $"api/Activity?dateTime={periodStart.ToString("yyyy-MM-dd-HH-mm-ss-fffffff")}";
                return await RemoteDataService.Instance.HttpGet<List<PropertyActivityItemModel>>(url);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return null;
        }

        private async Task<List<PropertyActivityItemModel>> GetLocalItems()
        {
            // A null result from the store becomes an empty list.
            return await LocalDataService.Instance.GetAll<PropertyActivityItemModel>() ?? new List<PropertyActivityItemModel>();
        }

        private async Task Remove(List<PropertyActivityItemModel> items, bool raiseDataChanged = true)
        {
            if (items.IsEmpty())
            {
                return;
            }

            try
            {
                // Remove(item) catches its own errors, so one failed item does not stop the rest.
                foreach (var item in items)
                {
                    await Remove(item);
                }
                // The event is raised once for the whole batch, not once per item.
                if (raiseDataChanged)
                {
                    DataChangedEventService.RaiseActivityDataChanged(this);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task Remove(PropertyActivityItemModel item)
        {
            if (item == null)
            {
                return;
            }

            try
            {
                // The local copy is removed only after the server delete succeeds; if the delete
                // throws, the item stays cached.
                await RemoteDataService.Instance.HttpDelete("api/Activity/Item/Delete?id=" + item.ID.ToString());
                await LocalDataService.Instance.Remove<PropertyActivityItemModel>(item.ID.ToString());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
