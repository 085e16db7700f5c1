using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PCLStorage;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.UtilityClasses;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Property
{
    /// <summary>
    /// The renter's own photos of one listing, kept on the device in a folder named by the listing
    /// ID; the gallery shows the thumbnails from its "thumbnail" subfolder.
    /// </summary>
    public class PropertyGalleryPageViewModel : BaseNavigationPageViewModel
    {
        #region Public Property

        private bool isLoading;
        private List<GalleryItemModel> photoList;
        private Command pageTemplate_OnBackClicked;

        public int PropertyID { get; set; }
        public string PropertyIDString { get; set; }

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

        public List<GalleryItemModel> PhotoList
        {
            get { return photoList; }
            set
            {
                photoList = value;
                NotifyPropertyChanged(nameof(PhotoList));
            }
        }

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

        #endregion

        #region Constructor
        public PropertyGalleryPageViewModel(BindableObject page) : base(page)
        {
            PhotoList = new List<GalleryItemModel>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Reloads the thumbnails; the folders are created when missing, so a listing with no
        /// photos yet gives an empty list. Returns whether there is any photo.
        /// </summary>
        public async Task<bool> GetPhotos()
        {
            var items = new List<GalleryItemModel>();
            try
            {
                IFolder mainFolder = await PCLStorageHelper.CreateFolder(PropertyIDString);
                IFolder thumbnailFolder = await PCLStorageHelper.CreateFolder("thumbnail", mainFolder);

                IList<IFile> files = await thumbnailFolder.GetFilesAsync();
                foreach (IFile file in files)
                {
                    items.Add(new GalleryItemModel() { Name = file.Name, Path = file.Path });
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            PhotoList = items;
            return items.Count > 0;
        }

        /// <summary>
        /// Position of the photo with this file name; the photo page lists the full-size copies,
        /// which carry the same names in the same order. An unknown name gives 0.
        /// </summary>
        public int GetIndexFromFilename(string filename)
        {
            var index = PhotoList.FindIndex(p => p.Name == filename);
            return index < 0 ? 0 : index;
        }

        #endregion
    }
}
