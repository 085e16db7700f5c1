using Xamarin.Forms.Xaml;

namespace TorreLor.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveMeInAdView
    {
        /// <summary>
        /// MoveMeIn sign-up tile of the property list; bound to a MoveMeInAdItemViewModel.
        /// </summary>
        public MoveMeInAdView()
        {
            InitializeComponent();
        }
    }
}
