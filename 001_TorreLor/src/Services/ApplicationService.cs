/*
 * Serves application data from a local cache that is refreshed from the server, along with a few
 * direct server calls. GetApplications reloads the full list when forced, on first use by this
 * instance, or when the stored refresh time is more than ten minutes old, and then returns
 * whatever the local store holds. A single application is read from the store and fetched from the
 * server only when it is absent. Records are cached under their AppDetail ID, and every public
 * method logs exceptions and returns a default (an empty list, null, false or 0) instead of
 * throwing.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorreLor.Services
{
    public class ApplicationService
    {
        /// <summary>
        /// Store key for the time of the last successful full reload, written by Reload and read by
        /// Expired.
        /// </summary>
        private const string keyApplicationDataLastUpdatedUTC = "ApplicationDataLastUpdatedUTC";
        private static ApplicationService instance;
        private bool reloaded;

        public static ApplicationService Instance
        {
            get
            {
                return instance ?? (instance = new ApplicationService());
            }
        }

        private ApplicationService()
        {
        }

        ~ApplicationService()
        {
            // Clears the shared reference unconditionally, so the next Instance access creates a
            // fresh object.
            instance = null;
        }

        public static void DisposeObject()
        {
            instance = null;
        }

        public async Task<List<ApplicationData>> GetApplications(bool forceReload = false)
        {
            var items = new List<ApplicationData>();
            try
            {
                // The expiry check runs only when neither a forced nor a first reload already
                // applies.
                var reload = forceReload || !reloaded;
                if (!reload)
                {
                    reload = await Expired();
                }

                if (reload)
                {
                    await Reload();
                }
                // The store is read even when the reload failed, so stale cached data is returned
                // instead of nothing.
                var local = await LocalDataService.Instance.GetAll<ApplicationData>();
                items = local ?? new List<ApplicationData>();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items;
        }

        public async Task<ApplicationData> GetApplicationData(int applicationID)
        {
            ApplicationData item = null;
            try
            {
                item = await LocalDataService.Instance.Get<ApplicationData>(applicationID.ToString());
                if(item == null)
                {
                    // A cache miss fetches just this application; the result is returned even when
                    // Save skips it for lacking a positive ID.
                    item = await Reload(applicationID);
                }
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        public async Task<double> GetTwoApplyRating()
        {
            double result = 0;
            try
            {
                // Returns 0 when the request throws.
                result = await RemoteDataService.Instance.HttpGet<double>("api/Application/GetUserTwoApplyRating");
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return result;
        }

        public async Task<string> GetTwoApplyCustomLink(int propertyID)
        {
            string result = null;
            try
            {
                result = await RemoteDataService.Instance.HttpGet<string>("api/Application/GetTwoApplyCustomLink/" + propertyID.ToString());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return result;
        }

        public async Task<ApplicationData> WithdrawApplication(ApplicationData appData)
        {
            ApplicationData item = null;
            try
            {
                var body = JsonConvert.SerializeObject(appData);
                // The record the server returns, not the one passed in, is cached and returned; it
                // is null if the request throws.
                item = await RemoteDataService.Instance.HttpPut<ApplicationData>($"api/Application/Withdraw", body);
                await Save(item);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        public async Task<bool> EmailPDFApplication(int propertyID)
        {
            var result = false;
            try
            {
                // Posts an empty body, with the property ID carried in the path.
                result = await RemoteDataService.Instance.HttpPost<bool>($"api/Application/SendApplication/" + propertyID.ToString(), "");
            }
            catch(Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return result;
        }

        /// <summary>
        /// Checks wether a property has an approved applicant or not by calling the Core server
        /// </summary>
        /// <param name="propertyID">The Property ID to check</param>
        /// <returns>If the property has an approved applicant or not. If any errors occur during this,
        /// just return false to be safe and not cause problems with the UI for the users</returns>
        public async Task<bool> CheckApprovedApplicant(int propertyID)
        {
            var result = false;
            try
            {
                result = await RemoteDataService.Instance.HttpPost<bool>($"api/Application/CheckApprovedApplicant/" + propertyID.ToString(), "");
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return result;
        }

        private async Task<ApplicationData> Reload(int applicationID)
        {
            ApplicationData item = null;
            try
            {
                item = await RemoteDataService.Instance.HttpGet<ApplicationData>("api/Application/" + applicationID.ToString());
                await Save(item);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        private async Task Reload()
        {
            try
            {
                var url = GetApiUrl();
                var items = await RemoteDataService.Instance.HttpGet<List<ApplicationData>>(url);
                // A null response leaves the cache and timestamp untouched and reloaded false.
                if (items == null)
                {
                    return;
                }
                // The store is emptied before refilling, so applications missing from the response
                // disappear locally.
                await LocalDataService.Instance.RemoveAll<ApplicationData>();
                await LocalDataService.Instance.Save(items.ToSafeDictionary(x => x.AppDetail.ID.ToString()));
                // Saved after the items, so the ten-minute window counts from a completed refresh.
                await LocalDataService.Instance.Save(keyApplicationDataLastUpdatedUTC, DateTimeOffset.UtcNow);
                reloaded = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private string GetApiUrl()
        {
            // Scotland uses a separate endpoint; every other country uses the default list.
            return PreferencesService.Country == Country.Scotland ? $"api/Application/GetApplicationsMMI" : $"api/Application";
        }

        private async Task Save(ApplicationData item)
        {
            // The lifted comparison is false for a null item, a null AppDetail, or an ID of zero
            // or less, so such records are never stored.
            if (item?.AppDetail?.ID > 0)
            {
                await LocalDataService.Instance.Save(item.AppDetail.ID.ToString(), item);
            }
        }

        private async Task<bool> Expired()
        {
            var lastUpdatedUTC = await GetLastUpdatedUTC();
            // For example, a refresh 11 minutes ago counts as expired and one 9 minutes ago does
            // not.
            return lastUpdatedUTC < DateTimeOffset.UtcNow.AddMinutes(-10);
        }

        private async Task<DateTimeOffset> GetLastUpdatedUTC()
        {
            return await LocalDataService.Instance.Get<DateTimeOffset>(keyApplicationDataLastUpdatedUTC);
        }
    }
}
