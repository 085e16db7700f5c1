/*
 * Gas plan: supply charges and peak/off-peak pricing for estimates, plus the gas step of plan
 * selection and consent. It sits in the middle of the consent chain. InitConsent shows the gas
 * contract when gas needs consent, and otherwise hands over to a new MMIBottledGasPlan.
 * NextConsent marks gas as consented and opens the bottled-gas consent page. SubmitConsent marks
 * gas as consented before the base submission runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Services;
using TorreLor.View.MoveIn;
using Xamarin.Forms;

namespace TorreLor.Model
{
    public class MMIGasPlan : MMIDefaultPlan
    {
        public string GasDistributorZone { get; set; }
        public string ProviderTariffRef { get; set; }
        public double DailyCharge { get; set; }
        public double MaxDiscountDailyCharge { get; set; }
        public MMIGasPricingJson PeakPricing { get; set; }
        public MMIGasPricingJson OffPeakPricing { get; set; }
        public DateTime PeakStart { get; set; }
        public DateTime PeakEnd { get; set; }
        public DateTime OffPeakStart { get; set; }
        public DateTime OffPeakEnd { get; set; }

        public MMIGasPlan()
        {
            ConnectionType = MMIConnectionType.Gas;
        }

        public override async Task PopupDisclaimer()
        {
            await DialogService.DisplayAlert("Disclaimer", $"This estimate is calculated using the consumption on the slider from the previous page, the plan's daily supply charge and per MJ charge assuming you achieve the maximum discount possible.", "OK");
        }

        public override async Task NextPlan(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, MMIPlanList planList, int peopleAtProp, MMIEstimationDuration duration, int noOfBottledGas, List<MMIDefaultPlan> selectedPlans, bool selectAnotherPlan)
        {
            // Choosing another plan after gas always leads to the plan list for bottled gas; the
            // list's contents are not checked here.
            if (selectAnotherPlan)
                await NavigationService.NavigateTo(new MoveInPlanListPage(moveInData, requestRetrieval, planList, peopleAtProp, duration, noOfBottledGas, new MMIBottledGasPlan(), selectedPlans));

            else
                await base.NextPlan(moveInData, requestRetrieval, planList, peopleAtProp, duration, noOfBottledGas, selectedPlans, selectAnotherPlan);
        }

        public override async Task<MMIDefaultPlan> InitConsent(MMIRequestSubmission submitData, MoveInData moveInData, List<MMIDefaultPlan> selectedPlans, bool electricityRequireConsent, bool gasRequireConsent, bool bottledGasRequireConsent, Button btnNext, Button btnSignMeUp, WebView wbContract, WebView wbConsent)
        {
            MMIDefaultPlan plan;

            if (gasRequireConsent == true)
            {
                plan = selectedPlans.Where(p => p.ConnectionType == MMIConnectionType.Gas).FirstOrDefault();

                var gasConsentDetails = submitData.ConnectionDetails.GasDetails;
                // The statement ID returned while filling the web views is stored on the gas
                // details of the submission.
                var result = await plan.PopulateConsent(submitData, wbContract, wbConsent);
                gasConsentDetails.DisplayedStatementID = result;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Next is shown when bottled gas still needs consent, else Sign Me Up. Either
                    // way the change runs on the main thread, since the await may resume off it.
                    if (bottledGasRequireConsent)
                        btnNext.IsVisible = true;
                    else
                        btnSignMeUp.IsVisible = true;
                });
            }

            else
            {
                // The new MMIBottledGasPlan ends the chain. With no bottled-gas consent needed it
                // submits and returns null, so this method can return null as well.
                plan = new MMIBottledGasPlan();
                return await plan.InitConsent(submitData, moveInData, selectedPlans, electricityRequireConsent, gasRequireConsent, bottledGasRequireConsent, btnNext, btnSignMeUp, wbContract, wbConsent);
            }

            return plan;
        }

        public override async Task NextConsent(MoveInData moveInData, List<MMIDefaultPlan> selectedPlans, MMIRequestSubmission submitData)
        {
            submitData.ConnectionDetails.GasDetails.Consented = true;

            var consentPage = new MoveInConsentPage(moveInData, selectedPlans, submitData, new MMIBottledGasPlan());
            // The bottled-gas consent page is prepared before navigating, and is shown only when
            // its InitConsent returns true.
            var result = await consentPage.InitConsent();

            if (result == true)
                await NavigationService.NavigateTo(consentPage);
        }

        public override async Task SubmitConsent(MMIRequestSubmission submitData, MoveInData moveInData)
        {
            // Gas consent is set first so that the base submission includes it.
            submitData.ConnectionDetails.GasDetails.Consented = true;
            await base.SubmitConsent(submitData, moveInData);
        }
    }
}
