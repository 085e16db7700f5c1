/*
 * Carries the PropertyModel a contact-agent view works with and a bound AddUpdateEnquiryOnSend
 * flag. Both setters raise a change event on every assignment, even when the value is unchanged.
 */
using TorreLor.Model;

namespace TorreLor.ViewModel.ContentViews
{
    public class ContactAgentViewViewModel : BaseViewModel
    {
        private PropertyModel property;
        public PropertyModel Property
        {
            get => property;
            set
            {
                property = value;
                NotifyPropertyChanged(nameof(Property));
            }
        }

        private bool addUpdateEnquiryOnSend;
        public bool AddUpdateEnquiryOnSend
        {
            get => addUpdateEnquiryOnSend;
            set
            {
                addUpdateEnquiryOnSend = value;
                NotifyPropertyChanged(nameof(AddUpdateEnquiryOnSend));
            }
        }
    }
}
