/*
 * Xamarin.Forms list cell whose content is built from its compiled XAML when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyViewCell : ViewCell
    {
        public EmptyViewCell()
        {
            InitializeComponent();
        }
    }
}
