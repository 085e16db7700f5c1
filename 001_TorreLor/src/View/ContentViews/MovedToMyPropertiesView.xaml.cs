/*
 * Code-behind for a XAML content view whose constructor only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MovedToMyPropertiesView : ContentView
    {
        public MovedToMyPropertiesView()
        {
            InitializeComponent();
        }
    }
}
