/*
 * Holds a single PropertyModel for the routine-inspection edit view and raises a change
 * notification on every assignment.
 */
using TorreLor.Model;
using TorreLor.Services;

namespace TorreLor.ViewModel.ContentViews
{
    class EditRoutineInspectionViewViewModel : BaseViewModel
    {
        private PropertyModel property;

        public PropertyModel Property
        {
            get { return property; }
            set { property = value; NotifyPropertyChanged("Property"); }
        }
    }
}
