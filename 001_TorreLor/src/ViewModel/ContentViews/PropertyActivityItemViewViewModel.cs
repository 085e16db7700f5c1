/*
 * Wraps one property activity item as a bindable property, so the view updates whenever the item
 * is replaced.
 */
using TorreLor.Model;

namespace TorreLor.ViewModel.ContentViews
{
    public class PropertyActivityItemViewViewModel : BaseViewModel
    {
        private PropertyActivityItemModel propertyActivityItem;

        public PropertyActivityItemModel PropertyActivityItem
        {
            get { return propertyActivityItem; }
            set
            {
                propertyActivityItem = value;
                NotifyPropertyChanged("PropertyActivityItem");
            }
        }
    }
}
