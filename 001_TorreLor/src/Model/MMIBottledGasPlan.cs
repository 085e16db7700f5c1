/*
 * Bottled-gas plan type, and the last step of the consent chain that the electricity and gas plans
 * pass along. When bottled gas needs consent, InitConsent finds the bottled-gas plan among the
 * selected plans, fills the contract and consent web views, and shows the sign-up button.
 * Otherwise it submits the consents at once and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorreLor.Model
{
    public class MMIBottledGasPlan : MMIDefaultPlan
    {
        public MMIBottledGasPlan()
        {
            ConnectionType = MMIConnectionType.BottledGas;
        }

        public override async Task<MMIDefaultPlan> InitConsent(MMIRequestSubmission submitData, MoveInData moveInData, List<MMIDefaultPlan> selectedPlans, bool electricityRequireConsent, bool gasRequireConsent, bool bottledGasRequireConsent, Button btnNext, Button btnSignMeUp, WebView wbContract, WebView wbConsent)
        {
            MMIDefaultPlan plan = null;
            if (bottledGasRequireConsent == true)
            {
                plan = selectedPlans.Where(p => p.ConnectionType == MMIConnectionType.BottledGas).FirstOrDefault();
                await plan.PopulateConsent(submitData, wbContract, wbConsent);

                // Visibility is set on the main thread because code after the await may resume
                // elsewhere, and Xamarin.Forms views must be changed on the UI thread.
                Device.BeginInvokeOnMainThread(() => {
                    btnSignMeUp.IsVisible = true;
                });
            }
            else
                await SubmitConsent(submitData, moveInData);

            return plan;
        }
    }
}
