using Xamarin.Forms.Xaml;

namespace TorreLor.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericAdView
    {
        /// <summary>
        /// Advertising tile of the property list; bound to a GenericAdItemViewModel.
        /// </summary>
        public GenericAdView()
        {
            InitializeComponent();
        }
    }
}
