/*
 * Backs the page for a single application: it holds the ApplicationData to show and an upgrade
 * command. That command either opens SubscriptionTypesPage or opens a tip's redirect link in the
 * external browser. IsLoading doubles as the command's re-entry guard and is cleared in finally.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Applications
{
    internal class ApplicationPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }

        private ApplicationData applicationData;
        public ApplicationData ApplicationData
        {
            get => applicationData;
            set
            {
                applicationData = value;
                NotifyPropertyChanged(nameof(ApplicationData));
            }
        }

        public Command UpgradeInsightsCommand { get; }

        public ApplicationPageViewModel(BindableObject page) : base(page)
        {
            UpgradeInsightsCommand = new Command(ExecuteUpgradeInsightsCommand);
        }

        private async void ExecuteUpgradeInsightsCommand()
        {
            // A second tap while the first run is in progress is ignored.
            if (IsLoading)
                return;
            IsLoading = true;
            try
            {
                // When ShowSubscriptionTypesPage is set the method navigates and returns without
                // fetching a tip.
                if (ShowSubscriptionTypesPage)
                {
                    await NavigationService.NavigateTo(new SubscriptionTypesPage("src=app-application"));
                    return;
                }

                var tipLauchURL = await App.TipService.GetTip(TipType.FENLATIARewardsAd);
                if (tipLauchURL == null)
                    return;

                // Rewrites the src value, so "...?src=app-search&x=1" becomes
                // "...?src=app-application&x=1", matching the src given to the subscription page;
                // a link without that text is used unchanged.
                var uri = tipLauchURL.RedirectURL.Replace("src=app-search", "src=app-application");
                await OpenBrowser(uri);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public async Task OpenBrowser(string uri)
        {
            try
            {
                // An empty uri is skipped without logging; otherwise the uri is recorded as an
                // event before the external browser opens, and any failure is logged rather than
                // thrown.
                if (uri.IsEmpty())
                    return;

                LoggerService.TrackEvent(nameof(OpenBrowser), new Dictionary<string, string> { { nameof(uri), uri } });
                await Browser.OpenAsync(uri, BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
