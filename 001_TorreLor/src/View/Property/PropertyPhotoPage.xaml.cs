/*
 * Shows a property's photos in a carousel one at a time, opening at a given index and letting the
 * user step through, zoom, go back or delete the photo on screen. Photos come either from a list
 * handed to the constructor or, when none is given, from the view model's own lookup. The page and
 * its view model share the current index through vm.Position, and the swipe commands and the
 * delete handler all read it. An isNavigating flag, set when a back or delete starts and cleared
 * in OnAppearing, keeps repeated taps from starting a second navigation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.UtilityClasses;
using TorreLor.ViewModel.Property;
using MvvmHelpers;
using PCLStorage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Property
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyPhotoPage : ContentPage
    {
        /// <summary>
        /// When null, photos are fetched through vm.GetPhotos; otherwise this list is handed to the
        /// view model.
        /// </summary>
        List<string> propertyImages;
        /// <summary>
        /// Kept so the opening index can be applied again once the photo list has loaded.
        /// </summary>
        int startPosition;
        PropertyPhotoPageViewModel vm;
        bool isNavigating;

        public PropertyPhotoPage(string strPropID, int position, List<string> images = null, string address = " ")
        {
            // The binding resolves against the BindingContext, which becomes the view model
            // further down.
            this.SetBinding(Xamarin.Forms.Page.TitleProperty, new Xamarin.Forms.Binding("PageTitle"));

            this.propertyImages = images;
            this.startPosition = position;

            vm = new PropertyPhotoPageViewModel(this);
            vm.StrPropID = strPropID;
            vm.Position = position;
            // The default address is a single space, which counts as whitespace, so vm.Address is
            // only set when the caller passes real text.
            if (!string.IsNullOrWhiteSpace(address))
            {
                vm.Address = address;
            }

            // Repeated back taps are ignored until the page appears again and OnAppearing clears
            // the flag.
            vm.PageTemplate_OnBackClicked = new Command(async () =>
            {
                if (isNavigating)
                    return;

                isNavigating = true;
                await NavigationService.NavigateBack();
            });

            // Bounds come from the carousel's SelectedIndex rather than vm.Position; with 5
            // photos, index 4 is the last one and nothing changes.
            vm.SwipeLeftCommand = new Command(() => {
                if (PhotoCarousel.SelectedIndex < vm.PhotoList.Count - 1)
                {
                    vm.Position++;
                }
            });
            // Stops at index 0, so a right swipe on the first photo does nothing.
            vm.SwipeRightCommand = new Command(() => {
                if (PhotoCarousel.SelectedIndex > 0)
                {
                    vm.Position--;
                }
            });

            this.BindingContext = vm;
            InitializeComponent();
            // Not awaited: the constructor returns before the photos have loaded.
            PopulatePhotoList();
        }

        protected override void OnAppearing()
        {
            // Clears the guard so a page the user comes back to can navigate or delete again.
            this.isNavigating = false;
            base.OnAppearing();
        }

        async void PopulatePhotoList()
        {
            await PopulatePhotoListAsync();
        }

        async Task PopulatePhotoListAsync()
        {
            // IsLoading stays true for the whole load, whichever source is used.
            vm.IsLoading = true;
            if (propertyImages == null)
                await vm.GetPhotos();
            else
                await vm.LoadProperyImages(propertyImages);
            // The carousel goes back to the first photo when its list arrives, so the photo the
            // page was opened at is chosen again once the list is in.
            vm.Position = startPosition;
            vm.IsLoading = false;
        }

        /// <summary>
        /// Cancelling the prompt clears the guard. After a confirmed delete the guard stays set
        /// until OnAppearing.
        /// </summary>
        async void DeletePhoto_Activated(object sender, EventArgs e)
        {
            if (isNavigating)
                return;

            isNavigating = true;

            if (!await DisplayAlert("Are you sure?", "This photo will be deleted", "Delete", "Cancel"))
            {
                isNavigating = false;
                return;
            }

            // vm.Position is used as an index into PhotoList, so it names the photo that is
            // currently shown.
            var filename = vm.PhotoList[vm.Position].Name;
            var folder = await PCLStorageHelper.GetFolder(vm.StrPropID);
            await PCLStorageHelper.DeleteFile(filename, folder);

            // The thumbnail is taken to share the main file's name, inside a "thumbnail" subfolder
            // of the property's folder.
            var thumbnailFolder = await PCLStorageHelper.GetFolder("thumbnail", folder);
            await PCLStorageHelper.DeleteFile(filename, thumbnailFolder);

            // The message is sent with this page as sender, so only subscribers registered for
            // PropertyPhotoPage senders receive it.
            MessagingCenter.Send(this, "RefreshPropertyGalleryPage");
            await NavigationService.NavigateBack(); 
        }

        /// <summary>
        /// Only images wider than they are tall are switched to AspectFit; other images keep the
        /// aspect set in the XAML.
        /// </summary>
        private void CachedImage_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            FFImageLoading.Work.ImageInformation imageInformation = e.ImageInformation;
            if (imageInformation.OriginalWidth > imageInformation.OriginalHeight)
            {
                ((FFImageLoading.Forms.CachedImage)sender).Aspect = Aspect.AspectFit;
            }
        }

        /// <summary>
        /// Navigation errors are passed to LoggerService.TrackError instead of being thrown.
        /// </summary>
        private void TapGestureRecognizer_Back(object sender, EventArgs e)
        {
            NavigationService.NavigateBack().SafeFireAndForget(ex =>
            {
                LoggerService.TrackError(ex);
            });
        }

        /// <summary>
        /// Builds the carousel's item template in code, with each photo wrapped in a zoomable
        /// container.
        /// </summary>
        void PopulateImage()
        {
            try
            {
                PhotoCarousel.ItemTemplate = new DataTemplate(() =>
                {
                    var zoomableContainer = new CustomRenderers.ZoomableContainerView();

                    // Every item binds to the same view model, so scale, offset and max
                    // translation are shared state. TwoWay lets the container's zoom changes flow
                    // back to the view model.
                    zoomableContainer.SetBinding(CustomRenderers.ZoomableContainerView.MaxTranslationXProperty, new Binding { Source = vm, Path = nameof(vm.MaxTranslationX), Mode = BindingMode.TwoWay });
                    zoomableContainer.SetBinding(CustomRenderers.ZoomableContainerView.CurrentScaleProperty, new Binding { Source = vm, Path = nameof(vm.CurrentScale), Mode = BindingMode.TwoWay });
                    zoomableContainer.SetBinding(CustomRenderers.ZoomableContainerView.XoffsetProperty, new Binding { Source = vm, Path = nameof(vm.XOffset), Mode = BindingMode.TwoWay });
                    zoomableContainer.SetBinding(CustomRenderers.ZoomableContainerView.SwipeLeftCommandProperty, new Binding { Source = vm, Path = nameof(vm.SwipeLeftCommand)});
                    zoomableContainer.SetBinding(CustomRenderers.ZoomableContainerView.SwipeRightCommandProperty, new Binding { Source = vm, Path = nameof(vm.SwipeRightCommand) });


                    // Android uses CachedImage with loading and error placeholders. iOS uses a
                    // plain Image. On any other platform the container is left without content.
                    if (DeviceInfoService.IsAndroid)
                    {
                        var image = new CachedImage
                        {
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.Black,
                            HorizontalOptions = LayoutOptions.Fill,
                            DownsampleUseDipUnits = false,
                            LoadingPlaceholder = "white_background.png",
                            ErrorPlaceholder = "no_property_image.png",
                            DownsampleToViewSize = false
                        };
                        // The path is relative to each item's binding context, so every item reads
                        // its own GalleryItemModel.Path.
                        image.SetBinding(CachedImage.SourceProperty, nameof(GalleryItemModel.Path));

                        zoomableContainer.Content = image;
                    }

                    if (DeviceInfoService.IsIOS)
                    {
                        var image = new Image
                        {
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            BackgroundColor = Color.Black,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };
                        image.SetBinding(Image.SourceProperty, nameof(GalleryItemModel.Path));

                        zoomableContainer.Content = image;
                    }

                    return zoomableContainer;
                });
            }
            catch (Exception e)
            {
                // A failure is logged and the carousel keeps the template it already had.
                Logger.LogError(nameof(PropertyPhotoPage), nameof(PopulateImage), e);
            }
        }
    }
}
