/*
 * Keeps a local copy of tip records in step with the remote "api/Tip" endpoint and answers tip
 * queries from that copy. GetTips fetches from the server on first use or when forced, then reads
 * the local store. If the stored copy is more than an hour old, GetTips starts a refresh without
 * waiting for it. Saving or removing a tip sends the change to the server and then reloads the
 * whole list. A reload replaces every stored tip, records the time in UTC and recomputes the two
 * ad flags, using the reloading and reloaded flags on the single shared instance.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using MvvmHelpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorreLor.Services
{
    public class TipService
    {
        /// <summary>
        /// Storage key for the UTC time of the last successful reload, which TipsExpired compares
        /// against one hour ago.
        /// </summary>
        private const string keyTipsLastUpdatedUTC = "TipsLastUpdatedUTC";
        /// <summary>
        /// Created lazily by Instance and cleared by DisposeObject or the finalizer.
        /// </summary>
        private static TipService instance;
        /// <summary>
        /// True while a reload is running; a second ReloadTips call in that window returns at once
        /// without waiting, so its caller reads whatever is stored.
        /// </summary>
        private bool reloading;
        /// <summary>
        /// Set only when a reload finishes every step, and cleared by Reset, so the next GetTips
        /// fetches from the server again.
        /// </summary>
        private bool reloaded;

        /// <summary>
        /// Recomputed from the stored tips after each reload, so it stays false until the first one
        /// succeeds.
        /// </summary>
        public bool HasEarlyBird { get; private set; }
        public bool HasFENLATIARewards { get; private set; }

        public static TipService Instance
        {
            get
            {
                return instance ?? (instance = new TipService());
            }
        }

        private TipService()
        {

        }

        /// <summary>
        /// Clears the static field only while it still points at this object, so a newer instance
        /// is kept.
        /// </summary>
        ~TipService()
        {
            if (ReferenceEquals(instance, this))
                instance = null;
        }

        public static void DisposeObject()
        {
            instance = null;
        }

        public void Reset()
        {
            reloaded = false;
        }

        /// <summary>
        /// Example: the first call awaits a reload. A later call within the hour only reads the
        /// store. A call after the hour returns the stored tips and refreshes in the background, so
        /// the new tips show up on a later call. Any error is logged and gives an empty list.
        /// </summary>
        public async Task<List<TipModel>> GetTips(bool forceReload = false)
        {
            try
            {
                bool reload = forceReload || !reloaded;

                if (reload)
                {
                    await ReloadTips();
                }

                List<TipModel> tips = await GetLocalTips();

                // The age check is skipped when a reload was just attempted.
                if (!reload && await TipsExpired())
                {
                    ReloadTipsOnBackground();
                }

                return tips;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return new List<TipModel>();
        }

        /// <summary>
        /// Reads only the local store and never reloads, so the result reflects the last successful
        /// reload.
        /// </summary>
        public async Task<TipModel> GetTip(TipType type)
        {
            try
            {
                return (await GetLocalTips()).FirstOrDefault(t => t.Type == type);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return null;
        }

        public async Task SaveAndUpdateTip(TipModel tip)
        {
            // Only tips with a positive ID are sent.
            if (tip == null || tip.ID <= 0)
            {
                return;
            }

            try
            {
                var json = JsonConvert.SerializeObject(tip);
                await RemoteDataService.Instance.HttpPut($"api/Tip", json);
                await ReloadTips();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task RemoveTip(TipModel tip)
        {
            if (tip == null || tip.ID <= 0)
            {
                return;
            }

            try
            {
                await RemoteDataService.Instance.HttpDelete($"api/Tip/{tip.ID}");
                await ReloadTips();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private void ReloadTipsOnBackground()
        {
            // Not awaited; exceptions from the reload go to the logger.
            ReloadTips().SafeFireAndForget(ex => LoggerService.TrackError(ex), false);
        }

        private async Task ReloadTips()
        {
            // When offline or already reloading, the stored tips, timestamp and reloaded flag stay
            // as they were.
            if (reloading || ConnectivityService.IsOffline)
            {
                return;
            }

            reloading = true;

            try
            {
                List<TipModel> items = await RemoteDataService.Instance.HttpGet<List<TipModel>>("api/Tip");
                // A null response leaves the store untouched, and the finally block still clears
                // reloading.
                if (items == null)
                {
                    return;
                }
                // Clearing first means tips deleted on the server do not stay behind. The new set
                // is keyed by the ID as a string.
                await LocalDataService.Instance.RemoveAll<TipModel>();
                await LocalDataService.Instance.Save(items.ToSafeDictionary(x => x.ID.ToString()));
                await LocalDataService.Instance.Save(keyTipsLastUpdatedUTC, DateTimeOffset.UtcNow);
                // These run after the save because GetTip reads the local store.
                await UpdateHasEarlyBird();
                await UpdateHasFENLATIARewards();
                reloaded = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                reloading = false;
            }
        }

        private async Task UpdateHasEarlyBird()
        {
            try
            {
                HasEarlyBird = (await GetTip(TipType.EarlyBirdAd)) != null;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task UpdateHasFENLATIARewards()
        {
            try
            {
                HasFENLATIARewards = (await GetTip(TipType.FENLATIARewardsAd)) != null;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task<List<TipModel>> GetLocalTips()
        {
            // A null result from the store becomes an empty list.
            return await LocalDataService.Instance.GetAll<TipModel>() ?? new List<TipModel>();
        }

        /// <summary>
        /// Example: last update at 10:00 UTC, now 11:30, so oneHourAgo is 10:30 and the tips count
        /// as expired.
        /// </summary>
        private async Task<bool> TipsExpired()
        {
            DateTimeOffset lastUpdatedUTC = await GetTipsLastUpdatedUTC();
            DateTimeOffset oneHourAgo = DateTimeOffset.UtcNow.AddHours(-1);

            return lastUpdatedUTC < oneHourAgo;
        }

        private async Task<DateTimeOffset> GetTipsLastUpdatedUTC()
        {
            return await LocalDataService.Instance.Get<DateTimeOffset>(keyTipsLastUpdatedUTC);
        }
    }
}
