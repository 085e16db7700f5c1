/*
 * Code-behind for a content view that only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    public partial class PropertyMoveInView : ContentView
    {
        public PropertyMoveInView()
        {
            InitializeComponent();
        }
    }
}
