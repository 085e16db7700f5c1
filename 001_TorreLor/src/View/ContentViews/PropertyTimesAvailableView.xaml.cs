/*
 * Code-behind for a content view whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    public partial class PropertyTimesAvailableView : ContentView
    {
        public PropertyTimesAvailableView()
        {
            InitializeComponent();
        }
    }
}
