/*
 * Runs the consent step of a move-in sign-up. The constructor stores the move-in data, chosen
 * plans, submission and optional plan. InitConsent must run before either button is used, because
 * both button handlers call the plan it stores. It checks which connection types need consent,
 * lets the plan set up the buttons and two web views, then builds the headline. Web links starting
 * with http open in a separate page behind a flag that OnAppearing clears.
 */
using System;
using TorreLor.CustomRenderers;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;
using TorreLor.Model;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInConsentPage : ContentPage
    {
        MoveInConsentPageViewModel vm;
        MoveInData moveInData;
        List<MMIDefaultPlan> selectedPlans;
        MMIRequestSubmission submitData;
        MMIDefaultPlan plan;
        public MoveInConsentPage(MoveInData moveInData, List<MMIDefaultPlan> selectedPlans, MMIRequestSubmission submitData, MMIDefaultPlan plan = null)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            vm = new MoveInConsentPageViewModel(this);
            BindingContext = vm;

            this.moveInData = moveInData;
            this.selectedPlans = selectedPlans;
            this.submitData = submitData;
            this.plan = plan;
            InitializeComponent();
            AddGestures();
        }

        public async Task<bool> InitConsent()
        {
            // Each flag is true when at least one selected plan of that type has RequireConsent
            // set; with a gas plan requiring consent and an electricity plan that does not, only
            // containsGasTerms is true.
            bool containsElectricityTerms = selectedPlans.Exists(p => p.ConnectionType == MMIConnectionType.Electricity && p.PlanSettings.RequireConsent);
            bool containsGasTerms = selectedPlans.Exists(p => p.ConnectionType == MMIConnectionType.Gas && p.PlanSettings.RequireConsent);
            bool containsBottledGasTerms = selectedPlans.Exists(p => p.ConnectionType == MMIConnectionType.BottledGas && p.PlanSettings.RequireConsent);
            if (plan == null)
            {
                // With no plan passed in, an electricity plan is the starting point.
                plan = new MMIElectricityPlan();
            }
            // The returned plan replaces the field; a null result skips the headline and makes the
            // method return false.
            plan = await plan.InitConsent(submitData, moveInData, selectedPlans, containsElectricityTerms, containsGasTerms, containsBottledGasTerms, btnNext, btnSignMeUp, wbContract, wbConsent);
            if (plan != null)
            {
                var fString = new FormattedString();
                fString.Spans.Add(new Span { ForegroundColor = Colors.Maroon, FontSize = 20, Text = "Information relating to" + Environment.NewLine + "your "});
                fString.Spans.Add(new Span { ForegroundColor = Colors.Maroon, FontSize = 22, FontAttributes = FontAttributes.Bold, Text = Enumerations.GetDisplayString(plan.ConnectionType).ToUpper() });
                fString.Spans.Add(new Span { ForegroundColor = Colors.Maroon, FontSize = 20, Text = " contract" });
                // The headline is assigned on the main thread, since this method can continue
                // after awaits.
                Device.BeginInvokeOnMainThread(() => { lblHeadline.FormattedText = fString; });
                await Task.Delay(1000);
                return true;
            }
            return false;
        }

        protected override void OnAppearing()
        {
            // Clears the link guard when the user comes back from the opened page.
            isNavigating = false;
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void AddGestures()
        {
            // Accepted holds text; Convert.ToBoolean reads null as false, so the first tap turns
            // null into "True".
            frAccepted.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => vm.Accepted = (!Convert.ToBoolean(vm.Accepted)).ToString()) });
        }

        /// <summary>
        /// Set while a link hand-off runs, so repeated Navigating events are ignored.
        /// </summary>
        bool isNavigating;

        private async void wb_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (isNavigating) return;
            isNavigating = true;
            // Matches both http and https in any letter case.
            if (e.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                try
                {
                    // On success the flag stays set until OnAppearing.
                    await NavigationService.NavigateTo(new MoveInWebViewPage("Contract Info", new Uri(e.Url), 0, false), true);
                }
                catch (Exception)
                {
                    isNavigating = false;
                }
            }
            else if (e.Url.Contains("android_asset"))
            {
                // Navigation to android_asset addresses is blocked inside the web view.
                e.Cancel = true;
                isNavigating = false;
            }
            else
            {
                // Any other address loads in the web view itself.
                isNavigating = false;
            }
        }

        private async void btnSignMeUp_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;
            await plan.SubmitConsent(submitData, moveInData);
            vm.IsLoading = false;
        }

        private async void btnNext_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;
            // Waits 50 ms after IsLoading is set, before the plan's next step runs.
            await Task.Delay(50);
            await plan.NextConsent(moveInData, selectedPlans, submitData);
            vm.IsLoading = false;
        }
    }
}
