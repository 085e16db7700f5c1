/*
 * Shows a summary of one move-in plan and, on Confirm, adds it to the chosen plans and hands
 * control to the plan's NextPlan step. The constructor fills a view model from the plan, trims its
 * detail list, binds it and builds the detail and duration labels. The remaining inputs are kept
 * in fields only to be passed on to NextPlan. Two tap handlers share the view model's
 * ShowTariffInfo flag to show or hide tariff information, and isNavigating keeps Confirm from
 * running twice until it finishes or the page appears again.
 */
using TorreLor.Model;
using TorreLor.ViewModel;
using TorreLor.ViewModel.MoveIn;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInPlanSummaryPage : ContentPage
    {
        MoveInPlanSummaryPageViewModel vm;
        MMIRequestRetrieval requestRetrieval;
        MMIPlanList planList;
        int peopleAtProp;
        MMIEstimationDuration duration;
        int noOfBottledGas;
        /// <summary>
        /// This is the caller's list instance, which Confirm adds to in place and passes on, so the
        /// caller sees the change.
        /// </summary>
        List<MMIDefaultPlan> selectedPlans;
        bool selectAnotherPlan;
        /// <summary>
        /// Set while Confirm is running, and cleared when it ends and in OnAppearing.
        /// </summary>
        bool isNavigating;

        public MoveInPlanSummaryPage(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, MMIPlanList planList, int peopleAtProp, MMIEstimationDuration duration, int noOfBottledGas, MMIDefaultPlan plan, List<MMIDefaultPlan> selectedPlans, bool selectAnotherPlan)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            vm = new MoveInPlanSummaryPageViewModel(this)
            {
                MoveInData = moveInData,
                Plan = plan,
            };

            this.requestRetrieval = requestRetrieval;
            this.planList = planList;
            this.peopleAtProp = peopleAtProp;
            this.duration = duration;
            this.noOfBottledGas = noOfBottledGas;
            this.selectAnotherPlan = selectAnotherPlan;

            vm.Details = plan.Details.Details;

            // For electricity on a property without solar, the last detail line is dropped, so
            // five details show as four; an empty list stays empty because Take with a negative
            // count returns nothing.
            if (plan.ConnectionType == MMIConnectionType.Electricity && !requestRetrieval.Property.Solar){
                vm.Details = vm.Details.Take(vm.Details.Count - 1).ToList();
            }

            if (plan.ConnectionType == MMIConnectionType.BottledGas) {
                vm.IsBottledGas = true;
            }

            vm.TariffInfoItems = plan.PlanSettings.TariffInfoItems;

            // The view model is bound before InitializeComponent, so bindings built from the XAML
            // find it.
            BindingContext = vm;
            this.selectedPlans = selectedPlans;

            InitializeComponent();
            // Must follow InitializeComponent, since the handlers attach to named labels created
            // there.
            AddGestures();

            List<string> details = new List<string>();

            foreach (var item in vm.Details)
            {
                // Each detail becomes a bulleted line followed by a blank line, and all of them
                // are joined into one label text.
                details.Add("•  " + item.item + "\n\n");
            }

            lblDetails.Text = string.Concat(details);

            string meterType = "Per ";

            if(duration == MMIEstimationDuration.Annually || duration == MMIEstimationDuration.Semiannually){
                meterType = "";
            }

            // The enum name loses its last two characters, so Annually gives "Annual Estimate";
            // durations other than Annually and Semiannually also get a "Per " prefix.
            lblDuration.Text = meterType + duration.ToString().Substring(0, duration.ToString().Length - 2) + " Estimate";
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        void AddGestures()
        {
            // Plans with tariff items toggle the item list, while plans without them toggle the
            // two pricing labels instead.
            lblTariffInfo.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.ShowTariffInfo = !vm.ShowTariffInfo;
                    if (vm.ShowTariffInfo){
                        if (vm.Plan.PlanSettings.TariffInfoItems != null && vm.Plan.PlanSettings.TariffInfoItems.Count > 0) {
                            TariffInfoItemListView.ItemsSource = vm.TariffInfoItems;
                        } else {
                            lblFullPriceingDetails.IsVisible = true;
                            lblPriceFactSheet.IsVisible = true;
                        }
                    }
                    else{
                        if (vm.Plan.PlanSettings.TariffInfoItems != null && vm.Plan.PlanSettings.TariffInfoItems.Count > 0) {
                            TariffInfoItemListView.ItemsSource = null;
                        } else {
                            lblFullPriceingDetails.IsVisible = false;
                            lblPriceFactSheet.IsVisible = false;
                        }
                    }
                })
            });

            // Shares ShowTariffInfo with the tariff label, so a tap here reverses the state set
            // there; this handler always uses the item list.
            lblAdditionalInfo.GestureRecognizers.Add(new TapGestureRecognizer 
            {
                Command = new Command(() =>
                {
                    vm.ShowTariffInfo = !vm.ShowTariffInfo;

                    if (vm.ShowTariffInfo){
                        TariffInfoItemListView.ItemsSource = vm.TariffInfoItems;
                    }
                    else{
                        TariffInfoItemListView.ItemsSource = null;
                    }
                })
            });
        }

        async void btnConfirm_Clicked(object sender, EventArgs e)
        {
            if (isNavigating)
                return;
            isNavigating = true;
            vm.IsLoading = true;

            // Yields briefly so the loading state can show before the work below runs.
            await System.Threading.Tasks.Task.Delay(50);

            // The plan is added before NextPlan runs, so the next step sees it in selectedPlans.
            // A plan already in the list is not added again.
            if (!selectedPlans.Contains(vm.Plan))
                selectedPlans.Add(vm.Plan);

            if (vm.Plan is MMIGasPlan){
                // A gas plan always goes on with selectAnotherPlan false, and the field keeps that
                // value for later taps.
                selectAnotherPlan = false;
            }

            await vm.Plan.NextPlan(vm.MoveInData, requestRetrieval, planList, peopleAtProp, duration, noOfBottledGas, selectedPlans, selectAnotherPlan );

            // NextPlan may stay on this page after an alert, so Confirm can be tapped again.
            isNavigating = false;
            vm.IsLoading = false;
        }
    }
}
