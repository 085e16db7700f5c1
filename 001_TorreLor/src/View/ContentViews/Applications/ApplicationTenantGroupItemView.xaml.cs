/*
 * Xamarin.Forms list cell whose layout comes entirely from its XAML, compiled at build time.
 */
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Applications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationTenantGroupItemView : ViewCell
    {
        public ApplicationTenantGroupItemView()
        {
            // Builds the XAML-defined children; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
