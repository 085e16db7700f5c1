/*
 * Shows the stored photos of one property in a tappable grid and lets the user add new ones with
 * the camera. The constructor builds the view model, subscribes to a refresh message sent by
 * PropertyPhotoPage and loads the list, and back navigation removes that subscription. A shared
 * isNavigating flag, cleared in OnAppearing, drops repeated taps while a navigation is under way.
 * Taking a photo checks camera support and permission, then opens a custom camera page. On its
 * result a small thumbnail goes into a "thumbnail" subfolder, followed by a larger copy under the
 * same file name in the property's folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Forms;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.UtilityClasses;
using TorreLor.ViewModel.Property;
using PCLStorage;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Property
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyGalleryPage
    {
        private PropertyGalleryPageViewModel vm;
        /// <summary>
        /// Set before each navigation and reset only in OnAppearing, so further taps are ignored
        /// until this page is shown again.
        /// </summary>
        private bool isNavigating;

        public PropertyGalleryPage(int propertyID)
        {
            vm = new PropertyGalleryPageViewModel(this);
            vm.PropertyID = propertyID;
            vm.PropertyIDString = propertyID.ToString();
            vm.PageTemplate_OnBackClicked = new Command(async () =>
            {
                if (isNavigating)
                    return;
                isNavigating = true;

                // Drops the subscription made in the constructor, so a page that has been left no
                // longer reloads its list when the message arrives.
                MessagingCenter.Unsubscribe<PropertyPhotoPage>(this, "RefreshPropertyGalleryPage");
                await NavigationService.NavigateBack(true);
            });

            // Assigned before InitializeComponent so the XAML bindings find the view model when
            // they are created.
            BindingContext = vm;
            InitializeComponent();

            PopulatePhotoList();

            Title = "Gallery";

            MessagingCenter.Subscribe<PropertyPhotoPage>(this, "RefreshPropertyGalleryPage", (sender) =>
            {
                PopulatePhotoList();
            });
            App.FacebookLogEvent("PropertyGalleryPage");
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        private async void FlowListView_OnFlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (isNavigating)
                return;
            isNavigating = true;

            var item = (GalleryItemModel)((DLToolkit.Forms.Controls.FlowListView)sender).FlowLastTappedItem;
            var name = item.Name;
            // The tapped item's file name is turned into its position, so PropertyPhotoPage opens
            // at that photo.
            var index = vm.GetIndexFromFilename(name);

            await NavigationService.NavigateTo(new PropertyPhotoPage(vm.PropertyIDString, index, null," "), true);
        }

        private async void PopulatePhotoList()
        {
            await PopulatePhotoListAsync();
        }

        private async Task PopulatePhotoListAsync()
        {
            // GetPhotos reports whether any photo exists, and either the message label or the list
            // is shown, never both.
            var hasPhoto = await vm.GetPhotos();
            if (hasPhoto)
            {
                lblMessage.IsVisible = false;
                flvList.IsVisible = true;
            }
            else
            {
                lblMessage.IsVisible = true;
                flvList.IsVisible = false;
            }
        }

        private async void CameraPage_OnPhotoResult(PhotoResultEventArgs result)
        {
            // The camera page is closed first, whatever the result, which brings the gallery back.
            // A failed or empty result only clears the loading flag.
            await NavigationService.NavigateBack(true);
            if (result?.Image == null || !result.Success)
            {
                vm.IsLoading = false;
                return;
            }

            // Save thumbnail
            var filename = "prop_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg";

            // Makes a 200 px wide JPEG at quality 80 from the captured bytes.
            var thumbStream = await ImageService.Instance.LoadStream(async e =>
            {
                return new MemoryStream(result.Image);
            }).DownSample(200,0,false).AsJPGStreamAsync(80);

            var parentFolder = await PCLStorageHelper.CreateFolder(vm.PropertyIDString, null);
            // The thumbnail sits one level below the property folder with the same file name as
            // the full image, so both can be found from one name.
            var thumbFolder = await PCLStorageHelper.CreateFolder("thumbnail", parentFolder);
            await PCLStorageHelper.SaveImage(thumbStream, filename, thumbFolder);
            thumbStream.Dispose();

            // Refresh the photo list
            PopulatePhotoList();

            // To save time, update the list control first before processing the full size image
            // Save original
            var origStream = await ImageService.Instance.LoadStream(async e =>
            {
                return new MemoryStream(result.Image);
            }).DownSample(600).AsJPGStreamAsync(80);

            // The 600 px copy is written after the list refresh, so it lands on disk later than
            // the thumbnail the list shows.
            await PCLStorageHelper.SaveImage(origStream, filename, parentFolder);
            origStream.Dispose();
        }

        private async void TakePhoto_Activated(object sender, EventArgs e)
        {
            // The finally block clears this again on every exit, including right after the camera
            // page has been pushed.
            vm.IsLoading = true;

            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DialogService.DisplayAlert("Sorry!", "Looks like this feature isn't supported yet for your device", "OK");
                    vm.IsLoading = false;
                    return;
                }

                var cameraStatus = await CheckPermission(Permission.Camera);
                if (cameraStatus != PermissionStatus.Granted)
                {
                    vm.IsLoading = false;
                    return;
                }
                CustomCameraContentPage cameraPage = new CustomCameraContentPage();
                cameraPage.OnPhotoResult += CameraPage_OnPhotoResult;
                await NavigationService.NavigateTo(cameraPage, true);
            }
            catch (Exception error)
            {
                Extensions.Logger.LogError(nameof(PropertyGalleryPage), "TakePhoto; PropertyID: " + vm.PropertyIDString, error);
            }
            finally
            {
                vm.IsLoading = false;
            }

        }

        /// <summary>
        /// Returns at once when the permission is already granted. Otherwise, on Android it first
        /// shows a rationale dialog when the platform asks for one, then requests the permission.
        /// If the final status is still not granted, it shows a failure alert, and the caller gets
        /// that status either way.
        /// </summary>
        private async Task<PermissionStatus> CheckPermission(Permission permission)
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            if (status != PermissionStatus.Granted)
            {
                if (DeviceInfoService.IsAndroid)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission))
                    {
                        await DialogService.DisplayAlert("Need " + permission.ToString() + " Access", "TenantApp requires access to your " + permission.ToString() + " to proceed.You can enable this permission in your settings", "OK");
                    }
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);

                // If the request result has no entry for this permission, the status checked
                // earlier is kept.
                if (results.ContainsKey(permission))
                    status = results[permission];
            }

            if (status != PermissionStatus.Granted)
            {
                await DialogService.DisplayAlert(permission.ToString() + " Access Failed", "Can not continue without " + permission.ToString() + " access, please try again.", "OK");
            }

            return status;
        }

    }
}
