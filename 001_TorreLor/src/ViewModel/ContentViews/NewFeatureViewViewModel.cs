/*
 * Holds a ShowMe command and a canShowMe flag. CanShowMe stores the flag and makes the command
 * re-query it, so ShowMeCommand must already be a Xamarin.Forms Command.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    internal class NewFeatureViewViewModel : BaseViewModel
    {
        public ICommand ShowMeCommand { get; set; }

        public bool canShowMe = true;

        public void CanShowMe(bool value)
        {
            canShowMe = value;
            ((Command)ShowMeCommand).ChangeCanExecute();
        }

        public NewFeatureViewViewModel()
            : base()
        {
        }
    }
}
