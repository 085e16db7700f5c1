/*
 * Holds the bindable state for a move-in plan list screen. This covers loading and skip flags, the
 * plan lists, household size, estimate period, gas consumption, bottled-gas count and an energy
 * message shown as HTML. Every setter raises a change notification. Setters that feed a derived
 * string also notify that string, so its bound text refreshes. The constructor only wires
 * BackCommand. Its closure keeps the caller's plan, selection list, request and default values, so
 * leaving the page can put them back.
 */
using System;
using System.Collections.Generic;
using TorreLor.Helpers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.MoveIn;
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    public class MoveInPlanListPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// The setter below only notifies when the value actually changes, so assigning the same
        /// value again causes no redraw.
        /// </summary>
        bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts true, so the skip option is visible until something turns it off.
        /// </summary>
        bool showSkip = true;
        public bool ShowSkip
        {
            get => showSkip;
            set
            {
                if (showSkip != value)
                {
                    showSkip = value;
                    NotifyPropertyChanged();
                }
            }
        }

        bool skipBottledGas;
        public bool SkipBottledGas
        {
            get => skipBottledGas;
            set
            {
                if (skipBottledGas != value)
                {
                    skipBottledGas = value;
                    NotifyPropertyChanged();
                }
            }
        }

        MoveInData moveInData;
        public MoveInData MoveInData
        {
            get => moveInData;
            set
            {
                moveInData = value;
                NotifyPropertyChanged();
            }
        }

        MMIPlanList planList;
        public MMIPlanList PlanList
        {
            get => planList;
            set
            {
                planList = value;
                NotifyPropertyChanged();
            }
        }

        List<MMIGasPlan> planListGas;
        public List<MMIGasPlan> PlanListGas
        {
            get => planListGas;
            set
            {
                planListGas = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The setter also notifies FormatPeopleAtProp, which has no setter of its own and would
        /// otherwise keep showing the old count.
        /// </summary>
        int peopleAtProp;
        public int PeopleAtProp
        {
            get => peopleAtProp;
            set
            {
                peopleAtProp = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(FormatPeopleAtProp));
            }
        }

        /// <summary>
        /// Uses the singular only for exactly one: 1 gives "1 Person", while 0 gives "0 People" and
        /// 4 gives "4 People".
        /// </summary>
        public string FormatPeopleAtProp
        {
            get
            {
                if (peopleAtProp == 1)
                {
                    return "1 Person";
                }
                return peopleAtProp.ToString() + " People";
            }
        }

        MMIEstimationDuration duration;
        public MMIEstimationDuration Duration
        {
            get => duration;
            set
            {
                duration = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(DurationFormat));
            }
        }

        /// <summary>
        /// Drops the last two characters of the enum name and appends " Estimate". Periods other
        /// than Annually and Semiannually also get a "Per " prefix. For example, Annually becomes
        /// "Annual Estimate" and Semiannually becomes "Semiannual Estimate".
        /// </summary>
        public string DurationFormat
        {
            get
            {
                var durationStr = "Per ";
                if (duration == MMIEstimationDuration.Annually || duration == MMIEstimationDuration.Semiannually)
                {
                    durationStr = "";
                }
                return durationStr + duration.ToString().Substring(0, duration.ToString().Length - 2) + " Estimate";
            }
        }

        int gasEstimatedConsumption;
        public int GasEstimatedConsumption
        {
            get => gasEstimatedConsumption;
            set
            {
                gasEstimatedConsumption = value;
                NotifyPropertyChanged();
            }
        }

        bool isBottledGas;
        public bool IsBottledGas
        {
            get => isBottledGas;
            set
            {
                isBottledGas = value;
                NotifyPropertyChanged();
            }
        }

        int noOfBottledGas;
        public int NoOfBottledGas
        {
            get => noOfBottledGas;
            set
            {
                noOfBottledGas = value;
                NotifyPropertyChanged();
            }
        }

        bool hasEnergyMessage;
        public bool HasEnergyMessage
        {
            get => hasEnergyMessage;
            set
            {
                hasEnergyMessage = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The setter also notifies WebViewSource, because that property is rebuilt from this field
        /// on every read.
        /// </summary>
        string energyMessage;
        public string EnergyMessage
        {
            get => energyMessage;
            set
            {
                energyMessage = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(WebViewSource));
            }
        }

        /// <summary>
        /// Wraps the message in a small Helvetica div. The text is inserted as-is, so any markup in
        /// it is rendered, and a null message yields an empty div.
        /// </summary>
        public HtmlWebViewSource WebViewSource
        {
            get
            {
                return new HtmlWebViewSource { Html = "<html><body><div style=\"font-size: small; font-family: 'Helvetica'; \">" + energyMessage + "</div></body></html>"};
            }
        }

        bool isPopUp;
        public bool IsPopUp
        {
            get => isPopUp;
            set
            {
                isPopUp = value;
                NotifyPropertyChanged();
            }
        }

        public MoveInPlanListPageViewModel(BindableObject page, MMIDefaultPlan defaultPlan, List<MMIDefaultPlan> selectedPlans,
                                           MMIRequestRetrieval requestRetrieval, bool defaultPropertyPool,
                                           bool defaultPropertyGas, bool defaultPropertySolar, List<string> defaultElectricityBillEstimate, List<string> defaultGasBillEstimate) : base(page)
        {
            // Undoes this step. The closure uses the constructor arguments, so the defaults it
            // restores are the values passed in when the page was built, not later ones.
            BackCommand = new Command(async () =>
          {
              // Runs the plan's own step-back on the shared selection list before the restores
              // below.
              defaultPlan.PreviousPlan(selectedPlans);

              // For an electricity plan, this restores the pool, gas and solar flags on the
              // request's property and each electricity plan's bill estimate. A gas plan restores
              // only gas bill estimates, and any other plan type restores nothing here.
              if (defaultPlan is MMIElectricityPlan)
              {
                  requestRetrieval.Property.Pool = defaultPropertyPool;
                  requestRetrieval.Property.Gas = defaultPropertyGas;
                  requestRetrieval.Property.Solar = defaultPropertySolar;
                  var k = 0;
                  // Estimates are matched to plans by position, so the default list needs at least
                  // as many entries as PlanList.Electricity, in the same order. PlanList must also
                  // be set before Back is used.
                  foreach (MMIElectricityPlan p in PlanList.Electricity)
                  {
                      p.BillEstimate = defaultElectricityBillEstimate[k++];
                  }
              }
              else if (defaultPlan is MMIGasPlan)
              {
                  var i = 0;
                  // Uses the same positional matching as above, against defaultGasBillEstimate.
                  foreach (MMIGasPlan g in PlanList.Gas)
                  {
                      g.BillEstimate = defaultGasBillEstimate[i++];
                  }
              }

              // Count - 2 is the page beneath this one, which NavigateBack will reveal, so the
              // stack must hold at least two pages.
              var index = NavigationService.Navigation.NavigationStack.Count - 2;
              // When the page underneath is the summary page, electricity entries are removed from
              // the shared selection list before returning to it.
              if (NavigationService.Navigation.NavigationStack[index].GetType().Equals(typeof(MoveInPlanSummaryPage)))
              {
                  selectedPlans.RemoveAll(plan => plan.ConnectionType == MMIConnectionType.Electricity);
              }

              // Navigates last, after all restores, so the page returned to sees the restored
              // values.
              await NavigationService.NavigateBack(true);

          });
        }
    }
}
