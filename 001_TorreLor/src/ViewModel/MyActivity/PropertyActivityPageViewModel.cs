/*
 * Shows one property's activity history, newest first, together with an upgrade prompt. Property
 * must be set before GetDevicePropertyActivityAsync runs, because that method fetches all activity
 * and keeps only the items whose PropertyID matches. SaveActivityItem sends an edited item to
 * ActivityService, then swaps it into the local collection by ID. The upgrade command opens either
 * the subscription page or an external link taken from a tip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using TorreLor.Model;
using TorreLor.Services;
using System.Net.Http;
using TorreLor.View;
using Xamarin.Forms;
using TorreLor.Extensions;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Helpers;
using TorreLor.Helpers;

namespace TorreLor.ViewModel.MyActivity
{
    public class PropertyActivityPageViewModel : BaseNavigationPageViewModel
    {
        #region Public Properties

        bool isLoading;
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                isLoading = value;
                NotifyPropertyChanged("IsLoading");
            }
        }

        bool isExpanded;
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }

        PropertyModel property;
        public PropertyModel Property
        {
            get
            {
                return property;
            }
            set
            {
                property = value;
                NotifyPropertyChanged("Property");
            }
        }

		/// <summary>
		/// Each read builds a new collection sorted by DateAddedUTC, newest first. It stores that
		/// collection as the backing field and returns it without raising a notification, so two
		/// reads return different instances.
		/// </summary>
		public ObservableCollection<PropertyActivityItemModel> ActivityItems
		{
			get
			{
				return activityItems = new ObservableCollection<PropertyActivityItemModel>(activityItems.OrderByDescending(x => x.DateAddedUTC).ToList());
			}
			set
			{
				activityItems = value;
				NotifyPropertyChanged("ActivityItems");
			}
		}

        public Command UpgradeInsightsCommand { get; }
        #endregion

        #region Private Properties

        ObservableCollection<PropertyActivityItemModel> activityItems;

        #endregion

        #region Constructors

        public PropertyActivityPageViewModel(BindableObject page) : base(page)
        {
            UpgradeInsightsCommand = new Command(ExecuteUpgradeInsightsCommand);
            ActivityItems = new ObservableCollection<PropertyActivityItemModel>();
            // Registers a lock-based callback so the binding engine can reach the collection from
            // other threads.
            BindingBase.EnableCollectionSynchronization(ActivityItems, null, ObservableCollectionCallback);
        }

        public async Task SaveActivityItem(PropertyActivityItemModel paItem)
        {
            try
            {
                await ActivityService.Instance.Update(paItem);

                // Matches on ID. If no item matches, itemToRemove is null and Remove takes nothing
                // out, so the saved item is simply added.
                PropertyActivityItemModel itemToRemove = ActivityItems.Where(ai => ai.ID == paItem.ID).FirstOrDefault();
                ActivityItems.Remove(itemToRemove);

                ActivityItems.Add(paItem);
                // Assigning through the setter raises ActivityItems, so the view re-reads the list
                // in its new order.
                ActivityItems = new ObservableCollection<PropertyActivityItemModel>(ActivityItems.OrderByDescending(ai => ai.DateAddedUTC));               
            }
            catch (Exception ex)
            {
                // If ActivityService.Update throws, the local collection is left unchanged.
                LoggerService.TrackError(ex);
            }
        }


        #endregion

        #region Public Methods

        public async Task GetDevicePropertyActivityAsync()
        {
            try
            {
                var activity = await ActivityService.Instance.GetAll(false);
                // Throws if Property is null; the exception is logged below and ActivityItems
                // keeps its old contents.
                List<PropertyActivityItemModel> paList = activity.Where(x => x.PropertyID == Property.ID).ToList();

                ActivityItems = new ObservableCollection<PropertyActivityItemModel>(paList);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Runs each read or write the binding engine requests while holding a lock on the
        /// collection, so those accesses do not overlap.
        /// </summary>
        void ObservableCollectionCallback(System.Collections.IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {

            // `lock` ensures that only one thread access the collection at a time
            lock (collection)
            {
                if (accessMethod != null)
                    accessMethod();
            }
        }

        #endregion

        /// <summary>
        /// IsLoading blocks a second tap while the first is still running. The early returns inside
        /// try still pass through finally, which clears the flag.
        /// </summary>
        async void ExecuteUpgradeInsightsCommand()
        {
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;

            try
            {
                if (ShowSubscriptionTypesPage)
                {
                    await NavigationService.NavigateTo(new SubscriptionTypesPage("src=app-activity-property-details"), true);
                    return;
                }

                var tip = await App.TipService.GetTip(TipType.FENLATIARewardsAd);
                if (tip == null)
                {
                    return;
                }

                // Changes only the src tag of the tip's link, so the opened page records the
                // property-card source instead of the search source.
                var browserUri = tip.RedirectURL.Replace("src=app-search", "src=app-search-property-card");
                await OpenBrowser(browserUri);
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
                // An empty uri returns quietly without logging or opening anything.
                if (uri.IsEmpty())
                {
                    return;
                }

                // The event is logged before the browser opens, so it is recorded even if the
                // launch then fails.
                LoggerService.TrackEvent(nameof(OpenBrowser), new Dictionary<string, string> { { "uri", uri } });
                await Browser.OpenAsync(uri, BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
