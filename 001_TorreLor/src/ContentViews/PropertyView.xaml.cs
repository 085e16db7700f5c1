using Xamarin.Forms.Xaml;

namespace TorreLor.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PropertyView
    {
        /// <summary>
        /// Property card of the property list; bound to a PropertyItemViewModel.
        /// </summary>
        public PropertyView()
        {
            InitializeComponent();
        }
    }
}
