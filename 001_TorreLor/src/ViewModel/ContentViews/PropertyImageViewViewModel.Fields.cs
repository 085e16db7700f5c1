using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    public partial class PropertyImageViewViewModel
    {
        /// <summary>
        /// Backing field of StatusBackgroundColor; grey until the view passes its bound colour.
        /// </summary>
        private Color statusBackgroundColor = Model.Colors.Grey;
    }
}
