/*
 * Manages the user's share group. It loads the first group and its members from ShareGroupService,
 * lets members be removed after a confirmation, and opens an invite popup to add more. The popup's
 * AddedGroupMember event triggers a reload. IsShowingInviteGroupMember stays true while the popup
 * is up, so OnAppearingAsync does not reload in that time. When no members come back, the invite
 * popup opens automatically unless the load follows the user removing themself. A group name edit
 * is sent to the service only for a group that has a positive ID.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View;
using TorreLor.View.NewUser;
using TorreLor.View.Profile;
using TorreLor.ViewModel.NewUser;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Profile
{
    public class YourGroupPageViewModel : BaseNavigationPageViewModel
	{
        /// <summary>
        /// Set just before the invite popup is pushed, and cleared by the popup page's Disappearing
        /// handler.
        /// </summary>
        bool isShowingInviteGroupMember = false;
        public bool IsShowingInviteGroupMember
        {
            get { return isShowingInviteGroupMember; }
            set
            {
                isShowingInviteGroupMember = value;
                NotifyPropertyChanged("IsShowingInviteGroupMember");
            }
        }
        public YourGroupPageViewModel(BindableObject page) : base (page)
		{
            // Starts with a placeholder group named after the user and an empty member list, so
            // bindings have objects before LoadGroupData runs.
            try
            {
                IsBackVisible = true;
                GroupInformation = new ShareGroup();
                GroupInformation.GroupName = App.User.FirstName + "'s Group";
                GroupUsers = new ObservableCollection<ShareGroupUser>();
            }
            catch (Exception ex)
            {
                Logger.LogError("YourGroupPageViewModel", "YourGroupPageViewModel", ex);
            }
        }

        public async Task OnAppearingAsync()
        {
            if (!IsShowingInviteGroupMember)
            {
                await LoadGroupData();
            }
        }

        ShareGroup groupInformation;
        public ShareGroup GroupInformation
        {
            get { return groupInformation; }
            set
            {
                groupInformation = value;
                NotifyPropertyChanged("GroupInformation");
            }
        }

        bool isStartUpPath;
        public bool IsStartupPath
        {
            get { return isStartUpPath; }
            set
            {
                isStartUpPath = value;
                NotifyPropertyChanged("IsStartupPath");
            }
        }

        ObservableCollection<ShareGroupUser> groupUsers;
        public ObservableCollection<ShareGroupUser> GroupUsers
        {
            get { return groupUsers; }
            set
            {
                groupUsers = value;
                NotifyPropertyChanged("GroupUsers");
            }
        }

        /// <summary>
        /// Shows only the first group returned, with its members ordered by ID. A null or empty
        /// result keeps the current group and members. didRemoveThisUser suppresses the automatic
        /// invite when the member list is empty because the user has just left.
        /// </summary>
        async Task LoadGroupData(bool didRemoveThisUser = false)
        {
            try
            {
                IsStartupPath = ShareGroupService.Instance.IsStartUpPath;
                var results = await ShareGroupService.Instance.GetShareGroups();
                if (results?.Count > 0)
                {
                    GroupInformation = results[0].Group;
                    GroupUsers = new ObservableCollection<ShareGroupUser>(results[0].Users.OrderBy(q => q.ID));
                }

                if (GroupUsers?.Count == 0 && !didRemoveThisUser)
                {
                    AddNewGroupMemberCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("YourGroupPageViewModel", "LoadGroupData", ex);
            }
        }

        Command<ShareGroupUser> removeMemberCommand = null;
        public Command<ShareGroupUser> RemoveMemberCommand
        {
            get { return removeMemberCommand ?? (removeMemberCommand = new Command<ShareGroupUser>(ExecuteRemoveMemberCommand)); }
        }

        /// <summary>
        /// Nothing happens for a null member or a cancelled confirmation. The member is flagged
        /// Removed and the service cache is marked for refresh before the update is sent. The row
        /// leaves the local list only if the service reports success.
        /// </summary>
        async void ExecuteRemoveMemberCommand(ShareGroupUser groupMember)
        {
            bool isThisUser = false;
            try
            {
                if (groupMember != null)
                {
                    var result = await DialogService.DisplayConfirm("Remove Group User", "Are you sure you want to remove " + groupMember.FullName + " from the group.", "OK", "Cancel");

                    if (!result)
                    {
                        return;
                    }

                    isThisUser = groupMember.UserID == App.User.UserID;
                    groupMember.Removed = true;

                    ShareGroupService.Instance.SetCacheRefresh(true);

                    var resultGroupUser = await ShareGroupService.Instance.UpdateGroupUser(groupMember);
                    if (resultGroupUser)
                    {
                        GroupUsers.Remove(groupMember);
                    }

                    // Once the list is empty, the group reverts to a fresh placeholder and is
                    // reloaded. Passing isThisUser stops the invite popup from opening after the
                    // user removed themself.
                    if (GroupUsers?.Count == 0)
                    {
                        GroupInformation = new ShareGroup();
                        GroupInformation.GroupName = App.User.FirstName + "'s Group";
                        await LoadGroupData(isThisUser);
                    }

                    // A user who removed themself is sent back to the root page, unless the
                    // service is on its start-up path.
                    if (isThisUser && !ShareGroupService.Instance.IsStartUpPath)
                    {
                        await NavigationService.NavigateToRoot();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("YourGroupPageViewModel", "ExecuteRemoveMemberCommand", ex);
            }
        }

        Command addNewGroupMemberCommand = null;
        public Command AddNewGroupMemberCommand
        {
            get { return addNewGroupMemberCommand ?? (addNewGroupMemberCommand = new Command(ExecuteAddNewGroupMemberCommand)); }
        }

        /// <summary>
        /// Refuses to open the invite popup when there is no group name. The popup gets its own
        /// view model, given the current group object, and that view model's AddedGroupMember event
        /// is wired to reload this page's data.
        /// </summary>
        async void ExecuteAddNewGroupMemberCommand()
        {
            try
            {
                if (string.IsNullOrEmpty(GroupInformation?.GroupName))
                {
                    await DialogService.DisplayAlert("Invite Group Member", "Please Enter a Group Name.", "Ok");
                    return;
                }

                var inviteMemberPage = new InviteGroupMemberPage();
                var inviteViewModel = new InviteGroupMemberPageViewModel(inviteMemberPage);
                inviteMemberPage.BindingContext = inviteViewModel;
                inviteViewModel.AddedGroupMember += inviteViewModel_AddedGroupMember;
                inviteMemberPage.Disappearing += ((o, e) => {
                    IsShowingInviteGroupMember = false;
                });

                inviteViewModel.Group = GroupInformation;

                // Raised before PushAsync, so an appearing event during the push already sees the
                // popup as showing.
                IsShowingInviteGroupMember = true;
                await PopupNavigation.Instance.PushAsync(inviteMemberPage, true);
            }
            catch (Exception ex)
            {
                Logger.LogError("YourGroupPageViewModel", "ExecuteAddNewGroupMemberCommand", ex);
            }
        }

        /// <summary>
        /// Reloads only when the invite view model ends up holding an invited user. The sender must
        /// be that view model type for the cast to succeed.
        /// </summary>
        async void inviteViewModel_AddedGroupMember(object sender, EventArgs e)
        {
            if ((((InviteGroupMemberPageViewModel)sender)?.InviteGroupUser) != null)
            {
                await LoadGroupData();
            }
        }

        public async Task UpdateGroupName()
        {
            try
            {
                // A group without a positive ID is not sent to the service.
                if (GroupInformation.ID > 0)
                {
                    await ShareGroupService.Instance.UpdateGroup(GroupInformation);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("YourGroupPageViewModel", "UpdateGroupName", ex);
            }
        }

        Command nextCommand = null;
        public Command NextCommand
        {
            get { return nextCommand ?? (nextCommand = new Command(ExecuteNextCommand)); }
        }

        async void ExecuteNextCommand()
        {
            try
            {
                await NavigationService.NavigateTo(new NewUserMoveInStatusPage(), true);
            }
            catch (Exception ex)
            {
                Logger.LogError("YourGroupPageViewModel", "ExecuteNextCommand", ex);
            }
        }


        bool isRefreshing;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                NotifyPropertyChanged("IsRefreshing");
            }
        }

        Command refreshCommand = null;
        public Command RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new Command(ExecuteRefreshCommand));
            }
        }

        /// <summary>
        /// IsRefreshing is cleared in the continuation once the load finishes. LoadGroupData
        /// catches its own exceptions, so the load task normally completes and the flag is reset.
        /// </summary>
        async void ExecuteRefreshCommand()
        {
            IsRefreshing = true;
            await LoadGroupData(false).ContinueWith(o =>
            {
                return IsRefreshing = false;
            });
        }
	}
}
