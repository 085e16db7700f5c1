/*
 * Fetches keys from a remote API and keeps them in the platform's SecureStorage. Each getter
 * triggers at most one successful fetch per instance, then reads the value back from
 * SecureStorage. A value stored on an earlier run is still returned when the fetch fails. Two
 * flags guard two fetches: one for the maps key, and one for the three keys that arrive together
 * as a list. Empty or failed responses leave the matching flag false, so the next getter call
 * retries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreLor.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.Services
{
    public class KeyService
    {
        /// <summary>
        /// These constants are the SecureStorage entry names, not the keys themselves.
        /// </summary>
        private const string googleMapsApiKey = "googleMapsApiKey";
        private const string tenantAppKey = "tenantAppKey";
        private const string bookInspectionTALinkKey = "bookInspectionTALinkKey";
        private const string virtualInspectionKey = "virtualInspectionKey";

        private static KeyService instance;
        /// <summary>
        /// Set only after a non-empty key has been stored; until then each GetGoogleMapsApiKey call
        /// fetches again.
        /// </summary>
        private bool googleMapsKeyReloaded;
        /// <summary>
        /// Shared by the three list-based getters, so a single fetch fills all three entries.
        /// </summary>
        private bool encryptionKeysReloaded;

        public static KeyService Instance => instance ?? (instance = new KeyService());

        private KeyService()
        {            
        }

        ~KeyService() => instance = null;

        public async Task<String> GetGoogleMapsApiKey()
        {
            string key = string.Empty;
            try
            {
                if (!googleMapsKeyReloaded)                
                    await ReloadGoogleMapsApiKey();                

                key = await SecureStorage.GetAsync(googleMapsApiKey) ?? string.Empty;

                // An empty result is logged but still returned, so callers must handle an empty
                // string.
                if (key.IsEmpty())                
                    LoggerService.TrackError(new ArgumentNullException(googleMapsApiKey));                
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return key;
        }

        public async Task<String> GetTenantAppKey()
        {
            string key = string.Empty;
            try
            {
                if (!encryptionKeysReloaded)
                    await ReloadEncryptionKeys();

                key = await SecureStorage.GetAsync(tenantAppKey) ?? string.Empty;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return key;
        }

        public async Task<String> GetBookInspectionTALinkKey()
        {
            string key = string.Empty;

            try
            {
                if (!encryptionKeysReloaded)
                    await ReloadEncryptionKeys();

                key = await SecureStorage.GetAsync(bookInspectionTALinkKey) ?? string.Empty;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return key;
        }

        public async Task<String> GetVirtualInspectionKey()
        {
            string key = string.Empty;
            try
            {
                if (!encryptionKeysReloaded)
                    await ReloadEncryptionKeys();

                key = await SecureStorage.GetAsync(virtualInspectionKey) ?? string.Empty;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return key;
        }

        private async Task ReloadGoogleMapsApiKey()
        {
            try
            {
                // The request includes the current platform name as a query parameter.
                var key = await RemoteDataService.Instance.HttpGet<string>($"api/Key/GoogleMaps?runtimePlatform={Device.RuntimePlatform}", true);

                if (key.IsEmpty()) return;

                await SecureStorage.SetAsync(googleMapsApiKey, key);

                googleMapsKeyReloaded = true;          
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }            
        }

        private async Task ReloadEncryptionKeys()
        {
            try
            {
                var keys = await RemoteDataService.Instance.HttpGet<List<string>>("api/Key/EncryptionKeys", true);

                // An empty list returns early without touching storage, and the flag stays false.
                if (keys.IsEmpty()) return;

                // Position in the list decides the entry: index 0, 1 and 2 fill the tenant app,
                // booking link and virtual inspection entries in that order.
                await SecureStorage.SetAsync(tenantAppKey, keys[0]);
                await SecureStorage.SetAsync(bookInspectionTALinkKey, keys[1]);
                await SecureStorage.SetAsync(virtualInspectionKey, keys[2]);

                encryptionKeysReloaded = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
