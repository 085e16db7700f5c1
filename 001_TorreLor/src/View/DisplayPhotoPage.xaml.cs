/*
 * Shows a swipeable set of photos and lets the user delete the one on screen. The constructor
 * builds the view model, wires the back and swipe commands to it, binds it, then starts loading
 * photos without waiting. Photos come from the mainFolder/subFolder pair when no image list is
 * given, and from that list otherwise. A shared isNavigating flag blocks a second back or delete
 * action until OnAppearing clears it. Deleting removes the file and its copy in the "thumbnail"
 * subfolder, then sends "RefreshGalleryPage" before going back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Work;
using TorreLor.Services;
using TorreLor.UtilityClasses;
using TorreLor.ViewModel;
using PCLStorage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayPhotoPage : ContentPage
    {
        List<string> propertyImages;
        /// <summary>
        /// isNavigating is set before any navigation starts, and cleared in OnAppearing or when a
        /// delete is cancelled.
        /// </summary>
        DisplayPhotoPageViewModel vm; bool isNavigating;

        //to be used to call photo from folders with same path
        string mainFolder;
        string subFolder;

        public DisplayPhotoPage(string mainFolder, string subFolder, int position, List<string> images = null)
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
            this.SetBinding(TitleProperty, "PageTitle");

            this.mainFolder = mainFolder;
            this.subFolder = subFolder;
            propertyImages = images;
            vm = new DisplayPhotoPageViewModel(this);
            vm.Position = position;

            #region Property Declarations

            vm.PageTemplate_OnBackClicked = new Command(async () =>
            {
                if (isNavigating) return;
                isNavigating = true;
                await NavigationService.NavigateBack();

            });

            //Carousel Commands
            vm.SwipeLeftCommand = new Command(() =>
            {
                // The carousel's current index sets the limit. With 3 photos, an index of 2 fails
                // the test 2 < 2, so the position stays on the last photo.
                if (PhotoCarousel.SelectedIndex < vm.PhotoList.Count - 1) vm.Position++;
            });
            vm.SwipeRightCommand = new Command(() =>
            {
                if (PhotoCarousel.SelectedIndex > 0) vm.Position--;
            });
            #endregion

            // The view model is set before InitializeComponent so the XAML bindings resolve
            // against it from the start.
            BindingContext = vm;

            InitializeComponent();


            // This runs through an async void wrapper, so the constructor returns before loading
            // ends; IsLoading covers that interval.
            PopulatePhotoList();
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        #region Local Methods


        async void PopulatePhotoList()
        {
            await PopulatePhotoListAsync();
        }

        async Task PopulatePhotoListAsync()
        {
            vm.IsLoading = true;
            if (propertyImages == null) await vm.GetPhotos(mainFolder, subFolder);
            else await vm.LoadProperyImages(propertyImages);
            vm.IsLoading = false;
        }

        async void DeletePhoto_Activated(object sender, EventArgs e)
        {
            if (isNavigating) return;
            isNavigating = true;

            // Cancelling clears the flag here, because no navigation follows to reset it.
            if (! await DisplayAlert("Are you sure?", "This photo will be deleted", "Delete", "Cancel")) { isNavigating = false; return; }

            // The name comes from the photo at the view model's Position, so the delete targets
            // the photo being shown.
            string filename = vm.PhotoList[vm.Position].Name;
            IFolder mainFolder = await PCLStorageHelper.GetFolder(this.mainFolder);
            IFolder docFolder = await PCLStorageHelper.GetFolder(subFolder, mainFolder);
            await PCLStorageHelper.DeleteFile(filename, docFolder);

            // The thumbnail has the same file name and sits in "thumbnail" inside the document
            // folder.
            IFolder thumbnailFolder = await PCLStorageHelper.GetFolder("thumbnail", docFolder);
            await PCLStorageHelper.DeleteFile(filename, thumbnailFolder);

            MessagingCenter.Send<DisplayPhotoPage>(this, "RefreshGalleryPage");
            await NavigationService.NavigateBack();
        }


        private void CachedImage_Success(object sender, CachedImageEvents.SuccessEventArgs e)
        {
            ImageInformation imageDescriptor = e.ImageInformation;
            // Only landscape images switch to AspectFit; all others keep their current aspect.
            if (imageDescriptor.OriginalWidth > imageDescriptor.OriginalHeight)
                ((CachedImage)sender).Aspect = Aspect.AspectFit;
        }
        #endregion
    }
}
