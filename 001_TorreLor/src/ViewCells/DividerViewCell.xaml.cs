/*
 * A XAML-compiled cell whose MainGrid binds to its parent's data rather than the cell's own item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TorreLor.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DividerViewCell : ViewCell
	{
		public DividerViewCell ()
		{
			InitializeComponent ();
		}
		protected override void OnParentSet()
		{
			base.OnParentSet();
			// When the cell is detached, Parent is null and the grid's context is cleared.
			MainGrid.BindingContext= Parent?.BindingContext;
		}
	}
}
