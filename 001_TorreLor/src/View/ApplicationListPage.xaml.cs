/*
 * Shows the user's applications in a Xamarin.Forms page bound to a view model it creates, and
 * reloads the list each time the page appears. Selecting an item opens a detail page. A swipe
 * action withdraws an application after status checks and a confirmation. A button saves the
 * stored PDF copy of the application into a temp folder and hands it to a platform file service to
 * open. Two view-model flags, IsNavigating and IsLoadingPdf, stop repeated taps from starting
 * overlapping navigation or downloads, and every withdrawal path ends by refetching the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TorreLor.CustomRenderers;
using TorreLor.DependencyServices;
using TorreLor.Extensions;
using TorreLor.Helpers.Permissions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.Applications;
using TorreLor.ViewModel.Applications;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    public partial class ApplicationListPage : ContentPage
    {
        private readonly ApplicationListPageViewModel vm = null;

        public ApplicationListPage()
        {
            // The view model receives this page, and the binding context is set before
            // InitializeComponent so the XAML bindings already have their source when they are
            // built.
            this.BindingContext = vm = new ApplicationListPageViewModel(this);
            InitializeComponent();
        }


        /// <summary>
        /// Runs on every appearance, including the return from a detail page, so the list is
        /// repopulated each time.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await vm.PopulateApplicationList();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the back button cannot leave
            // this page.
            return true;
        }


        private async void ApplicationListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selections made while a navigation is in progress; the finally block clears
            // the flag on every exit, including the early returns.
            if (vm.IsNavigating)
                return;

            vm.IsNavigating = true;
            try
            {
                if(e.CurrentSelection == null)
                    return;

                var item = (ApplicationData)e.CurrentSelection.FirstOrDefault();
                if(item == null)
                    return;

                // Clears the change marker before the detail page opens, so edits made there
                // register as new changes.
                if(item.AppDetail.HasChanged)
                    item.AppDetail.HasChanged = false; //Reset the changed detection

                // The callback lets the detail page trigger the same list refresh that the swipe
                // withdrawal uses.
                await NavigationService.NavigateTo(new ApplicationPage(item, async () => await OnApplicationWithdrawn()), true);

                //Reset selection
                Xamarin.Forms.CollectionView view = sender as CollectionView;
                // Clearing the selection lets the same item be tapped again; any selection event
                // this raises carries no item and exits at the null checks.
                if (view != null)
                    view.SelectedItem = null;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationListPage), "ApplicationListView_ItemSelected", ex);
            }
            finally
            {
                vm.IsNavigating = false;
            }
        }

        private async Task OnApplicationWithdrawn()
        {
            await vm.GetApplications(false);
        }

        private async void ApplicationListViewSwipeItem_OnWithdraw(object sender, EventArgs e)
        {
            try
            {
                var view = (SwipeItem)sender;
                if (view == null)
                    return;

                var appData = (ApplicationData)view.CommandParameter;
                if(appData == null)
                    return;

                // Withdrawal continues only when the status is current or the external status is
                // Approved. Otherwise the message depends on the external status, so a Declined
                // application gets the "unsuccessful" text.
                if (!appData.AppDetail.IsCurrentStatus && appData.AppDetail.ExternalStatus != ApplicationExternalStatus.Approved)
                {
                    String msg;
                    switch (appData.AppDetail.ExternalStatus)
                    {
                        case ApplicationExternalStatus.Accepted:
                            msg = "You cannot withdraw a paid application";
                            break;
                        case ApplicationExternalStatus.Withdrawn:
                            msg = "You cannot withdraw an already withdrawn application";
                            break;
                        case ApplicationExternalStatus.Declined:
                            msg = "You cannot withdraw an unsuccessful application";
                            break;
                        default:
                            msg = "You cannot withdraw an inactive application";
                            break;
                    }

                    await DisplayAlert("Cannot withdraw", msg, "OK");
                    return;
                }

                // The two-button DisplayAlert returns true only when the user picks "Yes".
                var confirm = await DisplayAlert("Please confirm", "Are you sure you wish to withdraw your application?", "Yes", "No");
                if (confirm)
                {
                    // User has chosen to withdraw the application
                    if ((appData == null))
                        DialogService.ShowToast("Sorry we couldn't withdraw your application. Please try again", 5000, null, ToastPosition.Bottom);
                    else
                    {
                        // The withdrawal is awaited before the refetch, so the reloaded list
                        // includes the new status.
                        await App.ApplicationService.WithdrawApplication(appData);
                        await OnApplicationWithdrawn();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationListPage), "ApplicationListViewMenu_OnWithdraw", ex);
            }
        }

        private async void BtnViewApp_Clicked(object sender, EventArgs e)
        {
            // Drops taps while a PDF is loading; the flag is reset in finally, even when
            // permission is refused and the method returns early.
            if(vm.IsLoadingPdf)
                return;

            vm.IsLoadingPdf = true;

            try
            {
                //app is going to read from storage, check phone storage permissions
                PermissionStatus status = await PermissionChecker.CheckRequestPermissions(new List<Permission> { Permission.Storage });
                if (status != PermissionStatus.Granted)
                    return;


                // Hardcode Tenancy Application PDF is 1101 in UAD (FileType is 11)
                // if that changes, need to change here too. Please do give consideration to this
                var appInside = (ApplicationData) ((VisualElement) sender).BindingContext;
                var fileType = 11;
                var formType = 1101;
                var appID = appInside.AppDetail.ID;
                // The type/form pair and the application ID resolve a file ID, which is then used
                // to fetch the file content.
                var fileID = await App.UserAppDetailService.GetUserFileID(fileType, formType, appID);
                var objfile = await App.UserAppDetailService.GetApplicationFile(fileID);

                if (objfile != null)
                {
                    // A record with no bytes produces neither a file nor a message; only a missing
                    // record gets the alert.
                    if (objfile.FileByteArray != null)
                    {
                        string path = DependencyService.Get<IFileService>().GetDevicePath(System.IO.Path.Combine("TenantApp", "Temp"));
                        if (!System.IO.Directory.Exists(path))
                        {
                            System.IO.Directory.CreateDirectory(path);
                        }
                        // WriteAllBytes overwrites any earlier copy, so each viewing reuses the
                        // same file name.
                        System.IO.File.WriteAllBytes(System.IO.Path.Combine(path, "Application.pdf"), objfile.FileByteArray);
                        string fileName = System.IO.Path.Combine("TenantApp", "Temp", "Application.pdf");

                        // The file service gets the path relative to TenantApp rather than the
                        // full device path used for writing.
                        DependencyService.Get<IFileService>().OpenDoc(fileName);
                    }
                }
                else
                {
                    await DisplayAlert("Sorry", "This copy of tenancy application form is not available.", "OK");
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(ApplicationListPage), nameof(BtnViewApp_Clicked), ex);
            }
            finally
            {
                vm.IsLoadingPdf = false;
            }
        }
    }
}
