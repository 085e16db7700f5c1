/*
 * Lets the user choose natural gas, bottled gas or neither during a move-in flow, then moves on to
 * the next step. The constructor keeps the move-in context it receives and passes it unchanged to
 * the next page or to plan.NextPlan. Taps on two frames toggle two mutually exclusive view-model
 * flags and relabel the Next button. The selectedPlans list is shared with the view model and with
 * later pages, and pressing back removes its electricity entries.
 */
using TorreLor.ViewModel.MoveIn;
using TorreLor.Model;
using TorreLor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInGasTypePage : ContentPage
    {
        /// <summary>
        /// Apart from vm, these fields are only stored here and forwarded when Next is clicked.
        /// </summary>
        MoveInGasTypePageViewModel vm;
        MoveInData moveInData;
        MMIRequestRetrieval requestRetrieval;
        MMIPlanList planList;
        int peopleAtProp;
        MMIEstimationDuration duration;
        int noOfBottledGas;
        MMIDefaultPlan plan;
        List<MMIDefaultPlan> selectedPlans;

        public MoveInGasTypePage(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, MMIPlanList planList, int peopleAtProp, MMIEstimationDuration duration, int noOfBottledGas, MMIDefaultPlan plan, List<MMIDefaultPlan> selectedPlans = null)
        {
            NavigationPage.SetBackButtonTitle(this, "");

            // The view model gets the same selectedPlans list instance, so removals in
            // OnBackButtonPressed affect it too.
            vm = new MoveInGasTypePageViewModel(this, selectedPlans);
            BindingContext = vm;

            this.moveInData = moveInData;
            this.requestRetrieval = requestRetrieval;
            this.planList = planList;
            this.peopleAtProp = peopleAtProp;
            this.duration = duration;
            this.noOfBottledGas = noOfBottledGas;
            this.plan = plan;
            this.selectedPlans = selectedPlans;

            InitializeComponent();

            // Must run after InitializeComponent, because frNaturalGas, frBottledGas and btnNext
            // are created by the XAML.
            AddGestures();
        }

        protected override bool OnBackButtonPressed()
        {
            // Null-conditional, so a page built without a plan list skips this. Electricity-type
            // entries are removed before the default back navigation runs.
            selectedPlans?.RemoveAll(plan => plan.ConnectionType == MMIConnectionType.Electricity);

            return base.OnBackButtonPressed();
        }

        private void AddGestures()
        {
            frNaturalGas.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => {
                    // Selecting one gas type clears the other, so at most one flag is true. For
                    // example, with natural gas on, tapping bottled gas sets bottled true, natural
                    // false and the label to "Next". Turning the only selection off makes the
                    // label "Skip" if plans were already chosen, otherwise "Cancel".
                    vm.SelectNaturalGas = !vm.SelectNaturalGas;
                    if (vm.SelectNaturalGas)
                    {
                        vm.SelectBottledGas = false;
                        btnNext.Text = "Next";
                    }
                    else
                    {
                        if (vm.SelectNaturalGas == false && vm.SelectBottledGas == false)
                        {
                            if (selectedPlans != null && selectedPlans.Count > 0)
                                btnNext.Text = "Skip";
                            else
                                btnNext.Text = "Cancel";
                        }
                    }
                })
            });

            frBottledGas.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => {
                    // Mirrors the natural gas handler with the two flags swapped.
                    vm.SelectBottledGas = !vm.SelectBottledGas;
                    if (vm.SelectBottledGas)
                    {
                        vm.SelectNaturalGas = false;
                        btnNext.Text = "Next";
                    }
                    else
                    {
                        if (vm.SelectNaturalGas == false && vm.SelectBottledGas == false)
                        {
                            if (selectedPlans != null && selectedPlans.Count > 0)
                                btnNext.Text = "Skip";
                            else
                                btnNext.Text = "Cancel";
                        }
                    }
                })
            });
        }

        async void btnNext_Clicked(object sender, System.EventArgs e)
        {
            vm.IsLoading = true;

            // With nothing selected, an existing non-empty plan list lets the flow continue
            // without gas. Otherwise the user is asked to confirm leaving.
            if (!vm.SelectNaturalGas && !vm.SelectBottledGas)
            {
                if (selectedPlans != null && selectedPlans.Count > 0)
                {
                    await plan.NextPlan(moveInData, requestRetrieval, planList, peopleAtProp, duration, noOfBottledGas, selectedPlans, false);
                }
                else
                {
                    if (await DisplayAlert("Are you sure?", "You're only 3 mins away from connecting to the best deals in the state and qualifying for FREE PIZZA!\n\nAre you sure you want to leave?", "Yes", "No"))
                    {
                        // Only on "Yes": the log for this application ID is disabled before
                        // returning to the root page. "No" keeps the user on this page.
                        await App.MoveInPlanService.DisableLog(moveInData.ApplicationID);
                        await Services.NavigationService.NavigateToRoot();
                    }
                }
            }
            else if (vm.SelectNaturalGas)
                await Services.NavigationService.NavigateTo(new MoveInPlanListPage(moveInData, requestRetrieval, planList, peopleAtProp, duration, noOfBottledGas, new MMIGasPlan(), selectedPlans), true);
            else if (vm.SelectBottledGas)
                await Services.NavigationService.NavigateTo(new MoveInPlanListPage(moveInData, requestRetrieval, planList, peopleAtProp, duration, noOfBottledGas, new MMIBottledGasPlan(), selectedPlans), true);

            vm.IsLoading = false;
        }
    }
}
