using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;
using TorreLor.Model;
using Plugin.Permissions.Abstractions;
using TorreLor.DependencyServices;
using System.Net;
using Xamarin.Forms;
using Plugin.Permissions;
using System.Net.Http;
using TorreLor.Extensions;
using MvvmHelpers;


namespace TorreLor.Services
{

    public class PropertyService
    {
        /// <summary>
        /// These keys share the local store with property items, which are keyed by their ID
        /// string. Renaming a key makes stored values read as missing.
        /// </summary>
        const string keyPropertyListLastUpdatedUTC = "PropertyListLastUpdatedUTC";
        const string keyPropertyListIsGuestMatches  = "PropertyListIsGuestMatches";

        /// <summary>
        /// This is per instance. A fresh instance, including one built after DisposeObject, always
        /// goes to the server on its first list request, even if the cache is recent.
        /// </summary>
        bool reloaded;

        static PropertyService instance;

        public static PropertyService Instance
        {
            get
            {
                // The instance is created on first access. After DisposeObject, the next access
                // builds a fresh one with empty in-memory state.
                return instance ?? (instance = new PropertyService());
            }
        }

        List<PropertyModel> guestPropertyMatches;
        Xamarin.Forms.Maps.MapSpan mapSpan;
        /// <summary>
        /// This is true when the last list fetched, for a guest or a signed-in user, came from a
        /// map-span query rather than a country query.
        /// </summary>
        bool matchesFromMapSpan;

        PropertyService()
        {

        }

        ~PropertyService()
        {
            if (ReferenceEquals(instance, this))
                instance = null;
        }

        public static void DisposeObject()
        {
            instance = null;
        }

        /// <summary>
        /// Setting or clearing the span does not fetch anything. The next GetPropertyMatches call
        /// uses it.
        /// </summary>
        public void SetMapSpan(MapSpan mapSpan)
        {
            this.mapSpan = mapSpan;
        }

        public void ClearMapSpan()
        {
            mapSpan = null;
        }

        public bool MatchesFromMapSpan()
        {
            return matchesFromMapSpan;
        }

        /// <summary>
        /// This method will pass all paramter base on the guest current state and pass all to
        /// GetPropertyMatches method which return the list of properties after the set the condition.
        /// </summary>
        /// <param name="isGuestUser">Pass true if you want to get the guest property.</param>
        /// <param name="forceRefresh">Pass true if you want to refresh the data.</param>
        /// <returns>Returns the list of properties.</returns>
        public async Task<List<PropertyModel>> GetPropertyMatches(bool isGuestUser, bool forceRefresh)
        {
            var list = new List<PropertyModel>();

            try
            {
                if (isGuestUser)
                {
                    list = await GetGuestPropertyMatches(forceRefresh);
                }
                else
                {
                    list = await GetPropertyMatches(forceRefresh);
                }

                //remove all deleted properties
                list?.RemoveAll(x => x.Deleted);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            // On any failure the caller gets an empty list, never null.
            return list ?? new List<PropertyModel>();
        }

        /// <summary>
        /// It will return the guest user property list.
        /// </summary>
        /// <param name="forceRefresh">Pass true if you want to refresh the data.</param>
        /// <returns>Returns the guest user property list.</returns>
        async Task<List<PropertyModel>> GetGuestPropertyMatches(bool forceRefresh)
        {
            try
            {
                // The guest list is refetched when forced, when nothing is held yet, or when the
                // span mode has flipped between set and cleared. Moving from one map span to
                // another does not refetch on its own.
                if (forceRefresh ||
                    guestPropertyMatches == null ||
                    matchesFromMapSpan != (mapSpan != null))
                {
                    guestPropertyMatches = await GetRemoteGuestProperties();

                    // Records which mode the held list came from, so the next call can tell
                    // whether it still fits.
                    matchesFromMapSpan = mapSpan != null;
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            // GetRemoteGuestProperties catches its own errors and returns an empty list, so a
            // failed fetch is held here like any other result until the next forced or
            // mode-changing call.
            return guestPropertyMatches;
        }

        /// <summary>
        /// It will return the all property list.
        /// </summary>
        /// <param name="forceRefresh">Pass true if you want to refresh the data.</param>
        /// <returns>Returns the all property list.</returns>
        async Task<List<PropertyModel>> GetPropertyMatches(bool forceRefresh)
        {
            var items = new List<PropertyModel>();

            try
            {
                if (mapSpan != null)
                {
                    items = await GetAll(mapSpan, forceRefresh);
                    matchesFromMapSpan = true;
                }
                else
                {
                    items = await GetAll(forceRefresh);
                    matchesFromMapSpan = false;
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items;
        }

        /// <summary>
        /// It will return the hidden property list.
        /// </summary>
        /// <returns>Returns the hidden property list.</returns>
        public async Task<List<PropertyModel>> GetHiddenProperties()
        {
            try
            {
                // A null answer becomes an empty list, so callers never get null.
                return await RemoteDataService.Instance.HttpGet<List<PropertyModel>>("api/Property/Excluded")
                    ?? new List<PropertyModel>();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return new List<PropertyModel>();
        }

        /// <summary>
        /// It will return a property according to UIR.
        /// </summary>
        /// <param name="uri">Whose are use to get the properties according to the UIR.</param>
        /// <returns>Returns requested property.</returns>
        public async Task<PropertyModel> GetProperty(string uri)
        {
            PropertyModel item = null;

            try
            {
                // The server turns the uri into a property ID. The lookup then goes through the
                // cache-first path below.
                var result = await RemoteDataService.Instance.HttpGet<int>($"api/Property?uri={WebUtility.UrlEncode(uri)}");

                item = await GetProperty(result);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        /// <summary>
        /// It will return a property according to property id.
        /// </summary>
        /// <param name="propertyID">Which are use to get the property total information.</param>
        /// <returns>Returns requested property.</returns>
        public async Task<PropertyModel> GetProperty(int propertyID)
        {
            PropertyModel item = null;

            try
            {
                //Get the cached data first
                item = await GetCachedData(propertyID);

                //if nothing found in the cache, get it from server and save it as well
                if (item == null)
                {
                    // ReloadData writes to the cache only when the returned item has an ID above
                    // zero.
                    item = await ReloadData(propertyID);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        /// <summary>
        /// It will return property from selected address.
        /// </summary>
        /// <param name="address">Selected address.</param>
        /// <returns>Returns requested selected address property.</returns>
        public async Task<PropertyModel> GetPropertyFromAddress(string address)
        {
            PropertyModel item = null;

            try
            {
                var properties = await GetCachedData();

                // Only the locally cached list is searched, so a property not loaded yet is not
                // found. Case is ignored on both sides.
                item = properties.FirstOrDefault(x => x.Address.ToLower() == address.ToLower());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        /// <summary>
        /// It will return property according to propertyGUID.
        /// </summary>
        /// <param name="propertyGUID">Use for get the property through property GUID.</param>
        /// <returns>Returns requested property.</returns>
        public async Task<PropertyModel> GetPropertyByGuid(Guid propertyGUID)
        {
            PropertyModel item = null;

            try
            {
                var result = await RemoteDataService.Instance.HttpGet<PropertyModel>($"api/Property/GetPropertyByGuid/{propertyGUID}");

                item = result;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        /// <summary>
        /// It will return whether app sharing is enabled for the agent.
        /// </summary>
        /// <param name="agentID">Use for get the sharing setting through agent ID.</param>
        /// <returns>Returns true if sharing is enabled.</returns>
        public async Task<bool> GetEnableTenantAppSharing(Guid agentID)
        {
            bool result = false;

            try
            {
                var response = await RemoteDataService.Instance.HttpGet<bool?>($"api/Property/{agentID}");

                // A null answer counts as sharing disabled.
                result = response.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return result;
        }

        /// <summary>
        /// It will update the hit count of the property.
        /// </summary>
        /// <param name="propertyID">Use to identify the selected property.</param>
        public void UpdatePropertyHitCount(int propertyID)
        {
            // This returns before the server call finishes. Failures are only logged and never
            // reach the caller.
            RemoteDataService.Instance.HttpPut($"api/Property/Hits/{propertyID}", "")
                .SafeFireAndForget(ex =>
                {
                    LoggerService.TrackError(ex);
                });
        }

        /// <summary>
        /// It will update the properties photo count.
        /// </summary>
        /// <param name="propertyID">Use to identify the selected property.</param>
        /// <param name="pictureCount">Use for get the picture count.</param>
        public void UpdatePropertyUserPhotoCount(int propertyID, int pictureCount)
        {
            RemoteDataService.Instance.HttpPut($"api/Property/UserPhotos/{propertyID}?count={pictureCount}", "")
                .SafeFireAndForget(ex =>
                {
                    LoggerService.TrackError(ex);
                });
        }

        /// <summary>
        /// It will Update the Inspections Available of the cached property.
        /// </summary>
        /// <param name="propertyID">Use to identify the selected property.</param>
        /// <param name="inspectionsAvailable">Pass int value for update the inspection Available.</param>
        /// <returns>There is no returns.</returns>
        public async Task UpdateInspectionsAvailable(int propertyID, int inspectionsAvailable)
        {
            try
            {
                var item = await GetCachedData(propertyID);

                if (item == null) { return; }

                //update model properties
                item.InspectionsAvailable = inspectionsAvailable;

                // Only the locally cached copy changes, and nothing is sent to the server. A
                // property that is not cached is left alone.
                await LocalDataService.Instance.Save(item.ID.ToString(), item);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// It will update or create new property.
        /// </summary>
        /// <param name="property">Which are use to create or update the property.</param>
        public async Task SaveAndUpdateProperty(PropertyModel property)
        {
            // IDs of zero or less are ignored. This matches SaveProperty, which is also where the
            // local key comes from.
            if (property == null || property.ID <= 0) { return; }

            try
            {
                var item = property;

                // Activity cleanup runs before the server update. Neutral (un-shortlisted) drops
                // only the Shortlisted entries, while Disliked drops every activity entry for the
                // property.
                switch (item.LikeState)
                {
                    case LikeState.Neutral:
                        await RemoveShortlistedPropertyActivityAsync(item);
                        break;

                    case LikeState.Disliked:
                        await RemoveAllPropertyActivityAsync(item);
                        break;

                    default:
                        break;
                }

                var body = Newtonsoft.Json.JsonConvert.SerializeObject(item);
                await RemoteDataService.Instance.HttpPut($"api/Property", body);

                // The local copy is written only after the PUT returns. If the PUT throws, the
                // server and the cache keep their old values, but the activity changes above are
                // already done.
                await SaveProperty(item);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        public async Task ResetPropertyMatchLastUpdatedDate()
        {
            try
            {
                // Backdating the timestamp makes the next expiry check reload, as long as
                // Globals.Epoch lies more than ten minutes in the past.
                await SaveLastUpdatedUTC(Globals.Epoch);

                // Dropping the held guest list forces the next guest request to go to the server.
                guestPropertyMatches = null;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// It will save the data base on the given ID.
        /// </summary>
        /// <param name="property">Which is use to save the property.</param>
        public async Task SaveProperty(PropertyModel property)
        {
            try
            {
                if (property == null || property.ID <= 0)  return;

                await LocalDataService.Instance.Save(property.ID.ToString(), property);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// It will save the property list to the given ID.
        /// </summary>
        /// <param name="properties">Which is use to save the property.</param>
        public async Task SaveProperties(List<PropertyModel> properties)
        {
            try
            {
                if (properties.IsEmpty()) { return; }

                foreach (var property in properties)
                {
                    // Saves run one after another. SaveProperty skips IDs of zero or less and logs
                    // its own errors, so one bad item does not stop the rest.
                    await SaveProperty(property);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// It will remove the given property.
        /// </summary>
        /// <param name="property">Which is use to remove the property.</param>
        public async Task RemoveProperty(PropertyModel property)
        {
            try
            {
                if (property == null || property.ID <= 0)  return;

                await LocalDataService.Instance.Remove<PropertyModel>(property.ID.ToString());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// It will remove the property list.
        /// </summary>
        /// <param name="properties">Which is use to remove the property.</param>
        public async Task RemoveProperties(List<PropertyModel> properties)
        {
            try
            {
                if (properties.IsEmpty()) { return; }

                var ids = properties.Select(x => x.ID.ToString()).ToList();

                await LocalDataService.Instance.Remove<PropertyModel>(ids);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns the activity log for the specified property.
        /// </summary>
        /// <param name="property">Property for which the activity to retrieve.</param>
        public async Task<List<PropertyActivityItemModel>> GetPropertyActivityAsync(PropertyModel property)
        {
            var propActivity = new List<PropertyActivityItemModel>();
            try
            {
                var items = await ActivityService.Instance.GetAll();
                // NewProperty entries are left out, and every other activity type for this
                // property is returned.
                propActivity = items.Where(x => x.PropertyID == property.ID && x.ActivityType != PropertyActivityItemType.NewProperty).ToList();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return propActivity;
        }

        /// <summary>
        /// It will share the property.
        /// </summary>
        /// <param name="property">Which are use for share the property.</param>
        public async Task ShareProperty(PropertyModel property)
        {
            try
            {
                if (property == null) return;

                var actionSheetReplies = new string[]
                {
                    "Link only" ,
                    "Link with image"
                };

                var response = await DialogService.DisplayActionSheet("Share option", actionSheetReplies);
                bool LinkOnlyClicked;

                // The replies must match the actionSheetReplies strings exactly. Dismissing the
                // sheet, or any other reply, ends without sharing.
                if (response == "Link only")
                {
                    LinkOnlyClicked = true;
                }
                else if (response == "Link with image")
                {
                    LinkOnlyClicked = false;
                }
                else return;

                var title = "Check this property out";
                var message = property.ToSharePropertyMessage();
                // Link only skips the download. A null or empty image, from a refused permission,
                // a placeholder or a failed download, still shares the message as text.
                byte[] imageData = LinkOnlyClicked ? null : await GetImageData(property);

                if (imageData.IsEmpty())
                {
                    await DependencyService.Get<IShare>().ShareText(title, message);
                }
                else
                {
                    await DependencyService.Get<IShare>().ShareImage(title, message, imageData);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Used to get the Image in byte array.
        /// </summary>
        /// <param name="property">Modal for which the image data will retrieve.</param>
        async Task<byte[]> GetImageData(PropertyModel property)
        {
            try
            {
                var imageURL = property.MainImageURL;
                // The placeholder name means there is no real photo to attach. The match is exact
                // and case-sensitive.
                if (imageURL.Equals("no_property_image.png"))
                {
                    return null;
                }

                // Storage permission is requested on iOS, and on other platforms whenever
                // DeviceInfoService.IsAndroid13 is false.
                if (DeviceInfoService.IsIOS || !DeviceInfoService.IsAndroid13)
                {
                    var asked = await CheckPermission(Permission.Storage);

                    if (asked != PermissionStatus.Granted)
                    {
                        await DialogService.DisplayAlert("Storage Access Failed", "Can only share message without property picture.", "OK");
                        return null;
                    }
                }

                return await GetImageData(imageURL);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Used to get the Image in byte array.
        /// </summary>
        /// <param name="imageURL">Image URL</param>
        async Task<byte[]> GetImageData(string imageURL)
        {
            try
            {
                HttpResponseMessage response;
                // GetAsync buffers the whole body by default, so the content can still be read
                // after the client is disposed.
                using (var client = new HttpClient())
                {
                    response = await client.GetAsync(imageURL);
                }

                // Only a 200 with content counts as an image. Any other status returns null, and
                // the share then falls back to text.
                if (response.StatusCode == HttpStatusCode.OK && response.Content != null)
                {
                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return null;
        }

        /// <summary>
        /// Check Permission
        /// </summary>
        /// <param name="permission">Pass the permission that need to be check.</param>
        /// <returns>Returns the permission status.</returns>
        async Task<PermissionStatus> CheckPermission(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                if (DeviceInfoService.IsAndroid)
                {
                    // The explanation dialog is shown only on Android, and only when the platform
                    // says a rationale is due. The request below runs either way.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission))
                    {
                        await DialogService.DisplayAlert("Need " + permission.ToString() + " Access",
                            Culture.ApplicationName + " requires access to your " + permission.ToString() + 
                            " to proceed.You can enable this permission in your settings",
                            "OK");
                    }
                }

                //Best practice to always check that the key exists
                var requestPermission = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                // If the result lacks this permission, the status from the first check is returned
                // unchanged.
                if (requestPermission.ContainsKey(permission))
                    status = requestPermission[permission];
            }

            return status;
        }

        /// <summary>
        /// User to remove the activity log for the specified property.
        /// </summary>
        /// <param name="property">Property for which the activity will remove.</param>
        async Task RemoveAllPropertyActivityAsync(PropertyModel property)
        {
            try
            {
                await ActivityService.Instance.Remove(property.ID);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Remove the shortlisted activity log for the specified property.
        /// </summary>
        /// <param name="property">Property for which the activity will be remove.</param>
        async Task RemoveShortlistedPropertyActivityAsync(PropertyModel property)
        {
            try
            {
                await ActivityService.Instance.Remove(property.ID, PropertyActivityItemType.Shortlisted);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Used to add the activity log for the specified property.
        /// </summary>
        /// <param name="property">Property for which the activity will added.</param>
        public async Task AddPropertyActivityItemAsync(PropertyModel property)
        {
            try
            {
                var items = await ActivityService.Instance.GetAll();
                // Only one Shortlisted entry is kept per property, so a repeat call adds nothing.
                var item = items.Any(x => x.PropertyID == property.ID && x.ActivityType == PropertyActivityItemType.Shortlisted);
                if (item) { return; }

                var model = new PropertyActivityItemModel
                {
                    StatusName = "Shortlisted",
                    PropertyID = property.ID,
                    PropDetail = property,
                    DateAddedUTC = DateTime.UtcNow,
                    ActivityType = PropertyActivityItemType.Shortlisted,
                    EmailBody = "",
                    EmailSubject = "",
                    StatusID = 0
                };

                await ActivityService.Instance.Create(model);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Used to get the property list according to the map span.
        /// </summary>
        /// <param name="mapSpan">Which are used to reload the data according the current location.</param>
        /// <param name="forceReload">Which is used for reload data.</param>
        /// <returns>Returns the list of property.</returns>
        async Task<List<PropertyModel>> GetAll(MapSpan mapSpan, bool forceReload = false)
        {
            var items = new List<PropertyModel>();

            try
            {
                //if forcing a reoload, or we have never loaded before
                bool reload = forceReload || !reloaded;

                // The cheapest checks run first: a forced reload, or no successful save yet on
                // this instance. Storage is read for the age and guest flag only when those checks
                // do not already decide.
                if (!reload)
                    reload = await CachedDataExpired();

                //or if the cached data are guest matches
                if (!reload)
                    reload = await IsGuestMatches();

                // A new map span alone does not trigger a reload. While the cache is fresh and not
                // marked as guest matches, the stored list is returned whatever span is set.
                if (reload)
                {
                    items = await ReloadData(mapSpan);
                }
                else
                {
                    items = await GetCachedData();
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items ?? new List<PropertyModel>();
        }

        /// <summary>
        /// Used to get the property list.
        /// </summary>
        /// <param name="forceReload">Which is used for reload data.</param>
        /// <returns>Returns the list of property.</returns>
        async Task<List<PropertyModel>> GetAll(bool forceReload = false)
        {
            var items = new List<PropertyModel>();

            try
            {
                //if forcing a reoload, or we have never loaded before
                bool reload = forceReload || !reloaded;

                if (!reload)
                    reload = await CachedDataExpired();

                //or if the cached data are guest matches
                if (!reload)
                    reload = await IsGuestMatches();

                if (reload)
                {
                    items = await ReloadData();
                }
                else
                {
                    items = await GetCachedData();
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items ?? new List<PropertyModel>();
        }

        /// <summary>
        /// Reload the property from the server.
        /// </summary>
        /// <param name="propertyID">Use for reset property id.</param>
        async Task<PropertyModel> ReloadData(int propertyID)
        {
            PropertyModel item = null;

            try
            {
                item = await RemoteDataService.Instance.HttpGet<PropertyModel>($"api/Property/{propertyID}");
                if (item?.ID > 0)
                {
                    await LocalDataService.Instance.Save(item.ID.ToString(), item);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        /// <summary>
        /// Reload the properties from the server.
        /// </summary>
        /// <returns>Returns the list of property.</returns>
        async Task<List<PropertyModel>> ReloadData()
        {
            var items = new List<PropertyModel>();

            try
            {
                var apiURL = $"api/Property?country={PreferencesService.Country}";
                items = await ReloadData(apiURL);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items ?? new List<PropertyModel>();
        }

        /// <summary>
        /// Reload the properties from the server.
        /// </summary>
        /// <param name="mapSpan">Whose are use for get the mapspan lat , long and radius.</param>
        /// <returns>Returns the list of property.</returns>
        async Task<List<PropertyModel>> ReloadData(MapSpan mapSpan)
        {
            var items = new List<PropertyModel>();

            try
            {

                // The query uses the span's center and its radius in meters. For example, a span
                // of 1.5 km radius sends radius=1500.
                var apiURL = FormattableString.Invariant($"api/Property?latitude={mapSpan.Center.Latitude}&longitude={mapSpan.Center.Longitude}&radius={mapSpan.Radius.Meters}");
                items = await ReloadData(apiURL);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items ?? new List<PropertyModel>();
        }

        /// <summary>
        /// Reload the properties from the server.
        /// </summary>
        /// <param name="apiURL">Api Url link.</param>
        /// <returns>Returns the list of property.</returns>
        async Task<List<PropertyModel>> ReloadData(string apiURL)
        {
            var items = new List<PropertyModel>();

            try
            {
                items = await RemoteDataService.Instance.HttpGet<List<PropertyModel>>(apiURL, true);
                // Lists saved here are always marked as not guest matches. The guest list is held
                // only in memory and never goes through Save.
                await Save(items, false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items ?? new List<PropertyModel>();
        }

        /// <summary>
        /// Return the guest use property.
        /// </summary>
        /// <returns>Returns the guest use property.</returns>
        async Task<List<PropertyModel>> GetRemoteGuestProperties()
        {
            var items = new List<PropertyModel>();

            try
            {
                var data = new PropertySearchData
                {
                    User = App.User
                };

                // Without a span, the request carries only the user and no coordinates.
                if (mapSpan != null)
                {
                    data.Latitude = mapSpan.Center.Latitude;
                    data.Longitude = mapSpan.Center.Longitude;
                    data.Radius = mapSpan.Radius.Meters;
                }

                items = await RemoteDataService.Instance.HttpPost<List<PropertyModel>>("api/Property/GetGuestProperties",
                    Newtonsoft.Json.JsonConvert.SerializeObject(data)) ??
                        new List<PropertyModel>();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items ?? new List<PropertyModel>();
        }

        /// <summary>
        /// It will save the data to the database.
        /// </summary>
        /// <param name="items">Which is used for save data.</param>
        /// <param name="isGuestMatches">Pass true if the user in Guest mode else false.</param>
        async Task Save(List<PropertyModel> items, bool isGuestMatches)
        {
            try
            {
                // Everything cached is cleared before the new list is written, so properties
                // missing from the latest server answer do not stay behind.
                await LocalDataService.Instance.RemoveAll<PropertyModel>();
                await LocalDataService.Instance.Save(items.ToSafeDictionary(x => x.ID.ToString()));
                await LocalDataService.Instance.Save(keyPropertyListIsGuestMatches, isGuestMatches);
                // The timestamp is written last, after the items and the guest flag are stored.
                await SaveLastUpdatedUTC(DateTimeOffset.UtcNow);

                // This is set only when every step above succeeded, because an exception skips it.
                // A failed save leaves the next GetAll forced to reload.
                reloaded = true;
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Save the last updated date in UTC.
        /// </summary>
        /// <param name="lastUpdatedUTC">Which is used to save.</param>
        /// <returns>There is no return.</returns>
        async Task SaveLastUpdatedUTC(DateTimeOffset lastUpdatedUTC)
        {
            try
            {
                await LocalDataService.Instance.Save(keyPropertyListLastUpdatedUTC, lastUpdatedUTC);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns all property from the cache.
        /// </summary>
        /// <returns>Returns all cached property.</returns>
        async Task<List<PropertyModel>> GetCachedData()
        {
            var items = new List<PropertyModel>();

            try
            {
                var propertyList = await LocalDataService.Instance.GetAll<PropertyModel>();
                items = propertyList ?? new List<PropertyModel>();
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return items ?? new List<PropertyModel>();
        }

        /// <summary>
        /// Return the property according to the property id.
        /// </summary>
        /// <param name="propertyID">ID which are used to get the property.</param>
        /// <returns>Returns selected property.</returns>
        async Task<PropertyModel> GetCachedData(int propertyID)
        {
            PropertyModel item = null;

            try
            {
                item = await LocalDataService.Instance.Get<PropertyModel>(propertyID.ToString());
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return item;
        }

        /// <summary>
        /// Check whether the cached data are older than ten minutes.
        /// </summary>
        /// <returns>Returns true if the cached data expired.</returns>
        async Task<bool> CachedDataExpired()
        {
            var datetime = await LocalDataService.Instance.Get<DateTimeOffset>(keyPropertyListLastUpdatedUTC);
            // The cached list is stale once its timestamp is more than ten minutes old. For
            // example, if it was saved at 12:00, a check at 12:09 reuses the cache and a check at
            // 12:11 reloads.
            return datetime < DateTimeOffset.UtcNow.AddMinutes(-10);
        }

        /// <summary>
        /// Check if the cached data are guest matches or not.
        /// </summary>
        /// <returns>Return true if guest matches else false.</returns>
        async Task<bool> IsGuestMatches() => (await CachedDataIsGuestMatches()).GetValueOrDefault();

        /// <summary>
        /// Check the cached data are not guest matches.
        /// </summary>
        /// <returns>Returns true if the cached data are not guest matches else false.</returns>
        async Task<bool> IsNotGuestMatches()
        {
            bool? isGuestMatches = await CachedDataIsGuestMatches();

            // A missing value reads as null here, so this is false both for a stored true and for
            // nothing stored. It is not the plain negation of IsGuestMatches, which also treats
            // null as false.
            return isGuestMatches == false;
        }

        /// <summary>
        /// Return the isguestmatches value from the database.
        /// </summary>
        /// <returns>Returns the stored guest matches value.</returns>
        async Task<bool?> CachedDataIsGuestMatches() =>
            await LocalDataService.Instance.Get<bool?>(keyPropertyListIsGuestMatches);

    }
}
