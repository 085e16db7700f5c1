/*
 * Holds the photo list for a swipeable photo viewer, together with its zoom and horizontal pan
 * state. Photos come either from the thumbnail folder under a main and sub folder in local
 * storage, with the delete button shown, or from a list of image strings, with it hidden. Both
 * paths replace PhotoList, whose setter rebuilds the page title. Changing Position rebuilds the
 * title and resets the pan, and swiping is enabled only while the scale is at most 1.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreLor.Model;
using PCLStorage;
using Xamarin.Forms;

namespace TorreLor.ViewModel
{
    class DisplayPhotoPageViewModel : BaseNavigationPageViewModel
    {
        #region Private Members
        private bool isLoading;
        private string pageTitle;
        private bool showDeleteButton;
        private List<GalleryItemModel> photoList;
        private int position;
        private double currentScale;
        private double xOffset;
        private double maxTranslationX;
        private Command pageTemplate_OnBackClicked;
        private Command swipeLeftCommand;
        private Command swipeRightCommand;
        #endregion

        #region Public Properties

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public string PageTitle
        {
            get => pageTitle;
            set
            {
                if (pageTitle != value)
                {
                    pageTitle = value;
                    NotifyPropertyChanged(nameof(PageTitle));
                }
            }
        }

        public bool ShowDeleteButton
        {
            get => showDeleteButton;
            set
            {
                if (showDeleteButton != value)
                {
                    showDeleteButton = value;
                    NotifyPropertyChanged(nameof(ShowDeleteButton));
                }
            }
        }

        /// <summary>
        /// The setter reads Count to build the title, so assigning null throws. Unlike the guarded
        /// setters, it notifies even when the same list is assigned again.
        /// </summary>
        public List<GalleryItemModel> PhotoList
        {
            get => photoList;
            set
            {
                photoList = value;
                // With Position 0 and an empty list the title reads "Showing Picture 1/0".
                PageTitle = "Showing Picture " + (Position + 1) + @"/" + photoList.Count;
                NotifyPropertyChanged(nameof(PhotoList));
            }
        }

        /// <summary>
        /// The setter relies on photoList being non-null, which the constructor ensures before any
        /// position change.
        /// </summary>
        public int Position
        {
            get => position;
            set
            {
                position = value;
                // Position 2 with 5 photos gives "Showing Picture 3/5".
                PageTitle = "Showing Picture " + (position + 1) + @"/" + photoList.Count;
                // Moving to another photo clears the pan limit and offset, so the new photo starts
                // unshifted.
                MaxTranslationX = 0;
                XOffset = 0;
                NotifyPropertyChanged(nameof(Position));
            }
        }

        public double CurrentScale
        {
            get => currentScale;
            set
            {
                if (currentScale != value)
                {
                    currentScale = value;
                    NotifyPropertyChanged(nameof(CurrentScale));
                    // IsSwipeEnabled is computed from the scale, so its binding must be refreshed
                    // too.
                    NotifyPropertyChanged(nameof(IsSwipeEnabled));
                }
            }
        }

        public double XOffset
        {
            get => xOffset;
            set
            {
                if (xOffset != value)
                {
                    xOffset = value;
                    NotifyPropertyChanged(nameof(XOffset));
                }
            }
        }

        public double MaxTranslationX
        {
            get => maxTranslationX;
            set
            {
                if (maxTranslationX != value)
                {
                    maxTranslationX = value;
                    NotifyPropertyChanged(nameof(MaxTranslationX));
                }
            }
        }

        /// <summary>
        /// The scale field starts at 0, so swiping is enabled until a zoom above 1 is set.
        /// </summary>
        public bool IsSwipeEnabled => CurrentScale <= 1;

        public Command PageTemplate_OnBackClicked
        {
            get => pageTemplate_OnBackClicked;
            set
            {
                if (pageTemplate_OnBackClicked != value)
                {
                    pageTemplate_OnBackClicked = value;
                    NotifyPropertyChanged(nameof(PageTemplate_OnBackClicked));
                }
            }
        }

        public Command SwipeLeftCommand
        {
            get => swipeLeftCommand;
            set
            {
                if (swipeLeftCommand != value)
                {
                    swipeLeftCommand = value;
                    NotifyPropertyChanged(nameof(SwipeLeftCommand));
                }
            }
        }

        public Command SwipeRightCommand
        {
            get => swipeRightCommand;
            set
            {
                if (swipeRightCommand != value)
                {
                    swipeRightCommand = value;
                    NotifyPropertyChanged(nameof(SwipeRightCommand));
                }
            }
        }

        #endregion

        public DisplayPhotoPageViewModel(BindableObject page) : base(page)
        {
            // Sets an empty list first so later Position or title updates have a list to count.
            PhotoList = new List<GalleryItemModel>();
        }

        public async Task GetPhotos(string mainFolder, string subFolder)
        {
            ShowDeleteButton = true;
            // Opens each folder level, or creates it if missing, then lists the files in
            // mainFolder/subFolder/thumbnail.
            var files = await (await (await (await FileSystem.Current.LocalStorage.CreateFolderAsync(mainFolder, CreationCollisionOption.OpenIfExists)).CreateFolderAsync(subFolder, CreationCollisionOption.OpenIfExists)).CreateFolderAsync("thumbnail", CreationCollisionOption.OpenIfExists)).GetFilesAsync();

            List<GalleryItemModel> list = new List<GalleryItemModel>();
            foreach (var file in files)
            {
                // Each file's name and full path become one gallery item.
                list.Add(new GalleryItemModel { Name = file.Name, Path = file.Path });
            }

            PhotoList = list;
        }
        public async Task LoadProperyImages(List<string> images)
        {
            ShowDeleteButton = false;
            List<GalleryItemModel> list = new List<GalleryItemModel>();
            foreach (var image in images)
            {
                // Each string serves as both name and path of its item.
                list.Add(new GalleryItemModel { Name =  image, Path = image });
            }

            PhotoList = list;
        }


    }
}
