/*
 * Backs a full-screen photo viewer that pages through a list of gallery items. The items come
 * either from files saved under a per-property local folder or from a supplied list of image
 * paths. Setting PhotoList or Position rebuilds PageTitle as a one-based "current/total" counter,
 * and a position change also resets the horizontal pan values. CurrentScale holds the zoom level,
 * and IsSwipeEnabled allows paging only at a scale of 1 or below. The delete button is shown for
 * the locally stored photos and hidden for a supplied list.
 */
using TorreLor.Model;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Property
{
    public class PropertyPhotoPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        #region Public Property

        string pageTitle;
        string address;
        bool showDeleteButton;
        List<GalleryItemModel> photoList;
        int position;
        double currentScale;
        double xOffset;
        double maxTranslationX;
        /// <summary>
        /// Name of the local folder that GetPhotos opens; it must be set before that call.
        /// </summary>
        public string StrPropID { get; set; }
        public bool IsLoading
        {
            get { return isLoading; }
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
            get { return pageTitle; }
            set
            {
                if (pageTitle != value)
                {
                    pageTitle = value;
                    NotifyPropertyChanged(nameof(PageTitle));
                }
            }
        }
        public string Address
        {
            get { return address; }
            set
            {
                if (address != value)
                {
                    address = value;
                    NotifyPropertyChanged(nameof(Address));
                }
            }
        }
        public bool ShowDeleteButton
        {
            get { return showDeleteButton; }
            set { if (showDeleteButton != value) { showDeleteButton = value; NotifyPropertyChanged(nameof(ShowDeleteButton)); } }
        }
        public List<GalleryItemModel> PhotoList
        {
            get { return photoList; }
            set
            {
                photoList = value;
                // Uses the current Position, which is not reset here; with Position 0 and three
                // photos the title reads 1/3.
                PageTitle = (Position + 1).ToString() + "/" + photoList.Count;
                NotifyPropertyChanged(nameof(PhotoList));
            }
        }
        public int Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
                // Reads photoList, so PhotoList must already hold a list; the constructor assigns
                // an empty one, so this holds from construction. Example: Position 4 with six
                // photos gives 5/6.
                PageTitle = (Position + 1).ToString() + "/" + photoList.Count;
                // XOffset and MaxTranslationX go back to 0 so the newly shown photo does not
                // inherit the previous photo's pan.
                MaxTranslationX = 0;
                XOffset = 0;
                NotifyPropertyChanged(nameof(Position));
            }
        }
        public double CurrentScale
        {
            get { return currentScale; }
            // Also raises IsSwipeEnabled, which is computed from this value and has no setter of
            // its own.
            set { if (currentScale != value) { currentScale = value; NotifyPropertyChanged(nameof(CurrentScale)); NotifyPropertyChanged(nameof(IsSwipeEnabled)); } }
        }
        public double XOffset
        {
            get { return xOffset; }
            set { if (xOffset != value) { xOffset = value; NotifyPropertyChanged(nameof(XOffset)); } }
        }
        public double MaxTranslationX
        {
            get { return maxTranslationX; }
            set { if (maxTranslationX != value) { maxTranslationX = value; NotifyPropertyChanged(nameof(MaxTranslationX)); } }
        }
        public bool IsSwipeEnabled
        {
            // At scale 1 or below swiping pages the photos; at 1.5, for example, swiping is off.
            get { return CurrentScale <= 1; }
        }
        #endregion

        #region Command
        private Command pageTemplate_OnBackClicked;
        public Command PageTemplate_OnBackClicked
        {
            get { return pageTemplate_OnBackClicked; }
            set
            {
                if (pageTemplate_OnBackClicked != value)
                {
                    pageTemplate_OnBackClicked = value;
                    NotifyPropertyChanged(nameof(PageTemplate_OnBackClicked));
                }
            }
        }
        private Command swipeLeftCommand;
        public Command SwipeLeftCommand
        {
            get { return swipeLeftCommand; }
            set
            {
                if (swipeLeftCommand != value)
                {
                    swipeLeftCommand = value;
                    NotifyPropertyChanged(nameof(SwipeLeftCommand));
                }
            }
        }

        private Command swipeRightCommand;
        public Command SwipeRightCommand
        {
            get { return swipeRightCommand; }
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

        #region Constructor
        public PropertyPhotoPageViewModel(BindableObject page) : base(page)
        {
            // Goes through the setter, so PageTitle starts as 1/0 and photoList is non-null from
            // the start.
            PhotoList = new List<GalleryItemModel>();
        }
        #endregion

        #region Methods

        public async Task GetPhotos()
        {
            // Shown for locally stored photos; LoadProperyImages hides it again.
            ShowDeleteButton = true;
            // OpenIfExists creates the folder on first use, so a property with no saved photos
            // yields an empty list instead of an error.
            IFolder mainFolder = await FileSystem.Current.LocalStorage.CreateFolderAsync(StrPropID, CreationCollisionOption.OpenIfExists);

            IList<IFile> files = await mainFolder.GetFilesAsync();
            List<GalleryItemModel> items = new List<GalleryItemModel>();
            foreach (IFile file in files)
            {
                // Each file keeps its name and full path, and items stay in the order
                // GetFilesAsync returns them.
                items.Add(new GalleryItemModel() { Name = file.Name, Path = file.Path });
            }
            PhotoList = items;
        }

        /// <summary>
        /// Contains no await, so it completes before returning; each string is used as both Name
        /// and Path.
        /// </summary>
        public async Task LoadProperyImages(List<string> images)
        {
            ShowDeleteButton = false;
            List<GalleryItemModel> items = new List<GalleryItemModel>();
            foreach (string file in images)
            {
                items.Add(new GalleryItemModel() { Name = file, Path = file });
            }
            PhotoList = items;
        }
        #endregion
    }
}
