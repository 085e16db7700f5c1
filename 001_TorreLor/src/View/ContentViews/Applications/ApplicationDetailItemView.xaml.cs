/*
 * Code-behind for a ViewCell list cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Applications
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationDetailItemView : ViewCell
    {
        public ApplicationDetailItemView()

        {
            // Builds the XAML-declared layout; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
