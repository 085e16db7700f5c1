/*
 * Exposes a property model for a price row view and notifies the view when it is replaced.
 */
using TorreLor.Model;

namespace TorreLor.ViewModel.ContentViews
{
    public class PropertyPriceRowViewViewModel : BaseViewModel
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
