/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FENLATIARewardsAdViewCell : ViewCell
    {
		public FENLATIARewardsAdViewCell()
        {
            // Builds the XAML-defined controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
