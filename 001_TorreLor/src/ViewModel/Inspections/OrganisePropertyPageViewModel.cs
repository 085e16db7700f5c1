/*
 * Backs a property page whose one action sends the user to upgrade. When ShowSubscriptionTypesPage
 * is true it opens the in-app subscription types page; otherwise it opens a rewards advert's web
 * link in the external browser. IsLoading serves both as a busy flag for the view and as a guard
 * that drops taps while a previous run is still in progress.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Inspections
{
    using Extensions;
    using Model;
    using Services;
    using View;

    public class OrganisePropertyPageViewModel : BaseNavigationPageViewModel
    {
        private PropertyModel property;
        private bool isLoading;

        public PropertyModel Property
        {
            get => this.property;
            set
            {
                this.property = value;
                NotifyPropertyChanged(nameof(Property));
            }
        }

        public bool IsLoading
        {
            get => this.isLoading;
            set
            {
                this.isLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }

        public Command UpgradeInsightsCommand { get; }

        public OrganisePropertyPageViewModel(BindableObject page) : base(page)
        {
            this.UpgradeInsightsCommand = new Command(ExecuteUpgradeInsightsCommand);
        }

        private async void ExecuteUpgradeInsightsCommand()
        {
            // A second tap that arrives before the first finishes returns here, so at most one
            // navigation or browser launch runs at a time.
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;

            try
            {
                // Open native subscription page, or open the rewards webpage
                if (ShowSubscriptionTypesPage)
                {
                    await NavigationService.NavigateTo(new SubscriptionTypesPage("src=app-organise-property"), true);
                }
                else
                {
                    var ad = await App.TipService.GetTip(TipType.FENLATIARewardsAd);
                    if (ad == null)
                    {
                        // Returning inside the try still runs the finally block, so IsLoading is
                        // reset even when no advert is found.
                        return;
                    }

                    // The advert link is tagged for the search screen; swapping the src value
                    // marks the visit as coming from this page instead.
                    var redirectUrl = ad.RedirectURL.Replace("src=app-search", "src=app-organise-property");

                    await OpenBrowser(redirectUrl);
                }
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
                if (uri.IsEmpty())
                {
                    return;
                }

                LoggerService.TrackEvent(nameof(OpenBrowser), new System.Collections.Generic.Dictionary<string, string>()
                {
                    { "uri", uri }
                });

                // Failures in logging or opening the browser are caught and logged, so callers
                // awaiting this method never receive an exception from it.
                await Browser.OpenAsync(uri, BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
