/*
 * Code-behind that only loads the page's layout defined in XAML.
 */
using Xamarin.Forms;

namespace TorreLor.Views
{
    public partial class RegistrationPage : ContentPage
    {
        public RegistrationPage()
        {
            InitializeComponent();
        }
    }
}
