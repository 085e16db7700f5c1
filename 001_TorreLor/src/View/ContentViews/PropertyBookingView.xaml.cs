/*
 * Code-behind for a XAML-compiled booking content view; the constructor only loads the markup and
 * adds no bindings or handlers of its own.
 */
using System.Reactive.Linq;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.ContentViews;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyBookingView : ContentView
    {

        public PropertyBookingView()
        {
            InitializeComponent();

        }
    }
}
