/*
 * Displays a document page built from raw image bytes, loading them into the XAML-declared
 * imgDocument image.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Applications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationDocumentView : ContentPage
    {
        public ApplicationDocumentView(byte[] byteArray)
        {
            InitializeComponent();
            var stream = new System.IO.MemoryStream(byteArray);
            // The lambda returns the one stream created above, not a fresh stream per call.
            imgDocument.Source = ImageSource.FromStream(() => stream);
        }
        public Image DocumentImage { get; set; }
    }
}
