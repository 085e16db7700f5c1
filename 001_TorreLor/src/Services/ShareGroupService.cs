/*
 * A single lazily created instance sends share-group requests to the server through
 * RemoteDataService and shows pending invites in a popup. Each request method serializes its
 * argument to JSON or builds a URL, awaits the call, and logs any exception through LoggerService,
 * so a failure comes back to the caller as null or false instead of being thrown. The public flags
 * are state that other code sets and reads. IsGroupEnabled is read from settings once, when the
 * instance is created.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.View.Profile;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorreLor.Services
{
    public class ShareGroupService
    {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        static ShareGroupService instance;

        /// <summary>
        /// Settable by callers; SetCacheRefresh changes this flag and ForceInspectionCacheRefresh
        /// together.
        /// </summary>
        public bool ForceActivityCacheRefresh { get; set; }
        public bool ForceInspectionCacheRefresh { get; set; }
        public bool IsStartUpPath { get; set; }
        /// <summary>
        /// Starts as true, so CheckInvites queries the server until a caller sets this to false.
        /// </summary>
        public bool ShouldCheckInvites { get; set; } = true;
        /// <summary>
        /// Has no setter, so it keeps the value computed in the constructor for the life of the
        /// instance.
        /// </summary>
        public bool IsGroupEnabled { get; }
        public static ShareGroupService Instance
        {
            // The first read creates the instance and later reads return the same object.
            get { return instance ?? (instance = new ShareGroupService()); }
        }

        private ShareGroupService()
        {
            // Settings are read only here, so a later change to the setting has no effect on this
            // instance.
            IsGroupEnabled = GetIsGroupEnabled();
        }

        ~ShareGroupService()
        {
            // Clears the static reference to the instance.
            instance = null;
        }

        private bool GetIsGroupEnabled()
        {
            var result = false;
            try
            {
                // Runs the asynchronous settings call on the thread pool and blocks the
                // constructor until it finishes.
                result = Task.Run(App.SettingService.GetIsShareGroupsEnabled).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // A settings failure is logged and leaves groups disabled, because result keeps
                // its starting value of false.
                LoggerService.TrackError(ex);
            }
            return result;
        }
        /// <summary>
        /// Sets both cache-refresh flags to the same value in a single call.
        /// </summary>
        public void SetCacheRefresh(bool value)
        {
            ForceInspectionCacheRefresh = value;
            ForceActivityCacheRefresh = value;
        }

        public async Task<AddGroupUserResponse> CanCreateUser(ShareGroupUser user)
        {
            // Stays null if serialization or the POST throws.
            AddGroupUserResponse result = null;
            try
            {
                var body = JsonConvert.SerializeObject(user);
                result = await RemoteDataService.Instance.HttpPost<AddGroupUserResponse>("api/ShareGroup/CanCreateUser", body);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return result;
        }

        public async Task<ShareGroup> CreateGroup(ShareGroup shareGroup)
        {
            ShareGroup result = null;
            try
            {
                var body = JsonConvert.SerializeObject(shareGroup);
                result = await RemoteDataService.Instance.HttpPost<ShareGroup>("api/ShareGroup/CreateGroup", body);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return result;
        }

        public async Task<AddGroupUserResponse> CreateGroupUser(ShareGroupUser user)
        {
            AddGroupUserResponse result = null;
            try
            {
                var body = JsonConvert.SerializeObject(user);
                result = await RemoteDataService.Instance.HttpPost<AddGroupUserResponse>("api/ShareGroup/CreateUser", body);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return result;
        }

        public async Task<bool> UpdateGroupUser(ShareGroupUser user)
        {
            // Stays false if the call throws, so false can mean a rejected update or a failed
            // request.
            bool result = false;
            try
            {
                var body = JsonConvert.SerializeObject(user);
                result = await RemoteDataService.Instance.HttpPost<bool>("api/ShareGroup/UpdateUser", body);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return result;
        }

        public async Task<bool> UpdateGroup(ShareGroup group)
        {
            bool result = false;
            try
            {
                var body = JsonConvert.SerializeObject(group);
                result = await RemoteDataService.Instance.HttpPost<bool>("api/ShareGroup/UpdateGroup", body);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return result;
        }


        public async Task<List<ShareGroupUsers>> GetShareGroups()
        {
            List<ShareGroupUsers> users = null;
            try
            {
                // The response is deserialized directly into a list; on an exception the method
                // returns null.
                users = await RemoteDataService.Instance.HttpGet<List<ShareGroupUsers>>("api/ShareGroup/GetShareGroups", false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return users;
        }

        /// <summary>
        /// Private; CheckInvites uses it, and on an exception it returns null.
        /// </summary>
        async Task<List<ShareGroupUser>> GetInvites()
        {
            List<ShareGroupUser> invites = null;
            try
            {
                invites = await RemoteDataService.Instance.HttpGet<List<ShareGroupUser>>("api/ShareGroup/GetInvites", false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return invites;
        }

        public async Task<ShareGroup> GetGroup(int id)
        {
            ShareGroup returnGroup = null;
            try
            {
                returnGroup = await RemoteDataService.Instance.HttpGet<ShareGroup>($"api/ShareGroup/GetGroup/{id}", false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return returnGroup;
        }

        public async Task<bool> SendInviteSMS(string mobile, string invitedBy, string groupName)
        {
            bool returnValue = false;
            try
            {
                // Each argument is null-coalesced to an empty string and then escaped, so a value
                // such as "A & B" is sent as "A%20%26%20B" and cannot break the query string.
                returnValue = await RemoteDataService.Instance.HttpGet<bool>($"api/ShareGroup/SendInviteSMS?mobile={Uri.EscapeDataString(mobile ?? string.Empty)}&invitedBy={Uri.EscapeDataString(invitedBy ?? string.Empty)}&groupName={Uri.EscapeDataString(groupName ?? string.Empty)}", false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            return returnValue;
        }
        public async Task CheckInvites()
        {
            try
            {
                // When the flag is false, the method returns without making any server call.
                if (!ShouldCheckInvites)
                {
                    return;
                }
                var invites = await GetInvites();
                // When there are no invites, the method ends without showing a popup.
                if (invites.IsEmpty())
                {
                    return;
                }
                // The invite list is passed to the popup page, which is pushed with animation.
                await PopupNavigation.Instance.PushAsync(new AcceptInvitePage(invites), true);
            }
            catch (Exception ex)
            {
                // Errors from both the fetch and the popup push are logged here and are not passed
                // to the caller.
                LoggerService.TrackError(ex);
            }
        }
    }
}
