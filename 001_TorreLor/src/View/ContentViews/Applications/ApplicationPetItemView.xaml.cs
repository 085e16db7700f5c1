/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Applications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationPetItemView : ViewCell
    {
        public ApplicationPetItemView()
        {
            // Builds the XAML-declared controls, which stay unset until this runs.
            InitializeComponent();
        }
    }
}
