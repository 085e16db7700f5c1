using Xamarin.Forms;

namespace TorreLor
{
    /// <summary>
    /// The Shell form of the app's navigation, used only when NavigationService.IsAppShellEnabled.
    /// </summary>
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
