/*
 * Keeps a property model, a Processing flag and a save command for a note view, and CanClick keeps
 * the command's enabled state and Processing opposite to each other.
 */
using TorreLor.Services;
using Xamarin.Forms;
using TorreLor.ViewModel;
using System.Windows.Input;
using TorreLor.Model;
using System.Timers;

namespace TorreLor.ViewModel
{
    internal class NoteOnPropertyViewViewModel : BaseViewModel
    {
        private bool processing;
        public bool Processing
        {
            get
            {
                return processing;
            }
            set
            {
                processing = value;
                NotifyPropertyChanged("Processing");
            }
        }

        private PropertyModel property;
        public PropertyModel Property
        {
            get { return property; }
            set
            {
                property = value;
                NotifyPropertyChanged("Property");
            }
        }
        public ICommand SaveCommand { get; set; }
        /// <summary>
        /// Sets canClick, sets Processing to its opposite, then calls ChangeCanExecute so the
        /// command checks CanExecute again; SaveCommand must already be a Xamarin.Forms Command
        /// when this runs.
        /// </summary>
        public void CanClick(bool value)
        {
            canClick = value;
            Processing = !value;
            ((Command)SaveCommand).ChangeCanExecute();
        }
        /// <summary>
        /// Starts true, so clicks are allowed until CanClick(false) is called.
        /// </summary>
        public bool canClick = true;
    }
}
