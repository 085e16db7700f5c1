/*
 * Code-behind that only loads the XAML-defined menu title layout.
 */
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuTitleView
    {
		public MenuTitleView()
		{
			InitializeComponent();
		}
	}
}
