/*
 * Lists the paid subscription tiers so the user can pick one, and drives the upgrade flow.
 * OnAppearingAsync loads the user's current tier, then the redirect URL, then builds the tier
 * items once per instance, and finally raises notifications for the derived properties. Selecting
 * a tier leaves exactly one item flagged IsSelected; SelectedItem, the button colour and the
 * button text are all derived from that flag. The upgrade command takes the first matching path:
 * account creation for guests, then in-app purchase, then the upgrade page, and otherwise opening
 * the redirect URL in the external browser. IsBusy serves as both the loading state and the
 * command's re-entry guard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.ItemViewModels;
using TorreLor.Model;
using TorreLor.Services;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreLor.ViewModel
{
    public class SubscriptionTypesPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Set only when the tip service reports rewards; otherwise it keeps its prior value, which
        /// is null the first time.
        /// </summary>
        private string redirectURL;
        private bool subscriptionTypesInitialized;
        private bool isSubscriptionUpgradeEnabled;
        private bool inAppPurchaseEnabled;
        private Color maroon;
        /// <summary>
        /// Backing field for FreeSubscriptionDetails; assigning it directly skips the change
        /// notification.
        /// </summary>
        public SubscriptionTypeItemViewModel freeSubscriptionDetails;

        public SubscriptionTypeItemViewModel SelectedItem
        {
            get
            {
                // First item flagged IsSelected, or null when none is; button colour and text fall
                // back on null.
                return SubscriptionTypes.FirstOrDefault(i => i.IsSelected);
            }
        }

        public Color UpgradeButtonBackgroundColor
        {
            get
            {
                // Falls back to maroon when no tier is selected.
                return SelectedItem?.SubscriptionColor ?? maroon;
            }
        }

        public string UpgradeButtonString
        {
            get { return GetUpgradeButtonString(); }
        }

        public string MembershipFrequencyString
        {
            get { return GetMembershipFrequencyString(); }
        }

        public ObservableCollection<SubscriptionTypeItemViewModel> SubscriptionTypes { get; }

        public Command UpgradeCommand { get; }
        public Command<SubscriptionTypeItemViewModel> SelectSubscriptionCommand { get; }

        public bool IsUpgradeButtonVisible
        {
            get
            {
                // The button is hidden only for users already on Ultimate.
                return CurrentSubscriptionType != FENLATIAProfileSubscriptionType.Ultimate;
            }
        }

        public FENLATIAProfileSubscriptionType CurrentSubscriptionType { get; set; }

        public SubscriptionTypeItemViewModel FreeSubscriptionDetails
        {
            get
            {
                return freeSubscriptionDetails;
            }
            set
            {
                freeSubscriptionDetails = value;
                NotifyPropertyChanged("FreeSubscriptionDetails");
            }
        }

        public string Src { get; set; }


        public SubscriptionTypesPageViewModel(BindableObject page, string src)
            : base(page)
        {
            maroon = Color.FromHex("420114");
            SubscriptionTypes = new ObservableCollection<SubscriptionTypeItemViewModel>();
            Src = src;
            UpgradeCommand = new Command(new Action(ExecuteUpgradeCommand));
            SelectSubscriptionCommand = new Command<SubscriptionTypeItemViewModel>(new Action<SubscriptionTypeItemViewModel>(ExecuteSelectSubscriptionCommand));
            // Starts busy, so upgrade taps are ignored until OnAppearingAsync clears the flag.
            IsBusy = true;
        }

        private async void ExecuteUpgradeCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Guests are sent to account creation with true, and no upgrade path runs.
                if (App.User.IsGuestUser())
                {
                    await UserService.Instance.CreateAccount(true);
                    return;
                }

                if (inAppPurchaseEnabled)
                {
                    await PurchaseProduct();
                    return;
                }

                if (isSubscriptionUpgradeEnabled)
                {
                    await NavigationService.NavigateTo(new View.SubscriptionUpgradePage());
                    return;
                }

                // The lookbehind and lookahead replace only the text between "highlight=" and
                // "&src=". For example, "...?highlight=Free&src=app" with Gold selected becomes
                // "...?highlight=Gold&src=app". If either marker is missing, the URL is unchanged.
                // A null redirectURL throws here, and the catch logs it.
                var url = Regex.Replace(redirectURL, @"(?<=highlight=).*(?=&src=)", SelectedItem.SubscriptionDetails.SubscriptionType.ToString());
                await OpenBrowser(url);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task PurchaseProduct()
        {
            // Connects, confirms the store knows the product, then buys and consumes it.
            // DisconnectAsync in finally runs on every exit, including the early returns.
            var billing = CrossInAppBilling.Current;
            try
            {
                // Only the selected tier's ProductName is requested.
                var productIds = new[] { SelectedItem.SubscriptionDetails.ProductName };
                var connected = await billing.ConnectAsync();

                if (!connected)
                    return;

                var products = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
                // No purchase is started when the store returns no product info for the id.
                if (products.IsEmpty()) return;

                await PurchaseAndConsume(productIds);
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        private async Task CheckPendingPurchasesAndConsume(string[] productIds)
        {
            var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);
            if (purchases != null && purchases.Any(p => p.ProductId == productIds.FirstOrDefault()))
            {
                var existingPurchase = purchases.FirstOrDefault(p => p.ProductId == productIds.FirstOrDefault());
                await CrossInAppBilling.Current.ConsumePurchaseAsync(productIds.FirstOrDefault(), existingPurchase.TransactionIdentifier);
            }
        }

        private async Task PurchaseAndConsume(string[] productIds)
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                // Buys the first id as a consumable in-app item, not as a store subscription.
                var purchase = await billing.PurchaseAsync(productIds.FirstOrDefault(), ItemType.InAppPurchase);

                // A null or not-yet-purchased result (for example cancelled or pending) returns
                // without consuming anything.
                if (purchase == null || purchase.State != PurchaseState.Purchased)
                    return;

                var consumedItem = await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, purchase.TransactionIdentifier);
                // Throwing here routes a failed consume into the catch below, which logs it.
                if (!consumedItem)
                    throw new Exception("Could not consume Purchase");
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        /// <summary>
        /// Order matters: CurrentSubscriptionType must be loaded before
        /// InitializeSubscriptionTypes, which compares each tier against it. The four notifications
        /// follow because those properties have no setters of their own.
        /// </summary>
        public async Task OnAppearingAsync()
        {
            IsBusy = true;
            try
            {
                LoadCurrentSubscription();
                await LoadRedirectURL();
                await InitializeSubscriptionTypes();
                NotifyPropertyChanged("UpgradeButtonBackgroundColor");
                NotifyPropertyChanged("UpgradeButtonString");
                NotifyPropertyChanged("IsUpgradeButtonVisible");
                NotifyPropertyChanged("MembershipFrequencyString");
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadRedirectURL()
        {
            // When rewards are not available, redirectURL is left as it was.
            if (App.TipService.HasFENLATIARewards)
            {
                var ad = await App.TipService.GetTip(TipType.FENLATIARewardsAd);
                // Replaces the literal "src=app-search" with Src as a whole. For example, Src
                // "src=settings" yields "...&src=settings", which keeps the "&src=" marker the
                // upgrade regex needs. A Src without that prefix makes the later regex leave the
                // URL unchanged.
                redirectURL = ad.RedirectURL.Replace("src=app-search", Src);
            }
        }

        private void LoadCurrentSubscription()
        {
            CurrentSubscriptionType = App.User.FENLATIAProfileSubscriptionType;
        }

        private async Task InitializeSubscriptionTypes(bool forceReload = false)
        {
            try
            {
                // Skips the rebuild after the first successful build. A forced reload appends new
                // items without clearing SubscriptionTypes.
                if (!forceReload && subscriptionTypesInitialized)
                    return;
                await App.SubscriptionService.GetSubscriptionTypes();
                var cardDetails = await App.SubscriptionService.GetSubscriptionCardDetails();
                // Maps each tier to its inclusions, and the same full map is handed to every item.
                Dictionary<FENLATIAProfileSubscriptionType, List<FENLATIAProfileSubscriptionInclusionDetails>> inclutionDetails = new Dictionary<FENLATIAProfileSubscriptionType, List<FENLATIAProfileSubscriptionInclusionDetails>>();
                foreach (var subscriptionCard in cardDetails)
                {
                    // Dictionary.Add throws on a tier that appears twice. The catch below logs it
                    // and leaves subscriptionTypesInitialized false, so the next appearance
                    // retries.
                    inclutionDetails.Add(subscriptionCard.SubscriptionDetails.SubscriptionType, subscriptionCard.InclusionsDetails);
                }

                foreach (var subscriptionCard in cardDetails)
                {
                    // The Free tier goes to FreeSubscriptionDetails, not into the selectable list,
                    // and is built without the select command.
                    if (subscriptionCard.SubscriptionDetails.SubscriptionType == FENLATIAProfileSubscriptionType.Free)
                    {
                        FreeSubscriptionDetails = new SubscriptionTypeItemViewModel(subscriptionCard.SubscriptionDetails, inclutionDetails);
                        continue;
                    }
                    var item = new SubscriptionTypeItemViewModel(subscriptionCard.SubscriptionDetails, inclutionDetails, SelectSubscriptionCommand);
                    if (subscriptionCard.SubscriptionDetails.SubscriptionType == CurrentSubscriptionType)
                        item.IsCurrent = true;
                    // Tiers at or below the current one are disabled. Because this is an if/else,
                    // a disabled tier is never preselected.
                    if (subscriptionCard.SubscriptionDetails.IsBelowOrCurrentSubscriptionType(CurrentSubscriptionType))
                        item.IsDisabled = true;
                    else if (subscriptionCard.SubscriptionDetails.SubscriptionType == subscriptionCard.SubscriptionDetails.GetNextSubscriptionType())
                        item.IsSelected = true;
                    SubscriptionTypes.Add(item);
                }
                // Set only after every card has been added, so a failure part-way lets the next
                // call run again.
                subscriptionTypesInitialized = true;
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }

        private void ExecuteSelectSubscriptionCommand(SubscriptionTypeItemViewModel item)
        {
            // Clearing every item first keeps at most one tier selected. The tapped item is not
            // checked against IsDisabled.
            foreach (SubscriptionTypeItemViewModel obj in SubscriptionTypes)
                obj.IsSelected = false;
            item.IsSelected = true;
            // Only colour and text depend on the selection; visibility depends on the current tier
            // alone.
            NotifyPropertyChanged("UpgradeButtonBackgroundColor");
            NotifyPropertyChanged("UpgradeButtonString");
        }

        private string GetUpgradeButtonString()
        {
            if (SelectedItem == null)
                return "Upgrade";
            else
                return "Upgrade to " + SelectedItem.SubscriptionTitle;
        }

        private string GetMembershipFrequencyString()
        {
            // The frequency comes from the first listed tier; Free is not in that list. An empty
            // list gives an empty string.
            if (SubscriptionTypes.FirstOrDefault() == null)
                return "";
            return SubscriptionTypes.FirstOrDefault().PriceFrequency;
        }

        private async Task OpenBrowser(string uri)
        {
            try
            {
                if (uri.IsEmpty())
                    return;
                // Logs the full URL as an event property before opening it.
                LoggerService.TrackEvent(nameof(OpenBrowser), new Dictionary<string, string> { { nameof(uri), uri } });
                // External mode opens the system browser instead of an in-app view.
                await Browser.OpenAsync(uri, BrowserLaunchMode.External);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }
    }
}
