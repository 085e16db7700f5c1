using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using TorreLor.Extensions;

namespace TorreLor.Services
{
    /// <summary>
    /// The Local Storage Service
    /// </summary>
    public class LocalDataService
    {
        /// <summary>
        /// Created on first access of Instance; DisposeObject clears it, so the next access builds
        /// a new service and runs Initialize again.
        /// </summary>
        private static LocalDataService instance;

        public const string CapitalGrowth = "over1M";

        #region Contructors

        /// <summary>
        /// The gets the current instance
        /// </summary>
        /// <value>The instance.</value>
        public static LocalDataService Instance => instance ?? (instance = new LocalDataService());

        /// <summary>
        /// Prevents a default instance of the <see cref="LocalDataService"/> class from being created.
        /// </summary>
        private LocalDataService()
        {
            // Sets up the Akavache cache under the "TenantApp" name before any
            // BlobCache.UserAccount call in this class.
            Initialize();
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="LocalDataService"/> class.
        /// </summary>
        ~LocalDataService()
        {
            instance = null;
        }
        #endregion

        #region Disposable
        /// <summary>
        /// Disposes the object.
        /// </summary>
        public static void DisposeObject()
        {
            // This only drops the static reference; the next Instance access constructs a fresh
            // service.
            instance = null;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Initializes the local cache.
        /// </summary>
        void Initialize()
        {
            try
            {
                Akavache.Registrations.Start("TenantApp");
            }
            catch (Exception ex)
            {
                // A failed start is logged and swallowed, so construction still returns an
                // instance.
                LoggerService.TrackError(ex);
            }
        }

        #endregion

        /// <summary>
        /// Clears all.
        /// </summary>
        /// <returns>The all.</returns>
        public async Task ClearAll()
        {
            try
            {
                // Invalidation comes first so that Vacuum can then reclaim the space of the
                // removed entries. Callers cannot tell whether either step failed.
                await BlobCache.UserAccount.InvalidateAll();

                await BlobCache.UserAccount.Vacuum();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns>The get.</returns>
        public async Task<T> Get<T>(string key)
        {
            try
            {
                // The lookup goes through GetObjects with a one-key array. If the returned
                // dictionary is empty, FirstOrDefault gives default(T).
                return await BlobCache.UserAccount.GetObjects<T>(new[] { key }).Select(x => x.Values.FirstOrDefault());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            // Reached only after an error, so callers see the same default(T) for an error as for
            // a missing key.
            return default(T);
        }

        /// <summary>
        /// Gets the all.
        /// </summary>
        /// <returns>The all.</returns>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public async Task<List<T>> GetAll<T>()
        {
            try
            {
                return (await BlobCache.UserAccount.GetAllObjects<T>()).ToList();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            // On failure this returns null rather than an empty list, so callers must check for
            // null.
            return null;
        }

        /// <summary>
        /// Insert the specified item and persistInBackground.
        /// </summary>
        /// <param name="item">Item.</param>
        public async Task<bool> Save<T>(string key, T item)
        {
            try
            {
                // Nothing is written for an empty key or a null item. For value types, item is
                // never null.
                if (key.IsEmpty() || item == null)
                {
                    return false;
                }

                // A value already stored under the same key is replaced.
                await BlobCache.UserAccount.InsertObject(key, item);
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Insert the specified item and persistInBackground.
        /// </summary>
        /// <param name="item">Item.</param>
        public async Task<bool> Save<T>(Dictionary<string, T> items)
        {
            try
            {
                // A null or empty dictionary also returns false, so false means either nothing to
                // save or a failed insert.
                if (items == null || !items.Any())
                {
                    return false;
                }

                await BlobCache.UserAccount.InsertObjects(items);
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Removes the specified item and persistInBackground.
        /// </summary>
        /// <returns>The remove.</returns>
        /// <param name="key">Item.</param>
        public async Task Remove<T>(string key)
        {
            try
            {
                await BlobCache.UserAccount.InvalidateObject<T>(key);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Removes the specified persistInBackground.
        /// </summary>
        /// <returns>The remove.</returns>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <param name="keys">Keys.</param>
        public async Task<bool> Remove<T>(IEnumerable<string> keys)
        {
            try
            {
                // A null keys sequence ends up in the catch and returns false.
                await BlobCache.UserAccount.InvalidateObjects<T>(keys);
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return false;
        }

        /// <summary>
        /// Removes all.
        /// </summary>
        /// <returns>The all.</returns>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public async Task RemoveAll<T>()
        {
            try
            {
                // This removes only entries stored as T and leaves other types in place. Unlike
                // ClearAll, it does not vacuum.
                await BlobCache.UserAccount.InvalidateAllObjects<T>();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
