/*
 * Keeps enquiry records in a local store and refreshes them from a remote API, storing the time of
 * each full refresh so the whole list is fetched again only when forced, when it has not yet
 * loaded for this instance, or after ten minutes. Reads check the local store first and fall back
 * to a server fetch by enquiry ID or property ID, saving whatever comes back. Unsubscribing
 * removes the local enquiry and its inspection, clears booking responses and updates the linked
 * property through the app's other services. Each public async method catches and logs exceptions
 * and returns null, false or an empty list instead of throwing.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorreLor.Services
{
    public class EnquiryService
    {
        // Keys
        private const string keyEnquiryDataLastUpdatedUTC = "EnquiryDataLastUpdatedUTC";

        private static EnquiryService instance;
        /// <summary>
        /// Set only after a full reload succeeds, so a failed reload leaves it false and the next
        /// GetEnquiries call tries again.
        /// </summary>
        private bool reloaded;

        public static EnquiryService Instance => instance ?? (instance = new EnquiryService());

        private EnquiryService() { }
        ~EnquiryService() => instance = null;

        /// <summary>
        /// Dropping the instance means the next Instance call builds a fresh one with reloaded
        /// false, so the next GetEnquiries call reloads from the server.
        /// </summary>
        public static void DisposeObject() => instance = null;
        public async Task<List<EnquiryData>> GetEnquiries(bool forceReload = false)
        {
            var result = new List<EnquiryData>();
            try
            {
                // Any one condition is enough. For example, if the last full reload was at 12:00
                // and the call comes at 12:11, Expired is true and the list is fetched again.
                if (forceReload || !reloaded || await Expired())
                {
                    await Reload();
                }

                // The local store is read even when Reload failed, so callers still get the
                // previously cached enquiries.
                var items = await LocalDataService.Instance.GetAll<EnquiryData>();

                result = items ?? new List<EnquiryData>();
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }

        public async Task<EnquiryModel> GetEnquiry(int enquiryID)
        {
            EnquiryModel result = null;
            try
            {
                // Records are keyed by the enquiry ID as a string, the same key Save and the full
                // reload write under.
                var item = await LocalDataService.Instance.Get<EnquiryData>(enquiryID.ToString());
                if (item == null)
                {
                    item = await Reload(enquiryID);
                }

                // Only the enquiry part is returned, and the property details are dropped. A
                // failed server fetch gives null.
                result = item?.EnqDetail;
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }

        public async Task<EnquiryData> GetEnquiryData(int enquiryID)
        {
            EnquiryData result = null;
            try
            {
                result = await LocalDataService.Instance.Get<EnquiryData>(enquiryID.ToString());
                if (result == null)
                {
                    result = await Reload(enquiryID);
                }
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }

        public async Task<EnquiryData> GetEnquiryOnProperty(int propertyID)
        {
            EnquiryData result = null;
            try
            {
                // This may trigger a full reload, so the search below runs on fresh data when the
                // cache is stale.
                var items = await GetEnquiries();
                // An empty cache returns null at once and does not try the per-property server
                // lookup.
                if (items.IsEmpty())
                {
                    return result;
                }

                result = items.FirstOrDefault(x => x.EnqDetail.PropertyID == propertyID);
                if (result == null)
                {
                   // A property with no cached enquiry is looked up on the server, and any result
                   // is saved locally.
                   result = await GetEnquiryOnPropertyFromServer(propertyID);
                }
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }

        public async Task<EnquiryData> GetEnquiryOnPropertyFromServer(int propertyID)
        {
            EnquiryData result = null;
            try
            {
                result = await RemoteDataService.Instance.HttpGet<EnquiryData>("api/Enquiry/Property?propertyID=" + propertyID, false);
                // Save ignores a null result or one without a positive enquiry ID, so nothing bad
                // is cached.
                await Save(result);
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }

        public async Task RemoveEnquiry(int enquiryID)
        {
            try
            {
                await LocalDataService.Instance.Remove<EnquiryData>(enquiryID.ToString());
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }

        public async Task<bool> UnsubscribeEnquiry(EnquiryData enquiryData)
        {
            try
            {
                if (enquiryData == null)
                {
                    return false;
                }

                if (enquiryData.EnqDetail != null)
                {
                    var enquiry = enquiryData.EnqDetail;

                    // Enquiries already unsubscribed skip the server call and go straight to local
                    // cleanup.
                    if (enquiry.ActiveState != ActiveState.Unsubscribed)
                    {
                        var intput = JsonConvert.SerializeObject(enquiryData);
                        var response = await RemoteDataService.Instance.HttpPut("api/Enquiry/Unsubscribe", intput);
                        // Only an explicit false from the server stops the unsubscribe. A null,
                        // error or empty response still lets local removal go ahead.
                        if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                        {
                            var result = JsonConvert.DeserializeObject<bool>(response.Value);
                            if (!result)
                            {
                                return false;
                            }
                        }
                    }

                    // The inspection is removed only when the enquiry has one, which a positive
                    // InspectionID shows.
                    await RemoveEnquiry(enquiry.ID);

                    if (enquiry.InspectionID > 0)
                    {
                        await App.InspectionService.RemoveInspection(enquiry.InspectionID);
                    }
                }

                if (enquiryData.PropDetail != null)
                {
                    await App.BookingService.ClearBookingResponse(enquiryData.PropDetail.ID);

                    // The property is kept but marked deleted and disliked, then saved through the
                    // property service.
                    enquiryData.PropDetail.Deleted = true;
                    enquiryData.PropDetail.LikeState = LikeState.Disliked;
                    await App.PropertyService.SaveAndUpdateProperty(enquiryData.PropDetail);
                }
                return true;
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return false;
        }

        public async Task<bool> UnsubscribeAllEnquiry()
        {
            try
            {
                // Each entry must hold the keys enqID, inspID and propID. A missing key throws, is
                // logged, and returns false after any earlier entries were already processed.
                var response = await RemoteDataService.Instance.HttpGet<List<Dictionary<string, int>>>("api/Enquiry/UnsubscribeUser", false);
                if (response == null)
                {
                    return false;
                }

                foreach (var item in response)
                {
                    var enqID = item["enqID"];
                    var inspID = item["inspID"];
                    var propID = item["propID"];

                    await RemoveEnquiry(enqID);

                    if (inspID > 0)
                    {
                        await App.InspectionService.RemoveInspection(inspID);
                    }

                    var propDetail = await App.PropertyService.GetProperty(propID);
                    if (propDetail != null)
                    {
                        await App.BookingService.ClearBookingResponse(propDetail.ID);

                        // This path sets the like state to neutral and does not mark the property
                        // deleted, unlike UnsubscribeEnquiry.
                        propDetail.LikeState = LikeState.Neutral;
                        await App.PropertyService.SaveAndUpdateProperty(propDetail);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return false;
        }

        public async Task UpdateEnquiry(EnquiryModel enquiry)
        {
            try
            {
                if (enquiry == null || enquiry.ID <= 0)
                {
                    return;
                }

                // Only an enquiry already in the local store is updated. An unknown ID is ignored,
                // not created.
                var item = await LocalDataService.Instance.Get<EnquiryData>(enquiry.ID.ToString());
                if (item == null)
                {
                    return;
                }

                item.EnqDetail = enquiry;
                await Save(item);
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }
        private async Task<EnquiryData> Reload(int enquiryID)
        {
            EnquiryData result = null;
            try
            {
                result = await RemoteDataService.Instance.HttpGet<EnquiryData>("api/Enquiry/" + enquiryID, false);
                await Save(result);
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }
        private async Task Reload()
        {
            try
            {
                var items = await RemoteDataService.Instance.HttpGet<List<EnquiryData>>("api/Enquiry/Search", false);
                // A null response keeps the old cache and timestamp untouched, and reloaded stays
                // false.
                if (items == null)
                {
                    return;
                }

                // Clearing first means enquiries the server no longer returns drop out of the
                // local store.
                await LocalDataService.Instance.RemoveAll<EnquiryData>();

                // Keyed by the enquiry ID string, matching the key that single-item Save uses.
                await LocalDataService.Instance.Save(items.ToSafeDictionary(x => x.EnqDetail.ID.ToString()));

                // The timestamp is written only after the data, so an exception while saving
                // leaves the old timestamp and the cache counts as stale.
                await LocalDataService.Instance.Save(keyEnquiryDataLastUpdatedUTC, DateTimeOffset.UtcNow);

                reloaded = true;
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }

        private async Task Save(EnquiryData item)
        {
            // The lifted comparison null > 0 is false, so a missing EnqDetail is rejected along
            // with IDs of zero or below.
            if (item == null || !(item.EnqDetail?.ID > 0))
            {
                return;
            }
            await LocalDataService.Instance.Save(item.EnqDetail.ID.ToString(), item);
        }

        private async Task<bool> Expired()
        {
            // Stale once the stored time is more than ten minutes old. For example, a time saved
            // at 09:00 compared at 09:10:01 falls before the 09:00:01 cutoff, so the result is
            // true.
            return (await GetLastUpdatedUTC()) < DateTimeOffset.UtcNow.AddMinutes(-10);
        }

        private async Task<DateTimeOffset> GetLastUpdatedUTC()
        {
            return await LocalDataService.Instance.Get<DateTimeOffset>(keyEnquiryDataLastUpdatedUTC);
        }
    }
}
