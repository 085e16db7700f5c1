/*
 * Exposes bindable values for a pending routine inspection prompt: the property and prospect IDs,
 * a video-page flag, and preformatted time strings. It also holds an OK command whose enabled
 * state follows canClick.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    internal class PendingRoutineInspectionViewViewModel : BaseViewModel
    {
        private int propertyID;
        private int prospectID;
        private bool isVideoPage;
        private string timeSinceDate;
        private string inspectionTime;

        public int PropertyID
        {
            get { return propertyID; }
            set
            {
                propertyID = value;
                NotifyPropertyChanged("PropertyID");
            }
        }

        public int ProspectID
        {
            get { return prospectID; }
            set
            {
                prospectID = value;
                NotifyPropertyChanged("ProspectID");
            }
        }

        public bool IsVideoPage
        {
            get { return isVideoPage; }
            set
            {
                isVideoPage = value;
                NotifyPropertyChanged("IsVideoPage");
            }
        }

        public string TimeSinceDate
        {
            get { return timeSinceDate; }
            set
            {
                timeSinceDate = value;
                NotifyPropertyChanged("TimeSinceDate");
            }
        }

        public string InspectionTime
        {
            get { return inspectionTime; }
            set
            {
                inspectionTime = value;
                NotifyPropertyChanged("InspectionTime");
            }
        }

        public ICommand OkCommand { get; set; }

        public bool canClick = true;

        /// <summary>
        /// OkCommand must be assigned a Xamarin.Forms Command before this is called. The cast and
        /// ChangeCanExecute make bound controls re-read canClick at once.
        /// </summary>
        public void CanClick(bool value)
        {
            canClick = value;
            ((Command)OkCommand).ChangeCanExecute();
        }
    }
}
