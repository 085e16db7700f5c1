/*
 * Xamarin.Forms list cell whose content is defined in its build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveMeInAdViewCell : ViewCell
    {
    	public MoveMeInAdViewCell ()
    	{
    		// Creates the cell's content from its XAML.
    		InitializeComponent ();
    	}
    }
}
