/*
 * Holds the page count and the selected page that the indicator layout binds to. Each setter
 * stores the value and then calls the base class's NotifyPropertyChanged, with no check for an
 * unchanged value.
 */
using TorreLor.Model;
using TorreLor.ViewModel;
using System.Runtime.CompilerServices;

namespace TorreLor.View.ContentViews
{
    public class PageIndicatorViewModel : BaseViewModel
    {
        private int pageCount = 0;
        private int selectedPage = 0;

        public int PageCount
        {
            get => pageCount; 
            set
            {
                pageCount = value;
                NotifyPropertyChanged();
            }
        }
        
        public int SelectedPage
        {
            get => selectedPage; 
            set
            {
                selectedPage = value;
                NotifyPropertyChanged();
            }
        }
    }
}
