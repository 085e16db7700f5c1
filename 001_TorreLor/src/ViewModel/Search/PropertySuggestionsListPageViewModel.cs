using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmHelpers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.ViewModel.Search
{
	/// <summary>
	/// SmartFind suggestions: the suggested listings, and the booking and open commands the page
	/// supplies for each row.
	/// </summary>
	public class PropertySuggestionsListPageViewModel : BaseNavigationPageViewModel
	{
		private bool isLoading;
		private List<PropertyModel> propertyList;
		private ObservableRangeCollection<PropertyModel> observablePropertyList = new ObservableRangeCollection<PropertyModel>();
		private Command<PropertyModel> bookingCommand;
		private Command<PropertyModel> navigateCommand;

		public bool IsLoading
		{
			get { return isLoading; }
			set
			{
				if (isLoading != value)
				{
					isLoading = value;
					NotifyPropertyChanged(nameof(IsLoading));
				}
			}
		}

		/// <summary>
		/// The suggestions as loaded; the header counts them.
		/// </summary>
		public List<PropertyModel> PropertyList
		{
			get { return propertyList; }
			set
			{
				propertyList = value;
				NotifyPropertyChanged(nameof(PropertyList));
				NotifyPropertyChanged(nameof(HeaderText));
			}
		}

		/// <summary>
		/// The rows the list shows; the page may swap in a new collection to make the list rebind.
		/// </summary>
		public ObservableRangeCollection<PropertyModel> ObservablePropertyList
		{
			get { return observablePropertyList; }
			set
			{
				observablePropertyList = value;
				NotifyPropertyChanged(nameof(ObservablePropertyList));
			}
		}

		public string HeaderText
		{
			get
			{
				var count = PropertyList?.Count ?? 0;
				if (count == 0)
					return "SmartFind has no suggestions for you yet";

				return $"SmartFind found {count} {(count == 1 ? "property" : "properties")} you might like";
			}
		}

		public Command<PropertyModel> BookingCommand
		{
			get { return bookingCommand; }
			set
			{
				bookingCommand = value;
				NotifyPropertyChanged(nameof(BookingCommand));
			}
		}

		public Command<PropertyModel> NavigateCommand
		{
			get { return navigateCommand; }
			set
			{
				navigateCommand = value;
				NotifyPropertyChanged(nameof(NavigateCommand));
			}
		}

		public Command UpgradeInsightsCommand { get; }

		public PropertySuggestionsListPageViewModel(BindableObject page) : base(page)
		{
			UpgradeInsightsCommand = new Command(ExecuteUpgradeInsightsCommand);
		}

		/// <summary>
		/// Opens the rewards upgrade, as the search list and property page do; repeated taps are
		/// ignored while one runs.
		/// </summary>
		private async void ExecuteUpgradeInsightsCommand()
		{
			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
				if (ShowSubscriptionTypesPage)
				{
					await NavigationService.NavigateTo(new SubscriptionTypesPage("src=app-suggestions-property-card"), true);
					return;
				}

				var tip = await App.TipService.GetTip(TipType.FENLATIARewardsAd);
				if (tip == null)
					return;

				var upgradeURL = tip.RedirectURL.Replace("src=app-search", "src=app-suggestions-property-card");
				await OpenBrowser(upgradeURL);
			}
			catch (Exception e)
			{
				LoggerService.TrackError(e);
			}
			finally
			{
				IsBusy = false;
			}
		}

		private async Task OpenBrowser(string uri)
		{
			if (uri.IsEmpty())
				return;

			LoggerService.TrackEvent("OpenBrowser", new Dictionary<string, string>
			{
				{ "uri", uri }
			});
			await Browser.OpenAsync(uri, BrowserLaunchMode.External);
		}
	}
}
