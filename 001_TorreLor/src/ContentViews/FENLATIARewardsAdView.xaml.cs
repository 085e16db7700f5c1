/*
 * Code-behind for a view whose layout is compiled from its XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace TorreLor.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class FENLATIARewardsAdView
    {
        public FENLATIARewardsAdView()
        {
            // Builds the XAML-declared elements; run it before touching them.
            InitializeComponent();
        }
    }
    
}
