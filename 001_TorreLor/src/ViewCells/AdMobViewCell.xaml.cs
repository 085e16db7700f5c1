/*
 * List cell whose layout comes from its XAML, compiled at build time and loaded when the cell is
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.CustomRenderers;

namespace TorreLor.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdMobViewCell : ViewCell
	{
		public AdMobViewCell ()
		{
			InitializeComponent ();
		}
	}
}
