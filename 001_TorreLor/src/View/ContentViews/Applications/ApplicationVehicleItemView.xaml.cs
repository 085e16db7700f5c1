/*
 * A Xamarin.Forms list cell whose layout comes entirely from its build-compiled XAML.
 */
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews.Applications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationVehicleItemView : ViewCell
    {
        public ApplicationVehicleItemView()
        {
            // Builds the XAML-declared child views; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
