using System.Windows.Input;
using TorreLor.Model;
using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    /// <summary>
    /// The three commands must be Xamarin.Forms Commands set before CanClick is called, or the cast
    /// or call fails. While an action runs, clicking is off and the view shows Processing.
    /// </summary>
    internal class FeedbackViewViewModel : BaseViewModel
    {
        private bool processing;
        private bool showDisableButton = true;

        public ICommand RateCommand { get; set; }
        public ICommand FeedbackCommand { get; set; }
        public ICommand DisableAutoPopupCommand { get; set; }

        public bool canClick = true;

        public bool Processing
        {
            get { return processing; }
            set
            {
                processing = value;
                NotifyPropertyChanged("Processing");
            }
        }

        public bool ShowDisableButton
        {
            get { return showDisableButton; }
            set
            {
                showDisableButton = value;
                NotifyPropertyChanged("ShowDisableButton");
            }
        }

        public string ApplicationName
        {
            get { return Culture.ApplicationName; }
        }

        public void CanClick(bool value)
        {
            canClick = value;
            Processing = !value;
            ((Command)RateCommand).ChangeCanExecute();
            ((Command)FeedbackCommand).ChangeCanExecute();
            ((Command)DisableAutoPopupCommand).ChangeCanExecute();
        }

        public FeedbackViewViewModel()
            : base()
        {
        }
    }
}
