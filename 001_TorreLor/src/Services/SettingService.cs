/*
 * Fetches the back end's app settings and answers typed questions from a cached copy. Every public
 * getter goes through GetSettings, which loads on first use (and on every call for the update
 * check). GetSettings returns null while nothing has loaded, so the getters fall back to false or
 * null. The cache lives until DisposeObject drops the instance; the next Instance access then
 * starts empty and loads again.
 */
using System;
using System.Threading.Tasks;

namespace TorreLor.Services
{
    /// <summary>
    /// Singleton cache of the back end's app switches, asked once through api/Setting/Get (the
    /// server answers for the BuildNumber header the request carries) and kept until disposed.
    /// </summary>
    public class SettingService
    {
        private static SettingService instance;
        private AppSettings settings;

        public static SettingService Instance
        {
            get
            {
                return instance ?? (instance = new SettingService());
            }
        }

        private SettingService()
        {

        }

        /// <summary>
        /// Only the static reference is dropped; a caller still holding the old instance keeps its
        /// cached settings.
        /// </summary>
        public static void DisposeObject()
        {
            instance = null;
        }

        /// <summary>Null until the settings have been loaded.</summary>
        public bool? IsShareGroupsEnabled => settings?.IsShareGroupsEnabled;

        /// <summary>
        /// Forces a reload so that an update requirement set on the server since the last load is
        /// seen; the fresh reply also replaces the cache used by the other getters.
        /// </summary>
        public async Task<bool> GetUpdateVersion() => (await GetSettings(true))?.UpdateRequired ?? false;

        public async Task<bool> GetAppReviews() => (await GetSettings())?.AppReviews ?? false;

        /// <summary>Null when the settings cannot be had.</summary>
        public async Task<bool?> GetIsSingleSignOnEnabled() => (await GetSettings())?.IsSingleSignOnEnabled;

        public async Task<bool> GetIsShareGroupsEnabled() => (await GetSettings())?.IsShareGroupsEnabled ?? false;

        public async Task<bool> GetLiveChat() => (await GetSettings())?.LiveChat ?? false;

        public async Task<string> GetLiveChatURL() => (await GetSettings())?.LiveChatURL;

        public async Task<string> GetMoveMeInHeadline() => (await GetSettings())?.MoveMeInHeadline;

        public async Task<bool> GetAppPagesStatus() => (await GetSettings())?.AppPagesStatus ?? false;

        private async Task<AppSettings> GetSettings(bool forceReload = false)
        {
            try
            {
                if (settings == null || forceReload)
                {
                    // A null reply keeps the previous settings instead of wiping them, so a failed
                    // reload still answers from the earlier copy.
                    settings = await RemoteDataService.Instance.HttpGet<AppSettings>("api/Setting/Get") ?? settings;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed; the method then returns whatever was cached,
                // which is null before the first successful load.
                LoggerService.TrackError(ex);
            }

            return settings;
        }

        private class AppSettings
        {
            public bool UpdateRequired { get; set; }
            public bool AppReviews { get; set; }
            public bool IsSingleSignOnEnabled { get; set; }
            public bool IsShareGroupsEnabled { get; set; }
            public bool LiveChat { get; set; }
            public string LiveChatURL { get; set; }
            public string MoveMeInHeadline { get; set; }
            public bool AppPagesStatus { get; set; }
        }
    }
}
