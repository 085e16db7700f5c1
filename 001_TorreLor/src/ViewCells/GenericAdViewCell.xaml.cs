/*
 * Xamarin.Forms list cell; its constructor loads the compiled XAML layout through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericAdViewCell : ViewCell
    {
        public GenericAdViewCell()
        {
            InitializeComponent();
        }
    }
}
