/*
 * List cell with no logic of its own; its XAML declares all content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Applications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationIdentityItemView : ViewCell
    {
        public ApplicationIdentityItemView()
        {
            // Without this the cell stays empty.
            InitializeComponent();
        }
    }
}
