/*
 * A list row cell whose layout comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Applications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationPersonalReferenceItemView : ViewCell
    {
        public ApplicationPersonalReferenceItemView()
        {
            // Creates the controls declared in XAML, so none of them exist until this runs.
            InitializeComponent();
        }
    }
}
