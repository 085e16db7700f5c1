/*
 * Hosts the XAML-defined divider layout; the code only loads the component.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.ViewModel.ContentViews;

namespace TorreLor.View.ContentViews
{
    public partial class DividerView : ContentView
    {
        public DividerView()
        {
            InitializeComponent();
        }
    }
}
