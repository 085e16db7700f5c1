/*
 * Drives the popup where a user answers share-group invitations, and it always works on the first
 * invite in the list it was given. OnAppearingAsync picks that invite and loads its group for
 * display. The accept and decline commands mark the invite, send it through
 * ShareGroupService.UpdateGroupUser and, when that reports success, close the top popup.
 * CurrentInvite is shared state that OnAppearingAsync must fill before either command runs.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorreLor.ViewModel.Profile
{
    public class AcceptInvitePageViewModel : BaseNavigationPageViewModel
    {
        #region Public Property
        /// <summary>
        /// Invites handed in by the constructor; only element 0 is ever shown.
        /// </summary>
        public List<ShareGroupUser> InviteRequests { get; set; }
        public ShareGroupUser CurrentInvite { get; set; }
        public ShareGroup CurrentInviteGroup { get; set; }
        #endregion

        #region Command
        public ICommand AcceptInviteCommand { get; }
        public ICommand DeclineInviteCommand { get; }
        #endregion

        #region Constructor
        public AcceptInvitePageViewModel(BindableObject page, List<ShareGroupUser> invites) : base(page)
        {
            InviteRequests = invites;
            AcceptInviteCommand = new MvvmHelpers.Commands.AsyncCommand(ExecuteAcceptInviteCommand);
            DeclineInviteCommand = new MvvmHelpers.Commands.AsyncCommand(ExecuteDeclineInviteCommand);
        }
        #endregion

        #region Action Method
        private async Task ExecuteAcceptInviteCommand()
        {
            try
            {
                // Reloads App.User first so the ID, name and email copied below are current; if
                // the user is invalid, the accept stops with nothing sent.
                await UserService.Instance.ReloadUser();
                if (App.User.IsInvalid())
                {
                    return;
                }
                // A missing user ID (Guid.Empty) is filled from the signed-in user; an ID that is
                // already set is kept.
                if (CurrentInvite.UserID == Guid.Empty)
                {
                    CurrentInvite.UserID = App.User.UserID;
                }

                CurrentInvite.FirstName = App.User.FirstName;
                CurrentInvite.LastName = App.User.LastName;
                CurrentInvite.Email = App.User.Email;

                CurrentInvite.Accepted = true;
                CurrentInvite.Removed = false;
                // A false result leaves the popup open and skips the cache refresh flag.
                bool result = await ShareGroupService.Instance.UpdateGroupUser(CurrentInvite);

                if (!result)
                {
                    return;
                }
                // Marks the share-group cache for refresh only after the server has accepted the
                // change.
                ShareGroupService.Instance.SetCacheRefresh(true);
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    // Popping is marshalled to the main thread and only attempted when a popup is
                    // open, so with no popup shown nothing is closed.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    });
                }
            }
            catch (Exception e)
            {
                // Any failure, including one in ReloadUser or UpdateGroupUser, is only logged, and
                // the popup stays open.
                LoggerService.TrackError(e);
            }
        }

        private async Task ExecuteDeclineInviteCommand()
        {
            try
            {
                CurrentInvite.Accepted = false;
                CurrentInvite.Removed = true;
                // Unlike accept, the cache flag is set to false before the update and whatever its
                // result.
                ShareGroupService.Instance.SetCacheRefresh(false);
                bool result = await ShareGroupService.Instance.UpdateGroupUser(CurrentInvite);

                if (result)
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        });
                    }
                }
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }
        #endregion

        #region Normal Method
        public async Task OnAppearingAsync()
        {
            try
            {
                // With no invites, CurrentInvite and CurrentInviteGroup keep their previous
                // values, which are null on first appearance.
                if (InviteRequests.IsEmpty())
                {
                    return;
                }
                CurrentInvite = InviteRequests[0];
                // Notifies CurrentInvite before the group fetch so the invite can show while
                // GetGroup is still awaited.
                NotifyPropertyChanged(nameof(CurrentInvite));
                CurrentInviteGroup = await ShareGroupService.Instance.GetGroup(CurrentInvite.GroupID);
                NotifyPropertyChanged(nameof(CurrentInviteGroup));
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }

        }
        #endregion
    }
}
