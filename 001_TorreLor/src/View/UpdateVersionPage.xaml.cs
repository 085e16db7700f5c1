/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in compiled XAML.
 */
using TorreLor.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateVersionPage : ContentPage
    {
        public UpdateVersionPage()
        {
            // Creates the XAML-declared controls; none exist before this call.
            InitializeComponent();
        }
    }
}
