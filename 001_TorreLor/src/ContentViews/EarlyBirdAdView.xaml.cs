using Xamarin.Forms.Xaml;

namespace TorreLor.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EarlyBirdAdView
    {
        /// <summary>
        /// Early Bird sign-up tile of the property list; bound to an EarlyBirdAdItemViewModel.
        /// </summary>
        public EarlyBirdAdView()
        {
            InitializeComponent();
        }
    }
}
