/*
 * Code-behind for a popup page whose controls and layout all come from its compiled XAML, with no
 * logic added here.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TorreLor.Model;
using TorreLor.CustomRenderers;
using TorreLor.View.ContentViews;

namespace TorreLor.View.Profile
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class InviteGroupMemberPage : PopupPage
	{
		public InviteGroupMemberPage ()
		{
			// Builds the controls defined in XAML; any code that uses a named element must come
			// after this call.
			InitializeComponent ();
		}
	}
}
