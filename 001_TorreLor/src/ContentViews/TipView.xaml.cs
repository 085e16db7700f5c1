using Xamarin.Forms.Xaml;

namespace TorreLor.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TipView
    {
        /// <summary>
        /// Tip tile of the property list; bound to a TipItemViewModel.
        /// </summary>
        public TipView()
        {
            InitializeComponent();
        }
    }
}
