/*
 * Electricity plan: the tariff figures used for the estimate, plus the electricity step of plan
 * selection and consent. Consent runs as a chain in the order electricity, gas, bottled gas.
 * InitConsent shows the electricity contract when it is needed, and otherwise hands over to a new
 * MMIGasPlan, which in turn hands over to MMIBottledGasPlan. NextConsent marks electricity as
 * consented and opens the consent page for gas. When another plan is wanted, NextPlan sends the
 * user on to pick gas.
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
    public class MMIElectricityPlan : MMIDefaultPlan
    {

        public string ElectricityDistributorZone { get; set; }
        public double DailyCharge { get; set; }
        public double PerUnitAmount { get; set; }
        public double MaxDiscountDailyCharge { get; set; }
        public double MaxDiscountPerUnitCharge { get; set; }
        public double ConnectionFee { get; set; }
        public string TariffType { get; set; }

        public MMIElectricityPlan()
        {
            ConnectionType = MMIConnectionType.Electricity;
        }

        public override async Task PopupDisclaimer()
        {
            await DialogService.DisplayAlert("Disclaimer", $"This estimate is calculated using the Australian Energy Regulator's estimate of your daily energy consumption, the plan's daily supply charge and usage charge per kw/h assuming you achieve the maximum discount possible.", "OK");
        }

        public override async Task NextPlan(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, MMIPlanList planList, int peopleAtProp, MMIEstimationDuration duration, int noOfBottledGas, List<MMIDefaultPlan> selectedPlans, bool selectAnotherPlan)
        {
            if (selectAnotherPlan)
            {
                // A null list gives a null Count, and null > 0 is false, so a missing list counts
                // as empty. The user chooses a gas type first only when both gas kinds are on
                // offer; otherwise the plan list opens directly for an MMIGasPlan.
                if (planList.Gas?.Count > 0 && planList.BottledGas?.Count > 0)
                    await NavigationService.NavigateTo(new MoveInGasTypePage(moveInData, requestRetrieval, planList, peopleAtProp, duration, noOfBottledGas, new MMIDefaultPlan(), selectedPlans));
                else
                    await NavigationService.NavigateTo(new MoveInPlanListPage(moveInData, requestRetrieval, planList, peopleAtProp, duration, noOfBottledGas, new MMIGasPlan(), selectedPlans));
            }

            else
                await base.NextPlan(moveInData, requestRetrieval, planList, peopleAtProp, duration, noOfBottledGas, selectedPlans, selectAnotherPlan);
        }

        public override async Task<MMIDefaultPlan> InitConsent(MMIRequestSubmission submitData, MoveInData moveInData, List<MMIDefaultPlan> selectedPlans, bool electricityRequireConsent, bool gasRequireConsent, bool bottledGasRequireConsent, Button btnNext, Button btnSignMeUp, WebView wbContract, WebView wbConsent)
        {
            MMIDefaultPlan plan;

            if (electricityRequireConsent == true)
            {
                plan = selectedPlans.Where(p => p.ConnectionType == MMIConnectionType.Electricity).FirstOrDefault();

                var electricityConsentDetails = submitData.ConnectionDetails.ElectricityDetails;
                var result = await plan.PopulateConsent(submitData, wbContract, wbConsent);
                electricityConsentDetails.DisplayedStatementID = result;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Next is shown while a later consent (gas or bottled gas) is still needed;
                    // Sign Me Up is shown only when electricity is the last one.
                    if (gasRequireConsent || bottledGasRequireConsent)
                        btnNext.IsVisible = true;
                    else
                        btnSignMeUp.IsVisible = true;
                });
            }
            else
            {
                // The fresh MMIGasPlan only dispatches here. Its InitConsent checks
                // gasRequireConsent and may pass on again to bottled gas, so its result is
                // returned as it is.
                plan = new MMIGasPlan();
                return await plan.InitConsent(submitData, moveInData, selectedPlans, electricityRequireConsent, gasRequireConsent, bottledGasRequireConsent, btnNext, btnSignMeUp, wbContract, wbConsent);
            }

            return plan;
        }

        public override async Task NextConsent(MoveInData moveInData, List<MMIDefaultPlan> selectedPlans, MMIRequestSubmission submitData)
        {
            // Consented is set before the next page is built, so the submission already carries it
            // whatever the next step does.
            submitData.ConnectionDetails.ElectricityDetails.Consented = true;

            var consentPage = new MoveInConsentPage(moveInData, selectedPlans, submitData, new MMIGasPlan());
            var result = await consentPage.InitConsent();

            // Navigation happens only when the gas consent page's InitConsent reports true.
            if (result == true)
                await NavigationService.NavigateTo(consentPage);
        }

        public override async Task SubmitConsent(MMIRequestSubmission submitData, MoveInData moveInData)
        {
            submitData.ConnectionDetails.ElectricityDetails.Consented = true;
            await base.SubmitConsent(submitData, moveInData);
        }
    }
}
