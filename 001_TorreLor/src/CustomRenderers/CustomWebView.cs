/*
 * WebView subclass that adds no members, so it behaves as a plain WebView.
 */
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
	public class CustomWebView : WebView
	{
		public CustomWebView()
		{
		}
	}
}
