/*
 * Bindable state for a connection summary page: a loading flag, an image height and a back
 * command. Each setter raises change notification only when the value actually changes. The
 * constructor hides the base class's back button.
 */
using TorreLor.Model;
using TorreLor.View.MoveIn;
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    public class MoveInConnectionSummaryPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        double imageHeight;
        public double ImageHeight
        {
            get
            {
                return imageHeight;
            }
            set
            {
                // A plain != comparison on double: assigning the same height raises nothing, but
                // NaN is never equal to itself, so it would notify on every assignment.
                if(imageHeight != value)
                {
                    imageHeight = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        private Command page_OnBackClicked;
        public Command Page_OnBackClicked
        {
            get { return page_OnBackClicked; }
            set
            {
                if (page_OnBackClicked != value)
                {
                    page_OnBackClicked = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public MoveInConnectionSummaryPageViewModel(BindableObject page) : base(page)
        {
            // Set after the base constructor has run, so it overrides whatever value the base gave
            // IsBackVisible.
            this.IsBackVisible = false;
        }
    }
}
