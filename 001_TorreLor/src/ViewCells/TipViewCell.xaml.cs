/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipViewCell : ViewCell
    {
        public TipViewCell()
        {
            // Builds the XAML-declared child views; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
