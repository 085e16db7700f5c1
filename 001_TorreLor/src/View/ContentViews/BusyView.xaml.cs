/*
 * Loads the XAML-defined busy view; the constructor does nothing beyond initialising the markup.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    public partial class BusyView : ContentView
    {
        public BusyView()
        {
            InitializeComponent();
        }
    }
}
