/*
 * Code-behind for a move-in confirmation page where the user picks the property address, from the
 * applications passed in, from an address search page, or typed by hand. The constructor builds
 * the property dropdown in the background and wires tap gestures; choosing "Property not in list"
 * or tapping the address frame opens AddressSearchPage, whose events fill view model flags and the
 * full address. The isNavigating flag and the propNotInListToken are shared between these paths to
 * stop repeated or stale searches. On Continue, the branch taken depends on which address mode the
 * view model is in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TorreLor.CustomRenderers;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.ViewModel.MoveIn;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInConfirmationPage : ContentPage
    {
        private bool isNavigating = false;
        private MoveInConfirmationPageViewModel vm;
        private List<ApplicationData> applicationList;
        /// <summary>
        /// Replaced on each dropdown selection so only the latest "Property not in list" choice can
        /// open the search page.
        /// </summary>
        CancellationTokenSource propNotInListToken = new CancellationTokenSource();

        public MoveInConfirmationPage(List<ApplicationData> applicationList)
        {
            vm = new MoveInConfirmationPageViewModel(this);
            BindingContext = vm;

            this.applicationList = applicationList;

            InitializeComponent();

            PopulatePropertyListDropdown();

            AddGestures();
        }

        private void PopulatePropertyListDropdown()
        {
            // With an empty list no dropdown is built and IsAddressPicker keeps its view model
            // default.
            if (applicationList.Count > 0)
            {
                vm.IsLoading = true;

                // The list is built off the UI thread; the view model properties are set on the
                // main thread.
                Task.Run(() =>
                {
                    // Groups by property ID and keeps each property's first application, so the
                    // key is an application ID while the text is the address. Three applications
                    // with two at the same property give two entries, four after the inserts
                    // below.
                    var keyValue = applicationList.GroupBy(a => a.PropDetail.ID)
                        .Select(group => new KeyValuePair<int, string>(group.First().AppDetail.ID, group.First().PropDetail.Address))
                        .ToList();

                    // Keys -1 and 0 act as sentinels; the Continue handler treats any key of 0 or
                    // below as no valid property chosen.
                    keyValue.Insert(0, new KeyValuePair<int, string>(-1, "Select a property"));
                    keyValue.Insert(1, new KeyValuePair<int, string>(0, "Property not in list"));

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        vm.PropertyAddressList = keyValue;
                        vm.IsAddressPicker = true;

                        vm.IsLoading = false;
                    });
                });
            }
        }

        private void AddGestures()
        {
            imgCancelManualAddress.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // Resets the dropdown to the "Select a property" entry before leaving manual
                    // entry.
                    bpPropertyList.SelectedIndex = 0;

                    vm.IsManualAddress = false;

                    if (applicationList.Count > 1)
                    {
                        vm.IsAddressPicker = true;
                    }
                    else
                    {
                        await AddressSearch();
                    }
                })
            });

            frAddress.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await AddressSearch(), () => !isNavigating)
            });
        }

        private async Task AddressSearch()
        {
            isNavigating = true;

            var page = new AddressSearchPage();

            page.AddressSelected += (sender, e) =>
            {
                try
                {
                    SuburbModel suburb = (SuburbModel) sender;

                    // Keeps the text before ", Country", so "1 Main St, Town, Australia" with
                    // Country "Australia" gives "1 Main St, Town". If that suffix is missing
                    // IndexOf returns -1, Substring throws, and the error is logged below.
                    vm.FullAddress = suburb.PredictionAddress.Substring(0,
                        suburb.PredictionAddress.IndexOf($", {suburb.Country}"));
                    vm.IsAddressPicker = false;                   
                }
                catch (Exception ex)
                {
                    Logger.LogError("MoveInConfirmationPage", "Populate Address from Maps api", ex);
                }
            };

            page.AddressCancelled += (sender, e) =>
            {
            };

            page.ManualAddressSelected += (sender, e) =>
            {
                vm.IsManualAddress = true;
            };

            // isNavigating is cleared only once this awaited navigation call returns.
            await Services.NavigationService.NavigateTo(page, true);

            isNavigating = false;
        }

        void bpPropertyList_SelectedIndexChanged(object sender, EventArgs e)
        {            
            var ctsNew = new CancellationTokenSource();
            // Swaps in a fresh source and cancels the old one, so a pending delay from an earlier
            // selection ends cancelled and its continuation is skipped.
            CancellationTokenSource ctsOld = Interlocked.Exchange(ref propNotInListToken, ctsNew);
            ctsOld.Cancel();
            var picker = (CustomPicker)sender;
            if (picker.SelectedItem == null)
            {
                return;
            }

            // The Key is an application ID or one of the sentinels -1 and 0.
            vm.SelectedApplicationID = ((KeyValuePair<int, string>) picker.SelectedItem).Key;

            if (vm.SelectedApplicationID == 0)
            {
                // After a 200 ms delay the search opens on the UI context; NotOnCanceled drops it
                // if another selection arrives first. After the search the dropdown returns to
                // index 0 so "Property not in list" can be chosen again.
                Task.Delay(200, propNotInListToken.Token).ContinueWith(async a =>
                {

                    await AddressSearch();

                    bpPropertyList.SelectedIndex = 0;

                }, CancellationToken.None, TaskContinuationOptions.NotOnCanceled, TaskScheduler.FromCurrentSynchronizationContext());
            }

        }

        void CustomEntry_CapitaliseText(object sender, TextChangedEventArgs e)
        {
            CustomEntry ceValue = (CustomEntry)sender;

            char[] textArray = ceValue.Text.ToCharArray();

            string capitalisedText = "";

            // Upper-cases the first character and any character that follows a space, so "12 main
            // st" becomes "12 Main St"; other characters are left as typed.
            for (int i = 0; i < textArray.Length; i++)
            {
                if (i == 0)
                {
                    capitalisedText += textArray[i].ToString().ToUpper();
                }
                else if (textArray[i-1] == ' ')
                {
                    capitalisedText += textArray[i].ToString().ToUpper();
                }
                else
                {
                    capitalisedText += textArray[i];
                }
            }

            ceValue.Text = capitalisedText;
        }

        async void btnContinue_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;

            try
            {
            string streetNumber = ceStreetNumber.Text ?? "";
            string street = ceStreet.Text ?? "";
            string suburb = ceSuburb.Text ?? "";
            string state = ceState.Text ?? "";
            string postcode = cePostcode.Text ?? "";

            // True only when all five fields are empty; a field holding just spaces still counts
            // as filled.
            bool manual = (streetNumber + street + suburb + state + postcode).Length == 0;

            if (vm.IsManualAddress)
            {
                if (manual)
                {
                    await DisplayAlert("Move In Details Incomplete", "Your address and/or lease term details are incomplete", "OK");
                }
                else
                {
                    string fullAddress = $"{streetNumber.Trim()} {street.Trim()} {suburb.Trim()} {state.Trim()} {postcode.Trim()}";
                }
            }
            else if (vm.IsAddressPicker)
            {
                // Covers both sentinel entries, -1 ("Select a property") and 0 ("Property not in
                // list").
                if (vm.SelectedApplicationID <= 0)
                {
                    await DisplayAlert("Move In Details Incomplete", "Plese select an address", "OK");
                }
                else
                {
                    var appData = applicationList.Where(a => a.AppDetail.ID == vm.SelectedApplicationID)
                        .FirstOrDefault();

                    // For an excluded agent the user is told and sent to MoveInUnsubPage with the
                    // property ID.
                    if (appData.PropDetail.MMIToken.MMIExcludedAgent)
                    {
                        await DisplayAlert("Sorry", "Can not connect utility services, please contact your agent.", "OK");

                        await Services.NavigationService.NavigateTo(new MoveInUnsubPage(appData.AppDetail.PropertyID), true);
                    }
                    else if (appData.PropDetail.MMIToken.ConnectorLogID != 0)
                    {

                        // The lease term and start date from the view model are copied onto the
                        // returned data, and a request is prepared only when IsMMIOn reports true.
                        var moveInData = await App.MoveInPlanService.PopulateMoveInData(appData);

                        if (moveInData != null)
                        {
                            moveInData.LeaseTerm = vm.LeaseTerm;
                            moveInData.MoveInDate = vm.LeaseStart;

                            if (await App.MoveInPlanService.IsMMIOn())
                            {
                                await App.MoveInPlanService.GetMMIRequestReady(moveInData.SecretToken, moveInData.ProspectID);
                            }
                        }
                        
                    }
                }
            }
            else
            {
                // Reached when neither manual entry nor the picker is active, meaning the address
                // came from the search page.
                if (vm.FullAddress.Length == 0)
                {
                    await DisplayAlert("Move In Details Incomplete", "Your address and/or lease term details are incomplete", "OK");
                }
            }

            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInConfirmationPage", "Continue", ex);
            }
            finally
            {
                // Runs after every branch, including a logged exception, so the loading indicator
                // is always cleared.
                vm.IsLoading = false;
            }
        }
    }
}
