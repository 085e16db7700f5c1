/*
 * Offers a single command that opens the app's store listing so the user can update: the Play
 * Store on Android and the App Store otherwise. Failures to launch are logged and not shown to the
 * user.
 */
using System.Threading.Tasks;
using TorreLor.Services;
using MvvmHelpers.Commands;
using Xamarin.Essentials;

namespace TorreLor.ViewModel
{
    public class UpdateVersionPageViewModel
    {
        public AsyncCommand UpdateAppCommand { get; }

        public UpdateVersionPageViewModel()
        {
            // AsyncCommand awaits the task, so the launch runs through the try/catch in
            // ExcuteUpdateCommand.
            UpdateAppCommand = new AsyncCommand(new System.Func<Task>(ExcuteUpdateCommand));
        }

        private async Task ExcuteUpdateCommand()
        {
            try
            {
                // Chooses the URL by platform: Android gets the Play Store link and every other
                // platform gets the App Store link.
                await Launcher.OpenAsync(DeviceInfoService.IsAndroid ? "https://play.google.com/store/apps/details?id=YOUR_ANDROID_PACKAGE_NAME" : "https://apps.apple.com/au/app/tenantapp-properties-for-rent/idYOUR_APP_STORE_ID");
            }
            catch (System.Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
