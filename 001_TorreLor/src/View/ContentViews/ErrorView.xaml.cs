/*
 * A content view whose constructor only calls InitializeComponent to build its layout.
 */
using Xamarin.Forms;

namespace TorreLor.View.ContentViews
{
	public partial class ErrorView : ContentView
	{
		public ErrorView()
		{
			InitializeComponent();
		}
	}
}
