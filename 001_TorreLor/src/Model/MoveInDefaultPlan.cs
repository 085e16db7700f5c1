/*
 * Defines JSON-shaped plan details, gas pricing tiers and plan settings, and MMIDefaultPlan, whose
 * virtual methods drive the move-in steps after a plan is chosen. NextPlan opens the main
 * applicant page. PopulateConsent loads the provider's terms and consent text into two web views.
 * SubmitConsent records the IP address from GetIPAddress, posts the submission and then either
 * shows the connection summary or unwinds the navigation stack. The remaining base methods do
 * nothing or return already completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreLor.View.MoveIn;
using TorreLor.Services;

namespace TorreLor.Model
{
    public class MMIPoint
    {
        public string item { get; set; }
    }

    public class MMIPlanDetailsJson
    {

        public List<MMIPoint> Details { get; set; }
    }

    public class MMIPriceTier
    {
        /// <summary>
        /// Amounts and rates are kept as strings, so any arithmetic on them needs parsing first.
        /// </summary>
        public string amount {get;set;} 
        public string rate {get;set;}
        public string maxDiscountRate {get;set;}
    }

    public class MMIGasPricingJson
    {
        public List<MMIPriceTier> pricing {get;set;} 
        public string other {get;set;}
    }

    public class MMIPlanSettings
    {
        public Boolean Sponsored { get; set; }
        public String TariffInfo { get; set; }
        /// <summary>
        /// Tariff info exists both as one string and as a list of items that may carry a URL.
        /// </summary>
        public List<MMITariffInfoItem> TariffInfoItems { get; set; }
        public Boolean ShowJointFinancialResponsibility { get; set; }
        public Boolean RequireConsent { get; set; }
        public Boolean ShowGoNeutral { get; set; }
        public Boolean ShowConcession { get; set; }
        public Boolean AllowConcessionEntry { get; set; }
        public Boolean AllowLifeSupportEntry { get; set; }
        public Boolean ShowEnergisation { get; set; }
    }

    public class MMITariffInfoItem
    {
        public String Text {get;set;}
        public Boolean HasURL {get;set;}
        public String URL {get;set;}
    }

    public class MMIDefaultPlan  
    {
        public Int32 PlanID { get; set; }
        public string FactsheetURL { get; set; }
        public string LogoURL { get; set; }
        public string ProviderName { get; set; }
        public string PlanName { get; set; }
        public MMIConnectionType ConnectionType { get; set; }
        public MMIPlanDetailsJson Details { get; set; }
        public MMIPlanSettings PlanSettings { get; set; }
        public string BillEstimate { get; set; }

        public virtual Task PopupDisclaimer()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Builds the main applicant page from the move-in data, the retrieved request, the
        /// selected plans, this plan's ConnectionType and noOfBottledGas. Navigation happens only
        /// when PopulateOccupant on that page returns true; otherwise an alert is shown and the
        /// user stays where they are.
        /// </summary>
        public virtual async Task NextPlan(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, MMIPlanList planList, int peopleAtProp, MMIEstimationDuration duration, int noOfBottledGas, List<MMIDefaultPlan> selectedPlans, bool selectAnotherPlan)
        {
            var mainApplicantPage = new MoveInMainApplicantPage(moveInData,requestRetrieval,selectedPlans,ConnectionType,noOfBottledGas);
            if (mainApplicantPage.PopulateOccupant())
            {
                await NavigationService.NavigateTo(mainApplicantPage, true);                        
            }
            else
            {
                await DialogService.DisplayAlert("Sorry", "Can not get occupant information, please try again later", "OK");
            }            
        }

        public virtual void PreviousPlan(List<MMIDefaultPlan> selectedPlans)
        {
        }


        /// <summary>
        /// The base version resolves at once to this plan itself.
        /// </summary>
        public virtual Task<MMIDefaultPlan> InitConsent(MMIRequestSubmission submitData, MoveInData moveInData, List<MMIDefaultPlan> selectedPlans, Boolean electricityRequireConsent, Boolean gasRequireConsent, Boolean bottledGasRequireConsent, Xamarin.Forms.Button btnNext, Xamarin.Forms.Button btnSignMeUp, Xamarin.Forms.WebView wbContract, Xamarin.Forms.WebView wbConsent)
        {
            return Task.FromResult(this);
        }
        
        /// <summary>
        /// Returns the terms statement ID on success and 0 when either statement is null. Terms are
        /// fetched first, so if they are missing the consent statement is never requested.
        /// </summary>
        public virtual async Task<int> PopulateConsent(MMIRequestSubmission submitData, Xamarin.Forms.WebView wbContract, Xamarin.Forms.WebView wbConsent)
        {
            var terms = await App.MoveInPlanService.GetProviderStatement(this, "TermsAndConditions");
            if (terms == null)
                return 0;

            var informedConsent = await App.MoveInPlanService.GetProviderStatement(this, "ExplicitInformedConsent");
            if (informedConsent == null)
                return 0;

            // WebView sources are UI state and are set on the main thread, because the awaits
            // above may resume on another thread. The update is only queued, so terms.ID can be
            // returned before the web views change.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Each statement's Value is placed into the HTML unchanged, after a small
                // Helvetica wrapper and a maroon scroll hint.
                wbContract.Source = new Xamarin.Forms.HtmlWebViewSource { Html = "<html><body><div style=\"font-size: small; font-family: 'Helvetica';\"><font color=\"Maroon\">Please scroll down to see full text</font>" + terms.Value + "</div></body></html>" };
                wbConsent.Source = new Xamarin.Forms.HtmlWebViewSource { Html = "<html><body><div style=\"font-size: small; font-family: 'Helvetica';\"><font color=\"Maroon\">Please scroll down to see full text</font>" + informedConsent.Value + "</div></body></html>" };
            });

            return terms.ID;
        }
        
        public virtual Task NextConsent(MoveInData moveInData, List<MMIDefaultPlan> selectedPlans, MMIRequestSubmission submitData)
        {
            return Task.FromResult(false);
        }

        public virtual async Task SubmitConsent(MMIRequestSubmission submitData, MoveInData moveInData)
        {
            String ipAddress = await App.MoveInPlanService.GetIPAddress();            
            Uri uri = string.IsNullOrWhiteSpace(ipAddress) ? null : new Uri("http://" + ipAddress);
            submitData.IPAddress = uri?.Host.ToString();

            if (string.IsNullOrEmpty(submitData.IPAddress))
            {
                await DialogService.DisplayAlert("Sorry", "Can not log IP address, please try again", "OK");
            }
            else
            { 
                // The service returns a success flag and a message; the message is shown only when
                // the flag is false.
                var (isSuccess, message) = await App.MoveInPlanService.SubmitConsent(submitData, moveInData.ApplicationID); 
                if (isSuccess)
                {   
                    // Navigation is queued on the main thread and not awaited, so this method may
                    // finish before the summary page appears.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        NavigationService.NavigateTo(new MoveInConnectionSummaryPage(moveInData, submitData.PrimaryOccupant, submitData.SecretToken), true);
                    });
                }
                else
                {
                    // The service message is followed by a blank line and a retry hint, and the
                    // stack is then unwound toward MoveInSuccessSummaryPage.
                    await DialogService.DisplayAlert("Sorry", message + Environment.NewLine + Environment.NewLine + "Please try again.", "OK");
                    await PopToDestination(typeof(MoveInSuccessSummaryPage));
                }
            }
        }

        /// <summary>
        /// Removes every page between the current page and the nearest lower page of type
        /// destinationPage, so that page sits directly under the current one when NavigateBack
        /// runs. Example, stack [Root, A, Dest, B, C, Current]: i visits 4 (C) then 3 (B), leaving
        /// backPageCount 3 and backCount 2, and stops at Dest. Removing index 3 twice drops B and
        /// then C, giving [Root, A, Dest, Current]. If there is no match, every page between Root
        /// and the current page is removed.
        /// </summary>
        async Task PopToDestination(Type destinationPage)
        {
            var backPageCount = 0;
            var backCount = 0;

            // Starts just below the current page and stops before index 0, so the root page is
            // never checked or removed. With two pages or fewer the loop does not run.
            for (var i = NavigationService.Navigation.NavigationStack.Count - 2; i > 0; i--)
            {
                if (NavigationService.Navigation.NavigationStack[i].GetType().Equals(destinationPage))
                {
                    break;
                }

                backPageCount = i;
                backCount++;
            }

            // A fixed index works because each removal shifts the next page above down into that
            // slot.
            for (var j = 0; j < backCount; j++)
            {
                NavigationService.Navigation.RemovePage(NavigationService.Navigation.NavigationStack[backPageCount]);
            }

            await NavigationService.NavigateBack(true);
        }
    }
}
