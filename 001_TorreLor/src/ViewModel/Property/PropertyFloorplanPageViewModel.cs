/*
 * Holds the bound state of a floor plan page: the image address, a scale and a horizontal offset
 * with its upper bound. Each setter raises a change only when the new value differs, so assigning
 * an equal number does not notify bindings again.
 */
using Xamarin.Forms;

namespace TorreLor.ViewModel.Property
{
    /// <summary>
    /// Shows one floor plan image that can be zoomed and panned.
    /// </summary>
    public class PropertyFloorplanPageViewModel : BaseNavigationPageViewModel
    {
        #region Public Property

        string path;
        double currentScale;
        double xOffset;
        /// <summary>
        /// Nothing in this class limits XOffset to this bound; any clamping is done by whoever
        /// reads both values.
        /// </summary>
        double maxTranslationX;

        /// <summary>
        /// Address of the floor plan image.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { if (path != value) { path = value; NotifyPropertyChanged(nameof(Path)); } }
        }
        public double CurrentScale
        {
            get { return currentScale; }
            // Doubles are compared exactly, so even a tiny change in scale raises a notification.
            set { if (currentScale != value) { currentScale = value; NotifyPropertyChanged(nameof(CurrentScale)); } }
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
        #endregion

        #region Constructor
        public PropertyFloorplanPageViewModel(BindableObject page) : base(page)
        {
        }
        #endregion
    }
}
