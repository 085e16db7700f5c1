/*
 * Exposes the app version as "version (build)" and the application name for binding.
 */
using TorreLor.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.ViewModel
{
    public class AboutPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Version 2.1 with build 45 gives "2.1 (45)".
        /// </summary>
        public string VersionName =>
            VersionTracking.CurrentVersion + " (" + VersionTracking.CurrentBuild + ")";

        public string ApplicationName => Culture.ApplicationName;

        public AboutPageViewModel(BindableObject page) : base(page)
        {
            
        }

    }
}
