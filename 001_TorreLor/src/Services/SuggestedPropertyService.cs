/*
 * Serves the list of suggested properties from local storage, downloading a new copy from the
 * server on a forced call, on the instance's first call, or when the stored copy is more than an
 * hour old. GetAll decides whether to reload, ReloadData saves both the list and the time it was
 * saved, and GetCachedData reads the list back. Errors are logged and an empty list returned, so
 * callers never get null.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorreLor.Services
{
    public class SuggestedPropertyService
    {
        #region DataMembers

        private const string keySuggestedPropertyListLastUpdatedUTC = "SuggestedPropertyListLastUpdatedUTC";
        private const string keySuggestedPropertyList = "SuggestedPropertyList";
        private static SuggestedPropertyService instance;

        private bool reloaded = false;
        #endregion

        #region Properties

        public static SuggestedPropertyService Instance
        {
            get
            {
                instance = instance ?? new SuggestedPropertyService();
                return instance;
            }
        }

        #endregion

        #region Constructors

        private SuggestedPropertyService() { }

        ~SuggestedPropertyService()
        {
            DisposeObject();
        }

        public static void DisposeObject()
        {
            instance = null;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Example: saved at 10:00 and called at 11:30, the cutoff is 10:30, so the copy counts as
        /// expired and is reloaded. A failed reload is only logged, and the older stored list is
        /// returned.
        /// </summary>
        public async Task<List<PropertyModel>> GetAll(bool forceReload = false)
        {
            try
            {
                bool performReload = forceReload || !reloaded;
                if (!performReload)
                {
                    performReload = await CachedDataExpired();
                }

                if (performReload)
                {
                    await ReloadData();
                }

                return await GetCachedData();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return new List<PropertyModel>();
        }

        private async Task<List<PropertyModel>> GetCachedData()
        {
            try
            {
                var suggestedPropertyList = await LocalDataService.Instance.Get<List<PropertyModel>>(keySuggestedPropertyList);
                return suggestedPropertyList ?? new List<PropertyModel>();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return new List<PropertyModel>();
        }

        private async Task ReloadData()
        {
            try
            {
                // A failure at any step leaves reloaded false, so the next call tries again; a
                // null response is saved as is and read back as an empty list.
                var suggestedPropertyList = await RemoteDataService.Instance.HttpGet<List<PropertyModel>>("api/Property/Suggested", false);
                await LocalDataService.Instance.Save(keySuggestedPropertyList, suggestedPropertyList);
                await LocalDataService.Instance.Save(keySuggestedPropertyListLastUpdatedUTC, DateTimeOffset.UtcNow);
                reloaded = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task<bool> CachedDataExpired()
        {
            var lastUpdatedUTC = await LocalDataService.Instance.Get<DateTimeOffset>(keySuggestedPropertyListLastUpdatedUTC);
            // Expired when the stored time is more than one hour before now; a default
            // DateTimeOffset read back would also count as expired.
            return lastUpdatedUTC < DateTimeOffset.UtcNow.AddHours(-1);
        }
        #endregion
    }
}
