/*
 * Code-behind that only loads the page's layout defined in XAML.
 */
namespace TorreLor.Views
{
    public partial class MenuPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }
    }
}
