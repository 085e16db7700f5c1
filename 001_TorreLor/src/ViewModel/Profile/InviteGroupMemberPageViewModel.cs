/*
 * Drives a popup for inviting someone to a share group by mobile number, either typed in or picked
 * from the device contacts. SendInviteCommand checks the number with the server, creates the group
 * first when it has no ID yet, creates the group user, texts the invite and closes the popup, and
 * reports server errors through ErrorMessage. Commands are built lazily on first read.
 * CanExecuteSendInviteCommand both blocks re-entry and disables the send button while a send runs.
 * Listeners learn of each attempt through AddedGroupMember.
 */
using System;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Profile;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using PhoneNumbers;
using System.Linq;

namespace TorreLor.ViewModel.Profile
{
    public class InviteGroupMemberPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Raised after CreateGroupUser returns any non-null response, whether it succeeded or
        /// carried an error.
        /// </summary>
        public event EventHandler AddedGroupMember;

        private string selectedCountry;
        public string SelectedCountry
        {
            get => this.selectedCountry;
            set
            {
                if (this.selectedCountry != value)
                {
                    this.selectedCountry = value;
                    this.NotifyPropertyChanged(nameof(SelectedCountry));
                }
            }
        }

        private bool hasContactPermissions;
        public bool HasContactPermissions
        {
            get => this.hasContactPermissions;
            set
            {
                this.hasContactPermissions = value;
                this.NotifyPropertyChanged(nameof(HasContactPermissions));
            }
        }
        
        private string contactName;

        public string ContactName
        {
            get => this.contactName;
            set
            {
                this.contactName = value;
                this.NotifyPropertyChanged(nameof(ContactName));
                // For a null name the lifted comparison null > 0 is false, so the name row hides.
                this.ShowContactName = this.contactName?.Length > 0;
            }
        }

        private bool showContactName;
        public bool ShowContactName
        {
            get => this.showContactName;
            set
            {
                this.showContactName = value;
                this.NotifyPropertyChanged(nameof(ShowContactName));
            }
        }

        private bool showError;
        public bool ShowError
        {
            get => this.showError;
            set
            {
                this.showError = value;
                this.NotifyPropertyChanged(nameof(ShowError));
            }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get => this.errorMessage;
            set
            {
                this.errorMessage = value;
                this.NotifyPropertyChanged(nameof(ErrorMessage));
                // Setting an empty string is how the error label is hidden.
                this.ShowError = this.errorMessage.Length > 0;
            }
        }



        public ShareGroup Group { get; set; }
        public ShareGroupUser InviteGroupUser { get; set; }

        Command closePopupCommand;
        Command sendInviteCommand;
        Command selectDeviceContact;

        bool canExecuteSendInviteCommand = true;

        public InviteGroupMemberPageViewModel(BindableObject page) : base(page)
        {
            // Gives the mobile entry a target object before any contact is picked.
            InviteGroupUser = new ShareGroupUser();
        }


        async void CheckContactPermissionStatus()
        {
            try
            {
                // Passes false where ExecuteSelectDeviceContact passes true. Only a granted status
                // changes anything, and this method never sets the flag back to false.
                var status = await App.CheckPermission(Permission.Contacts, false);
                if (status == PermissionStatus.Granted)
                {
                    HasContactPermissions = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// For "GB" and "United Kingdom" this builds the flag emoji followed by "United Kingdom
        /// (+44)", using libphonenumber's calling code for that region.
        /// </summary>
        public string CountryNameAndDetails(string regionCode, string englishName)
        {
            var flag = ISORegionNameToFlagEmoji(regionCode);

            var numUtil = PhoneNumberUtil.GetInstance();
            var code = numUtil.GetCountryCodeForRegion(regionCode);

            var output = flag + " " + englishName + " (+" + code + ")";

            return output;
        }

        /// <summary>
        /// Adds 127397 to each character, which moves 'A'–'Z' (65–90) onto the Unicode regional
        /// indicator letters U+1F1E6–U+1F1FF. A pair of these renders as a flag, so 'G' (71)
        /// becomes U+1F1EC and 'B' (66) becomes U+1F1E7. Lowercase input lands outside that block.
        /// </summary>
        public string ISORegionNameToFlagEmoji(string regionCode) => String.Concat(regionCode.Select(c => Char.ConvertFromUtf32(c + 127397)));

        void InvokeAddGroupMember()
        {
            AddedGroupMember.Invoke(this, EventArgs.Empty);
        }

        public Command ClosePopupCommand
        {
            get { return closePopupCommand ?? (closePopupCommand = new Command(ExecuteClosePopupCommand)); }
        }

        async void ExecuteClosePopupCommand()
        {
            try
            {
                // Any exception from closing is swallowed.
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch { }
        }

        public bool CanExecuteSendInviteCommand
        {
            get { return canExecuteSendInviteCommand; }
            set
            {
                canExecuteSendInviteCommand = value;
                this.NotifyPropertyChanged(nameof(CanExecuteSendInviteCommand));
                // Re-queries the command so bound buttons enable or disable with the flag.
                this.SendInviteCommand.ChangeCanExecute();
            }
        }

        public Command SendInviteCommand
        {
            get { return sendInviteCommand ?? (sendInviteCommand = new Command(ExecuteSendInviteCommand, () => CanExecuteSendInviteCommand)); }
        }

        async void ExecuteSendInviteCommand()
        {
            // Repeats the CanExecute check so a second call during a send returns at once.
            if (!CanExecuteSendInviteCommand)
                return;

            // Cleared up front so that a failed attempt which sets no message, such as a caught
            // exception, leaves no stale error.
            this.ErrorMessage = "";

            // Every exit below, including the early returns, passes through the finally that sets
            // this back to true.
            CanExecuteSendInviteCommand = false;
            try
            {
                // On success, CanSendInvite also replaces InviteGroupUser with the server's
                // version.
                var valid = await CanSendInvite();
                if (!valid)
                    return;

                // With no Group, nothing is sent and no error is shown.
                if (this.Group != null)
                {
                    if (this.Group.ID <= 0)
                    {
                        //Create a new group if it doesnt exist
                        var newGroup = await ShareGroupService.Instance.CreateGroup(this.Group);
                        if (newGroup != null && newGroup.ID > 0)
                        {
                            this.Group = newGroup;
                            // A GroupID already set on the invitee is kept; only zero is filled in
                            // from the new group.
                            if (this.InviteGroupUser.GroupID == 0)
                                this.InviteGroupUser.GroupID = newGroup.ID;

                            // These placeholders are set only on the path that creates the group.
                            this.InviteGroupUser.FirstName = "NA";
                            this.InviteGroupUser.LastName = "NA";
                            this.InviteGroupUser.Email = "NA";
                        }
                    }
                    else
                        this.InviteGroupUser.GroupID = this.Group.ID;

                    // Still zero when group creation returned null or no ID, in which case the
                    // send stops here without a message.
                    if (this.InviteGroupUser.GroupID > 0)
                    {
                        //Create Group User
                        var returnUser = await ShareGroupService.Instance.CreateGroupUser(this.InviteGroupUser);
                        if (returnUser != null)
                        {
                            if (returnUser.Success)
                            {
                                // Runs before InviteGroupUser is replaced, so the SMS goes to the
                                // number that was entered; the sender name is built from App.User.
                                await ShareGroupService.Instance.SendInviteSMS(this.InviteGroupUser.Mobile, App.User.FirstName + " " + App.User.LastName, this.Group.GroupName);
                                this.InviteGroupUser = returnUser.ReturnValue;
                                this.ErrorMessage = "";
                                if (PopupNavigation.Instance.PopupStack.Count > 0)
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                            }
                            else
                            {
                                this.ErrorMessage = returnUser.ErrorMessage;
                            }
                            InvokeAddGroupMember();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only; ErrorMessage stays empty, so the user sees no reason.
                Logger.LogError("InviteGroupMemberPageViewModel", "ExecuteSendInviteCommand", ex);
            }
            finally
            {
                CanExecuteSendInviteCommand = true;

            }
        }


        async Task<bool> CanSendInvite()
        {
            try
            {
                // A null InviteGroupUser, a null Mobile and an empty Mobile all give the same
                // message.
                if (this.InviteGroupUser?.Mobile == null || this.InviteGroupUser.Mobile.Length <= 0)
                {
                    this.ErrorMessage = "Please enter a valid Mobile.";
                    return false;
                }
                else
                {
                    // The server decides whether the number can be invited, and its ReturnValue
                    // becomes the invitee used for the rest of the send.
                    var response = await ShareGroupService.Instance.CanCreateUser(this.InviteGroupUser);
                    if (response.Success)
                    {
                        this.InviteGroupUser = response.ReturnValue;
                        this.ErrorMessage = "";
                    }
                    else
                    {
                        this.ErrorMessage = response.ErrorMessage;
                        return false;
                    }

                    return true;
                }
            }
            catch
            {

            }

            // Reached only when an exception was swallowed, so the send stops with no message.
            return false;
        }

        public Command SelectDeviceContact
        {
            get { return selectDeviceContact ?? (selectDeviceContact = new Command(ExecuteSelectDeviceContact)); }
        }

        private async void ExecuteSelectDeviceContact()
        {
            try
            {
                var status = await App.CheckPermission(Permission.Contacts, true);
                if (status == PermissionStatus.Granted)
                {
                    var contactPickerPage = new ContactPickerPage();
                    // A fresh picker is built on each tap, so each subscription belongs to its own
                    // page instance.
                    contactPickerPage.SelectedContact += ContactPicker_SelectedContact;
                    await PopupNavigation.Instance.PushAsync(contactPickerPage, true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InviteGroupMemberPageViewModel", "ExecuteSelectDeviceContact", ex);
            }
        }

        void ContactPicker_SelectedContact(object sender, EventArgs e)
        {
            try
            {
                // The event's sender is a ContactLists entry, not the picker page; any other
                // sender is ignored.
                if (sender is ContactLists selectContact)
                {
                    this.InviteGroupUser.Mobile = selectContact.ContactNumber;
                    this.ContactName = selectContact.DisplayName;
                    // Mobile lives on the nested model, so the whole InviteGroupUser property is
                    // re-announced for bindings to pick up the number.
                    this.NotifyPropertyChanged(nameof(InviteGroupUser));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InviteGroupMemberPageViewModel", "ContactPicker_SelectedContact", ex);
            }
        }
    }
}
