/*
 * Opens the shared inspection list page with its Enquiries tab active, by passing that tab to the
 * base constructor.
 */
using TorreLor.Model;
using TorreLor.View.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TorreLor.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class InspectionListEnquiriesPage : InspectionListPage
	{
        public InspectionListEnquiriesPage () : base (PropertiesTab.Enquiries)
        {
        }
	}
}
