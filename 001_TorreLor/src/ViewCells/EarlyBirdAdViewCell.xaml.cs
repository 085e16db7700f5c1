/*
 * Defines a list cell whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EarlyBirdAdViewCell : ViewCell
    {
        public EarlyBirdAdViewCell()
        {
            // Builds the cell's views from its XAML markup.
            InitializeComponent();
        }
    }
}
