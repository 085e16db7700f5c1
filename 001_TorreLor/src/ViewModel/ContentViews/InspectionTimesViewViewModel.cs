/*
 * Backs an inspection-times view with a property model and one command. The command either
 * navigates to a subscription page or looks up a rewards tip and opens its redirect URL in the
 * external browser. IsLoading blocks repeat taps while a run is in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.ViewModel.ContentViews
{
    internal class InspectionTimesViewViewModel : BaseViewModel
    {
        private bool isLoading;

        private OrganisePropertyModel orgProperty;
        private bool showTimes;

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
	            isLoading = value;
				NotifyPropertyChanged("IsLoading");
            }
        }
        public OrganisePropertyModel OrgProperty
        {
            get { return orgProperty; }
            set
            {
                orgProperty = value;
                NotifyPropertyChanged("OrgProperty");
            }
        }

        public bool ShowTimes
        {
            get {
                return showTimes;
            }
            set
            {
                showTimes = value;
                NotifyPropertyChanged("ShowTimes");
            }
        }
	
		
		public Command UpgradeInsightsCommand { get; }

        public InspectionTimesViewViewModel()
        {
	        UpgradeInsightsCommand = new Command(ExecuteUpgradeInsightsCommand);
        }
		
		
		
		/// <summary>
		/// The IsLoading check and the finally reset make sure only one run happens at a time, even
		/// on early returns and errors.
		/// </summary>
		private async void ExecuteUpgradeInsightsCommand()
		{
			if (IsLoading)
				return;

			IsLoading = true;

			try
			{
				// When the inherited ShowSubscriptionTypesPage flag is set, navigation replaces
				// the tip lookup entirely.
				if (ShowSubscriptionTypesPage)
				{
					await NavigationService.NavigateTo(new SubscriptionTypesPage("src=app-inspection-times"), true);
					return;
				}

				var tips = await App.TipService.GetTip(TipType.FENLATIARewardsAd);
				if (tips == null)
					return;

				// This swaps the source tag in the tip's URL so that the destination records the
				// click as coming from this view.
				var redirectUrl = tips.RedirectURL.Replace("src=app-search", "src=app-inspection-times");
				await OpenBrowser(redirectUrl);
			}
			catch (Exception exception)
			{
				LoggerService.TrackError(exception);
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
				// An empty URI is ignored before any event is logged or the browser is opened.
				if (uri.IsEmpty())
					return;

				LoggerService.TrackEvent("OpenBrowser", new Dictionary<string, string>
				{
					{"uri", uri}
				});

				await Browser.OpenAsync(uri, BrowserLaunchMode.External);
			}
			catch (Exception exception)
			{
				LoggerService.TrackError(exception);
			}
		}
		
    }
}
