/*
 * Lets the user pick a utility connection service and then sends them into a move-in flow based on
 * their paid applications, or asks for an address. Construction starts loading the service list
 * and the feature on/off flag. Each appearance starts a background task that sorts the user's
 * applications into a MoveInAppApprovedForMmiType. Selecting a service awaits that task and
 * switches on its result, either navigating straight away or opening the address dialog. In the
 * dialog, btnContinue_Clicked acts on whichever mode is active: property picker, searched address
 * or manual entry. The background task fills fields that the handlers later read, and isNavigating
 * stops navigations from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.MoveIn;
using TorreLor.ViewModel;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveMeInPage : ContentPage
    {
        private MoveMeInPageViewModel vm;

        /// <summary>
        /// Set while a navigation or continue action is running. Item selection and the continue
        /// button return early while it is set, and it is the CanExecute of the address-field tap.
        /// </summary>
        private bool isNavigating = false;

        /// <summary>
        /// Null until OnAppearing starts the classification. Item selection skips routing entirely
        /// while it is null.
        /// </summary>
        private Task<MoveInAppApprovedForMmiType> appApprovedType;

        /// <summary>
        /// Filled by the background task with applications that have a detail and a non-empty agent
        /// token, of any status. The picker and the cancel-manual-address gesture read it.
        /// </summary>
        private List<ApplicationData> applicationList;
        private ApplicationData appData;
        private MoveInData moveInData;
        private MMIRequestReady requestReady;
        /// <summary>
        /// Stays false until PopulateConnectionServices finishes, so a service tapped before then
        /// gets the "not available" alert.
        /// </summary>
        private bool isMMIOn;

        /// <summary>
        /// The chosen service description with all whitespace removed, so "Gas and Power" becomes
        /// "GasandPower". It is passed to every MMI navigation call.
        /// </summary>
        private string service;

        /// <summary>
        /// Cancels a pending delayed address search started by choosing "Property not in list" if
        /// the picker changes again before the delay ends.
        /// </summary>
        private CancellationTokenSource propNotInListToken;

        public MoveMeInPage()
        {
            propNotInListToken = new CancellationTokenSource();

            try
            {
                // The view model is created and set as the binding context before
                // InitializeComponent. The gestures are added after it because they use named XAML
                // elements.
                this.BindingContext = this.vm = new MoveMeInPageViewModel(this);
                // Logo height scales with the main page width; a width of 360 gives about 97.8.
                vm.MmiLogoHeight = Application.Current.MainPage.Width * 0.27166666666666667;

                InitializeComponent();
                PopulateConnectionServices();
                AddGestures();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(MoveMeInPage), nameof(MoveMeInPage), ex);
            }
        }

        protected override void OnAppearing()
        {
            // Cleared first, so that if starting the new task fails, item selection sees null
            // rather than the result from an earlier appearance.
            appApprovedType = null;
            InitData();

            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Back is always consumed by returning true. An open dialog is only closed and flagged
            // in App.DialogBack; otherwise the page navigates back without awaiting, and errors
            // are tracked.
            if (frAddressDialog.IsVisible)
            {
                HideAddressDialog();
                App.DialogBack = true;
            }
            else
            {
                NavigationService.NavigateBack(true).SafeFireAndForget(ex => LoggerService.TrackError(ex));
            }

            return true;
        }

        private void InitData()
        {
            try
            {
                // An existing started request wins first. After that, the count of paid
                // applications decides: zero gives None and more than one gives Multiple. A single
                // paid application is checked in turn for an excluded agent, a zero connector log
                // and a ready request link.
                appApprovedType = Task.Run(async () =>
                {
                    moveInData = await App.MoveInPlanService.GetMoveInData();

                    if (moveInData != null)
                    {
                        requestReady = await App.MoveInPlanService.GetMMIRequestReady(moveInData.SecretToken, moveInData.ProspectID);
                        if (requestReady != null && !string.IsNullOrWhiteSpace(requestReady.AppLink))
                            return MoveInAppApprovedForMmiType.Started;
                    }

                    var application_data = await App.ApplicationService.GetApplications(false);

                    // The filter does not check status, so the picker can list unpaid applications
                    // even though only paid ones drive the classification.
                    applicationList = application_data.Where(a => a != null && a.AppDetail != null && a.PropDetail.MMIToken != null && a.PropDetail.MMIToken.AgentToken != Guid.Empty).ToList();

                    var paidList = applicationList.Where(a => a.AppDetail.StatusGroup == AppStatusGroup.Paid).ToList();

                    // For example, three filtered applications with one Paid give a count of 1, so
                    // only that one is examined. Two Paid give Multiple.
                    if (paidList.Count == 0)
                        return MoveInAppApprovedForMmiType.None;
                    if (paidList.Count == 1)
                    {
                        appData = paidList[0];

                        if (appData.PropDetail.MMIToken.MMIExcludedAgent)
                            return MoveInAppApprovedForMmiType.ExcludedAgent;

                        if (appData.PropDetail.MMIToken.ConnectorLogID == 0)
                            return MoveInAppApprovedForMmiType.OneWithoutMmiObj;


                        // Overwrites the moveInData and requestReady fields from the earlier
                        // lookup, so the handlers use data for this application.
                        moveInData = await App.MoveInPlanService.PopulateMoveInData(appData);

                        if (moveInData == null)
                            return MoveInAppApprovedForMmiType.None;


                        requestReady = await App.MoveInPlanService.GetMMIRequestReady(moveInData.SecretToken, moveInData.ProspectID);

                        // One only when the request has a non-blank app link; without it, the
                        // connect page is used instead of the flow.
                        return requestReady != null && !string.IsNullOrWhiteSpace(requestReady.AppLink)
                            ? MoveInAppApprovedForMmiType.One
                            : MoveInAppApprovedForMmiType.OneWithoutMmiObj;
                    }

                    return MoveInAppApprovedForMmiType.Multiple;
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(MoveMeInPage), nameof(InitData), ex);
            }
        }

        private void PopulateConnectionServices()
        {
            // Turned on at once and turned off on the background thread after either success or a
            // logged failure.
            vm.IsLoading = true;

            Task.Run(async () =>
            {
                try
                {
                    isMMIOn = await App.MoveInPlanService.IsMMIOn();

                    var serviceList = await App.MoveInPlanService.GetConnectionService();
                    // A null result leaves the view model's current list in place.
                    if (serviceList != null)
                        vm.ConnectionServiceList = serviceList;
                }
                catch (Exception ex)
                {
                    Logger.LogError(nameof(MoveMeInPage), nameof(PopulateConnectionServices), ex);
                }

                vm.IsLoading = false;
            });
        }

        private void AddGestures()
        {
            cvClose.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => HideAddressDialog())
            });

            // Leaving manual entry resets the picker to its placeholder at index 0 and restores
            // the arrow. It then returns to the picker when there is more than one application, or
            // opens the address search otherwise.
            slCancelManualAddress.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    cpPropertyList.SelectedIndex = 0;
                    imgAddressPickerArrowDown.IsVisible = true;

                    vm.IsManualAddress = false;

                    if (applicationList.Count > 1)
                        vm.IsAddressPicker = true;
                    else
                        await AddressSearch();
                })
            });

            frAddress.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await AddressSearch();
                }, () => !isNavigating)
            });
        }

        /// <summary>
        /// Returns early on a repeat tap or on the null selection caused by clearing SelectedItem.
        /// Clearing it lets the same service be tapped again.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (isNavigating || e.SelectedItem == null)
                return;

            isNavigating = true;
            vm.IsLoading = true;

            try
            {
                if (!isMMIOn)
                {
                    ((ListView)sender).SelectedItem = null;
                    await DisplayAlert("Sorry", "This service is not available right now please try again later.", "OK");
                }
                else if (appApprovedType != null)
                {
                    // Waits for the classification if it is still running, so the switch below
                    // reads a finished Result.
                    await appApprovedType;

                    service = Regex.Replace(((MMIConnectionService)e.SelectedItem).Description, @"\s+", string.Empty);

                    ((ListView)sender).SelectedItem = null;
                    switch (appApprovedType.Result)
                    {
                        // Both open the dialog. PopulatePropertyListDropdown only turns the picker
                        // on when the filtered list is not empty; otherwise the dialog opens
                        // without it.
                        case MoveInAppApprovedForMmiType.None:
                        case MoveInAppApprovedForMmiType.Multiple:
                            {
                                PopulatePropertyListDropdown();
                                await ShowAddressDialog(null, null);
                                break;
                            }
                        case MoveInAppApprovedForMmiType.One:
                            await App.MoveInPlanService.NavigateToMMIFlow(moveInData, service, requestReady);
                            break;
                        case MoveInAppApprovedForMmiType.OneWithoutMmiObj:
                            await App.MoveInPlanService.NavigateToMMIConnectPage(appData, service);
                            break;
                        case MoveInAppApprovedForMmiType.ExcludedAgent:
                            await DisplayAlert("Sorry", "Can not connect utility services, please contact your agent.", "OK");
                            await NavigationService.NavigateTo(new MoveInUnsubPage(appData.AppDetail.PropertyID));
                            break;
                        // Same as One except for the extra true argument passed to
                        // NavigateToMMIFlow.
                        case MoveInAppApprovedForMmiType.Started:
                            await App.MoveInPlanService.NavigateToMMIFlow(moveInData, service, requestReady, true);
                            break;
                        default:
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(MoveMeInPage), nameof(ListView_ItemSelected), ex);
            }

            // Reset after both success and logged failure, so the page never stays locked.
            vm.IsLoading = false;
            isNavigating = false;
        }

        private void HideAddressDialog()
        {
            try
            {
                vm.IsShowingDialog = false;
                frAddressDialog.IsVisible = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(MoveMeInPage), "HideDialog", ex);
            }
        }

        /// <summary>
        /// Hides the dialog, moves it 500 down over 250 ms, shows it, then slides it back up to 0
        /// over 200 ms, so it seems to rise from below.
        /// </summary>
        private async Task ShowAddressDialog(object sender, EventArgs eventArgs)
        {
            vm.IsShowingDialog = true;
            frAddressDialog.IsVisible = false;
            await frAddressDialog.TranslateTo(0, 500, 250);
            frAddressDialog.IsVisible = true;
            await frAddressDialog.TranslateTo(0, 0, 200, Easing.Linear);
        }

        private void PopulatePropertyListDropdown()
        {
            if (applicationList.Count > 0)
            {
                // One entry per property ID, keyed by the first application's ID and labelled with
                // the property address. For example, applications 11 and 12 on property 5 and
                // application 20 on property 7 give (11, address 5) and (20, address 7).
                List<KeyValuePair<int, string>> propertyList =
                 applicationList
                 .GroupBy(a => a.PropDetail.ID)
                 .Select(group => new KeyValuePair<int, string>(group.First().AppDetail.ID, group.First().PropDetail.Address))
                 .ToList();

                // Keys -1 and 0 are markers: continue treats any key of 0 or less as no selection,
                // and key 0 starts an address search in the picker handler. With the example
                // above, the final order is -1, 0, 11, 20.
                propertyList.Insert(0, new KeyValuePair<int, string>(-1, "Select a property"));
                propertyList.Insert(1, new KeyValuePair<int, string>(0, "Property not in list"));

                vm.PropertyAddressList = propertyList;
                vm.IsAddressPicker = true;
            }
        }

        private async Task AddressSearch()
        {
            // Set for the time of the push, so the address tap and other actions are blocked until
            // NavigateTo returns.
            isNavigating = true;
            var addressSearchPage = new AddressSearchPage();
            addressSearchPage.AddressSelected += (sender, e) =>
            {
                try
                {
                    SuburbModel suburb = (SuburbModel)sender;
                    // Cuts the prediction at ", " plus the country. With country "Australia", "1
                    // Main St, Town, Australia" becomes "1 Main St, Town". If that text is
                    // missing, IndexOf gives -1, Substring throws, and the error is logged.
                    vm.FullAddress = suburb.PredictionAddress.Substring(0, suburb.PredictionAddress.IndexOf(", " + suburb.Country));
                    vm.IsAddressPicker = false;
                }
                catch (Exception ex)
                {
                    Logger.LogError(nameof(MoveInConfirmationPage), "Populate Address from Maps api", ex);
                }
            };
            addressSearchPage.AddressCancelled += (sender, e) =>
            {
            };
            addressSearchPage.ManualAddressSelected += (sender, args) =>
            {
                // Turns on manual-entry mode, which btnContinue_Clicked checks before the picker
                // and searched-address modes.
                vm.IsManualAddress = true;
            };

            await NavigationService.NavigateTo(addressSearchPage);
            isNavigating = false;
        }

        private void cpPropertyList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The arrow shows for the placeholder and "Property not in list" (indexes 0 and 1) and
            // hides once a real property is picked.
            if (cpPropertyList.SelectedIndex <= 1)
            {
                imgAddressPickerArrowDown.IsVisible = true;
            }
            else
            {
                imgAddressPickerArrowDown.IsVisible = false;
            }

            // Swaps in a fresh token and cancels the old one, so any delayed search from an
            // earlier "not in list" choice is dropped.
            Interlocked.Exchange(ref propNotInListToken, new CancellationTokenSource()).Cancel();

            var picker = (CustomPicker)sender;
            if (picker.SelectedItem == null)
                return;

            vm.SelectedApplicationID = ((KeyValuePair<int, string>)picker.SelectedItem).Key;

            if (vm.SelectedApplicationID == 0)
            {
                // After 200 ms, on the UI context, opens the search and then resets the picker to
                // the placeholder. NotOnCanceled skips this if another change cancels the token
                // first.
                Task.Delay(200, propNotInListToken.Token)
                .ContinueWith(async (a) =>
                {
                    await AddressSearch();

                    cpPropertyList.SelectedIndex = 0;

                }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.FromCurrentSynchronizationContext());
            }

        }

        /// <summary>
        /// Upper-cases the first character and every character after a space, so "main st" becomes
        /// "Main St". Setting Text raises this handler again, but the text is already capitalised,
        /// so it stays the same.
        /// </summary>
        private void CustomEntry_CapitaliseText(object sender, TextChangedEventArgs e)
        {
            var ce = (CustomEntry)sender;
            var characters = ce.Text.ToCharArray();

            var value = "";

            for (int i = 0; i < characters.Length; i++)
            {
                if (i == 0)
                    value += characters[i].ToString().ToUpper();
                else if (characters[i - 1] == ' ')
                    value += characters[i].ToString().ToUpper();
                else
                    value += characters[i].ToString();
            }

            ce.Text = value;
        }

        private async void btnContinue_Clicked(object sender, EventArgs e)
        {
            if (isNavigating)
                return;

            isNavigating = true;
            vm.IsDialogProcessing = true;

            try
            {
                string streetNumber = ceStreetNumber.Text ?? "";
                string street = ceStreet.Text ?? "";
                string suburb = ceSuburb.Text ?? "";
                string state = ceState.Text ?? "";
                string postcode = cePostcode.Text ?? "";

                // An address is incomplete when street number, street or suburb is blank; state
                // and postcode may be left empty.
                bool isAddressEntriesEmpty = (streetNumber + street + suburb + state + postcode).Length == 0 ||
                                             string.IsNullOrWhiteSpace(streetNumber) || string.IsNullOrWhiteSpace(street) || string.IsNullOrWhiteSpace(suburb);

                if (vm.IsManualAddress)
                {
                    if (isAddressEntriesEmpty)
                    {
                        await DisplayAlert("Move In Details Incomplete", "Your address details are incomplete", "OK");
                    }
                    else
                    {
                        // For "12", "High St", "Newtown" with empty state and postcode, the joined
                        // text is trimmed and its spaces become plus signs, giving
                        // "12+High+St+Newtown". An empty state with a postcode present leaves "++"
                        // before the postcode.
                        var slug = streetNumber.Trim() + " " + street.Trim() + " " + suburb.Trim() + " " + state.Trim() + " " + postcode.Trim();

                        await App.MoveInPlanService.NavigateToMMIConnectPage(slug.Trim().Replace(' ', '+'), service);

                        HideAddressDialog();
                    }
                }
                else if (vm.IsAddressPicker)
                {
                    if (vm.SelectedApplicationID <= 0)
                    {
                        await DisplayAlert("Move In Details Incomplete", "Please select an address", "OK");
                    }
                    else
                    {
                        try
                        {
                            // This local shadows the appData field. It repeats the single-paid
                            // checks from InitData for the application the user picked.
                            var appData = applicationList.Where(a => a.AppDetail.ID == vm.SelectedApplicationID).FirstOrDefault();
                            if (appData == null)
                            {
                                vm.IsDialogProcessing = false;
                                isNavigating = false;
                                await DisplayAlert("Sorry", "Can not connect utility services, please contact your agent.", "OK");
                                HideAddressDialog();
                            }
                            else if (appData.PropDetail.MMIToken.MMIExcludedAgent)
                            {
                                await DisplayAlert("Sorry", "Can not connect utility services, please contact your agent.", "OK");
                                await NavigationService.NavigateTo(new MoveInUnsubPage(appData.AppDetail.PropertyID));
                            }
                            else if (appData.PropDetail.MMIToken.ConnectorLogID == 0)
                            {
                                await App.MoveInPlanService.NavigateToMMIConnectPage(appData, service);
                                HideAddressDialog();
                            }
                            else
                            {
                                // Overwrites the moveInData field. Without a ready request link,
                                // or with no move-in data, it falls back to the connect page.
                                moveInData = await App.MoveInPlanService.PopulateMoveInData(appData);
                                if (moveInData != null)
                                {
                                    var req = await App.MoveInPlanService.GetMMIRequestReady(moveInData.SecretToken, moveInData.ProspectID);
                                    if (req != null && !string.IsNullOrWhiteSpace(req.AppLink))
                                        await App.MoveInPlanService.NavigateToMMIFlow(moveInData, service, req);
                                    else
                                        await App.MoveInPlanService.NavigateToMMIConnectPage(appData, service);
                                }
                                else
                                {
                                    await App.MoveInPlanService.NavigateToMMIConnectPage(appData, service);
                                }
                                HideAddressDialog();
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(nameof(MoveMeInPage), nameof(btnContinue_Clicked) + "_Application_data", ex);
                        }
                    }

                }
                else
                {
                    // Searched-address mode drops commas and turns spaces into plus signs, so "1
                    // Main St, Town" becomes "1+Main+St+Town".
                    if (vm.FullAddress.Length > 0)
                    {

                        await App.MoveInPlanService.NavigateToMMIConnectPage(vm.FullAddress.Replace(",", string.Empty).Replace(' ', '+'), service);

                        HideAddressDialog();
                    }
                    else
                    {
                        await DisplayAlert("Move In Details Incomplete", "Your address details are incomplete", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(MoveMeInPage), nameof(btnContinue_Clicked), ex);
            }

            vm.IsDialogProcessing = false;
            isNavigating = false;
        }

        /// <summary>
        /// Lifts the dialog while a manual-address entry has focus, by 75 on iOS and 100 otherwise,
        /// over 200 ms. The unfocus handler moves it back to 0.
        /// </summary>
        async void ManualAddressEntry_Focused(object sender, FocusEventArgs e)
        {
            if (DeviceInfoService.IsIOS)
            {
                await frAddressDialog.TranslateTo(0, -75, 200);
            }
            else
            {
                await frAddressDialog.TranslateTo(0, -100, 200);
            }
        }

        async void ManualAddressEntry_Unfocused(object sender, FocusEventArgs e)
        {
            if (DeviceInfoService.IsIOS)
            {
                await frAddressDialog.TranslateTo(0, 0, 200);
            }
            else
            {
                await frAddressDialog.TranslateTo(0, 0, 200);
            }
        }
    }
}
