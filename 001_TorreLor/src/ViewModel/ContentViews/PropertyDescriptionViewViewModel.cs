/*
 * Exposes a single property model for a description view and raises a change notice whenever it is
 * replaced.
 */
using TorreLor.Model;

namespace TorreLor.ViewModel.ContentViews
{
    public class PropertyDescriptionViewViewModel : BaseViewModel
    {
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
    }
}
