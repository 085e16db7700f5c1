using Xamarin.Forms.Xaml;

namespace TorreLor.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyView
    {
        /// <summary>
        /// Blank entry for items the property list does not know.
        /// </summary>
        public EmptyView()
        {
            InitializeComponent();
        }
    }
}
