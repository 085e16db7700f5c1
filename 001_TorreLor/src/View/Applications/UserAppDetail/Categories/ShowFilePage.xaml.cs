/*
 * Shows one application photo full screen and lets the user delete it. One constructor receives a
 * file whose bytes are already loaded and shows them at once. The other shows a local path
 * immediately, then fetches the latest file record on a background task kept in initFile and swaps
 * the image to its bytes on the main thread. Deletion waits for that task so the file field is
 * set, deletes by ID through the service, removes the cached thumbnail when a local copy exists,
 * broadcasts a gallery refresh and navigates back.
 */
using System;
using System.IO;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using MvvmHelpers.Commands;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.Model;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using TorreLor.ViewModel.Applications.UserAppDetail.Categories;
using TorreLor.UtilityClasses;
using FFImageLoading;
using TorreLor.Services;
using MvvmHelpers;
using TorreLor.Helpers;

namespace TorreLor.View.Applications.UserAppDetail.Categories
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowFilePage : ContentPage
    {
        #region private fields

        private ShowFilePageViewModel vm;
        private bool isNavigating;
        private ApplicationFile file;

        //Image File fields
        private string mainFolder;
        private string subFolder;

        /// <summary>
        /// True only for the path-based constructor; it decides whether deletion also removes the
        /// local thumbnail.
        /// </summary>
        private bool hasLocalFile = false;
        /// <summary>
        /// Stays null in the first constructor, so deletion only awaits it when the background
        /// fetch was started.
        /// </summary>
        private Task initFile;

        #endregion

        /// <summary>
        /// Here the folders stay empty and hasLocalFile stays false, so a delete only calls the
        /// service and no local file is touched.
        /// </summary>
        public ShowFilePage(ApplicationFile file, bool hideDeleteButton = true)
        {
            vm = new ShowFilePageViewModel(this);
            BindingContext = vm;
            InitializeComponent();

            // Collapsing row 1 of gridMainView to zero height hides its content without removing
            // it from the layout.
            if(hideDeleteButton)
                gridMainView.RowDefinitions[1].Height = 0;

            SetImageSource(file);

            if (!string.IsNullOrEmpty(file.Title))
            {
                btnTitle.Text = $"{file.Title} Photo";
            }
        }

        /// <summary>
        /// The photo at path is visible right away while the fresh record, which is what deletion
        /// needs, loads in the background.
        /// </summary>
        public ShowFilePage(int fileID, string path, string mainFolder, string subFolder, string title)
        {
            this.mainFolder = mainFolder;
            this.subFolder = subFolder;
            hasLocalFile = true;
            vm = new ShowFilePageViewModel(this);
            BindingContext = vm;
            InitializeComponent();

            // Row 1 is always collapsed in this constructor, whatever the caller wants.
            gridMainView.RowDefinitions[1].Height = 0;

            imgDocument.Source = path;
            btnTitle.Text = title;

            // The fetch runs off the UI thread; the task is kept so btnDelete_Clicked can await it
            // before reading file.
            initFile = Task.Run(async () => {
                await SetImageSource(fileID, mainFolder, subFolder);
            });

            // Top margins differ by platform, and on iOS also by vm.CheckingModel.
            if (DeviceInfoService.IsIOS)
            {
                if(vm.CheckingModel)
                {
                    zoomContainer.Margin = new Thickness(0, 50, 0, 0);
                    btnTitle.Margin = new Thickness(0, 40, 0, 0);
                    frameImage.Margin = new Thickness(-2, 30, 0, 0);
                }
                else
                {
                    btnTitle.Margin = new Thickness(0, 22, 0, 0);
                    frameImage.Margin = new Thickness(-2, 12, 0, 0);
                }
            }
            else
            {
                btnTitle.Margin = new Thickness(0, 35, 0, 0);
                frameImage.Margin = new Thickness(-2, 12, 0, 0);
            }
        }

        private void SetImageSource(string fileName, byte[] fileByteArray)
        {
            try
            {
                // This can run on the Task.Run thread, so the Source change is marshalled to the
                // main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The factory builds a new MemoryStream over the same bytes each time the
                    // image source reads it.
                    imgDocument.Source = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(fileByteArray);
                    });
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// The folder arguments replace whatever the constructor stored, so the background fetch
        /// passes them on again.
        /// </summary>
        private void SetImageSource(ApplicationFile file, string mainFolder = "", string subFolder = "")
        {
            this.file = file;
            this.mainFolder = mainFolder;
            this.subFolder = subFolder;

            this.SetImageSource(file.FileName, file.FileByteArray);
        }

        private async Task SetImageSource(int fileID, string mainFolder, string subFolder)
        {
            var fileUpdated = await App.UserAppDetailService.GetApplicationFile(fileID);
            // On a null result the path image and the fields stay as they were.
            if (fileUpdated != null)
            {
                SetImageSource(fileUpdated, mainFolder, subFolder);
            }
        }

        private void CachedImage_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            var sourceImage = (CachedImage)sender;

            var imageProperty = e.ImageInformation;

            // Only wider-than-tall images switch to AspectFit; the others keep the aspect set in
            // XAML.
            if (imageProperty.OriginalWidth > imageProperty.OriginalHeight)
            {
                sourceImage.Aspect = Aspect.AspectFit;
            }
        }

        private async void btnDelete_Clicked(object sender, EventArgs e)
        {
            // The flag blocks a second delete while the dialog or the deletion is still running,
            // and is cleared on cancel and at the end.
            if (isNavigating) return;

            isNavigating = true;

            if (!await DisplayAlert("Are you sure?", "This photo will be deleted", "Delete", "Cancel"))
            {
                isNavigating = false;
                return;
            }

            try
            {
                vm.IsLoading = true;

                if(initFile != null)
                {
                    await initFile;
                }

                var isDeleted = await App.UserAppDetailService.DeleteFile(file.ID);
                //Delete local file
                if (isDeleted && hasLocalFile)
                {
                    // The cached thumbnail is named by the file ID, for example ID 42 gives the
                    // name "42".
                    var filename = file.ID.ToString();
                    var mainDir = await PCLStorageHelper.GetFolder(mainFolder);
                    var localDir = await PCLStorageHelper.GetFolder(subFolder, mainDir);
                    var thumbnailDir = await PCLStorageHelper.GetFolder("thumbnail", localDir);
                    await PCLStorageHelper.DeleteFile(filename, thumbnailDir);
                }

                // The refresh message goes out before navigating back, so the gallery reloads
                // without the deleted photo.
                MessagingCenter.Send<ShowFilePage>(this, "RefreshGalleryPage");
                await NavigationService.NavigateBack(true);
            }
            catch (Exception ex)
            {
                // On failure the page stays open; the loading and navigation flags are still reset
                // below.
                Logger.LogError("ShowFilePage", "btnDelete_Clicked", ex);
            }

            vm.IsLoading = false;

            isNavigating = false;
        }

        private void TapGestureRecognizer_Back(object sender, EventArgs e)
        {
            // Navigation is not awaited; its exceptions go to LoggerService.
            NavigationService.NavigateBack(true).SafeFireAndForget(ex =>
            {
                LoggerService.TrackError(ex);
            });
        }
    }
}
