/*
 * Chooses the app's start-up page after the user is initialised: the update-version page, the
 * property list, a pending app link, or the login page. InitializeAsync runs these checks in a
 * fixed order, and the first that passes ends the run. Any exception is logged and sent to login.
 * The AppLinkService singleton holds shared state: whether the login path was taken, whether
 * loading finished, and the stored link, which is cleared once handled.
 */
using System;
using System.Threading.Tasks;
using TorreLor.Services;
using TorreLor.Extensions;
using TorreLor.Model;

namespace TorreLor.ViewModel
{
    public class LoadingViewModel : BaseViewModel
    {
        public LoadingViewModel()
        {
            IsBusy = true;
        }

        public bool Initiliazing { get; private set; }

        public async Task InitializeAsync()
        {
            // Re-entrancy guard: a call made while an earlier one is still awaiting returns at
            // once, without navigating.
            if (Initiliazing)
                return;
            try
            {
                Initiliazing = true;
                await UserService.Instance.InitialiseUser();
                var countryDefined = CountryDefined();
                // The && short-circuits, so the version check only runs when CountryDefined is
                // true.
                var upgradeVersion = countryDefined && await UpdateVersionAvailable();
                if (upgradeVersion)
                {
                    await NavigateToUpdateVersionPage();
                    return;
                }
                if (countryDefined && IsUserValidated())
                {
                    await NavigateToPropertyListPage();
                    return;
                }
                if (countryDefined && IsApplinkUri())
                {
                    ProcessApplinkUri();
                    return;
                }

                await NavigateToLoginPage();
            }
            catch (Exception exception)
            {
                await InitializeFailedAsync(exception);
            }
            finally
            {
                // Runs on success, early return or failure, so loading is always marked finished
                // and a later call can run again.
                AppLinkService.Instance.IsLoaded = true;
                Initiliazing = false;
            }
        }

        private async Task InitializeFailedAsync(Exception exception)
        {
            try
            {
                LoggerService.TrackError(exception);
                await NavigateToLoginPage();
            }
            catch (Exception exc)
            {
                LoggerService.TrackError(exc);
            }
        }

        private async Task NavigateToLoginPage()
        {
            // While this flag is set, IsApplinkUri returns false, so a stored link is not
            // processed on later runs.
            AppLinkService.Instance.IsLoginPath = true;
            await NavigationService.NavigateToLoginPage();
        }
        private async Task NavigateToUpdateVersionPage()
        {
            await NavigationService.NavigateToUpdateVersionPage();
        }

        private async Task NavigateToPropertyListPage()
        {
            await UserService.Instance.CheckExistingGlobalProspects();
            await NavigationService.NavigateToPropertyListPage();
        }

        private async Task<bool> UpdateVersionAvailable()
        {
            return await SettingService.Instance.GetUpdateVersion();
        }

        private bool CountryDefined()
        {
            // True only for Undefined or Scotland; any other country skips every branch and falls
            // through to login.
            return PreferencesService.Country == Country.Undefined ||
            PreferencesService.Country == Country.Scotland;
        }

        private bool IsUserValidated()
        {
            return App.User.IsUserValidated();
        }

        private bool IsApplinkUri()
        {
            return AppLinkService.Instance.ApplinkUri != null && !AppLinkService.Instance.IsLoginPath;
        }

        private void ProcessApplinkUri()
        {
            if (AppLinkService.Instance.ApplinkUri.PathAndQuery.ToLower().Contains("/groupinvite"))
            {
                // Group-invite links turn off the invite check before the link is dispatched.
                ShareGroupService.Instance.ShouldCheckInvites = false;
            }
            AppLinkService.Instance.AppLinkRequestReceived(AppLinkService.Instance.ApplinkUri);
            // Cleared after dispatch so the same link is not handled twice.
            AppLinkService.Instance.ApplinkUri = null;
            AppLinkService.Instance.IsLoginPath = false;
        }
    }
}
