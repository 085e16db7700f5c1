/*
 * Cell for list views, its layout defined wholly in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Applications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationEmploymentDetailItemView : ViewCell
    {
        public ApplicationEmploymentDetailItemView()
        {
            // Builds the XAML-defined child elements.
            InitializeComponent();
        }
    }
}
