/*
 * Code-behind that only loads the XAML-defined line view layout.
 */
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LineView
    {
		public LineView()
		{
			InitializeComponent();
        }
	}
}
