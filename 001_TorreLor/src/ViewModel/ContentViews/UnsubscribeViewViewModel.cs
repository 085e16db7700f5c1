/*
 * Holds the toggles and commands for an unsubscribe view: a processing flag, several tab and
 * unsubscribe-all switches, and four commands. CanUnsubscribe stores one shared flag and makes all
 * four commands re-query it, so every command must already be a Xamarin.Forms Command.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    internal class UnsubscribeViewViewModel : BaseViewModel
    {
        private bool processing;
        private bool unsubAll;
        private bool moveInTab;
        private bool deleteTab;
        private bool unsubscribeAll;

        public bool Processing
        {
            get { return processing; }
            set
            {
                processing = value;
                NotifyPropertyChanged("Processing");
            }
        }

        public bool UnsubAll
        {
            get { return unsubAll; }
            set
            {
                unsubAll = value;
                NotifyPropertyChanged("UnsubAll");
            }
        }

        public bool MoveInTab
        {
            get { return moveInTab; }
            set
            {
                moveInTab = value;
                NotifyPropertyChanged("MoveInTab");
            }
        }

        /// <summary>
        /// The backing field is declared further down and starts as true.
        /// </summary>
        public bool UnsubAllEnabled
        {
            get { return unsubAllEnabled; }
            set
            {
                unsubAllEnabled = value;
                NotifyPropertyChanged("UnsubAllEnabled");
            }
        }

        public bool DeleteTab
        {
            get { return deleteTab; }
            set
            {
                deleteTab = value;
                NotifyPropertyChanged("DeleteTab");
            }
        }

        /// <summary>
        /// The backing field is declared further down and starts as true, so the unsubscribe tab is
        /// selected until something changes it.
        /// </summary>
        public bool UnsubscribeTab
        {
            get { return unsubscribeTab; }
            set
            {
                unsubscribeTab = value;
                NotifyPropertyChanged("UnsubscribeTab");
            }
        }

        public bool UnsubscribeAll
        {
            get { return unsubscribeAll; }
            set
            {
                unsubscribeAll = value;
                NotifyPropertyChanged("UnsubscribeAll");
            }
        }

        public ICommand UnsubCommand { get; set; }

        public ICommand UnsubAllCommand { get; set; }

        public ICommand MoveInCommand { get; set; }

        public ICommand DeleteUserCommand { get; set; }

        bool unsubAllEnabled = true;
        bool unsubscribeTab = true;

        /// <summary>
        /// This one flag is the shared enabled state re-checked by all four commands in
        /// CanUnsubscribe.
        /// </summary>
        public bool canUnsub = true;

        /// <summary>
        /// All four commands must be non-null Command instances before this is called, because each
        /// is cast and told to raise CanExecuteChanged.
        /// </summary>
        public void CanUnsubscribe(bool value)
        {
            canUnsub = value;
            ((Command)UnsubCommand).ChangeCanExecute();
            ((Command)UnsubAllCommand).ChangeCanExecute();
            ((Command)MoveInCommand).ChangeCanExecute();
            ((Command)DeleteUserCommand).ChangeCanExecute();
        }
    }
}
