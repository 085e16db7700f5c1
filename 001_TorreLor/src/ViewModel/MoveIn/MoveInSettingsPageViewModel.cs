/*
 * Collects household settings for a move-in and estimates electricity bills for the available
 * plans. The caller sets requestRetrieval first. PopulateSettings then copies the property's pool,
 * gas, solar and state values into the view model. GetPlans reads the connection details, asks the
 * plan service for consumption over the chosen Duration, and writes a bill estimate string onto
 * each electricity plan.
 */
using System.Threading.Tasks;

using Xamarin.Forms;
using Newtonsoft.Json;

using TorreLor.Extensions;
using TorreLor.Model;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInSettingsPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        private MMIEstimationDuration duration;
        /// <summary>
        /// Defaults to one person at the property.
        /// </summary>
        private int peopleAtProp = 1;
        private bool hasPool;
        private bool hasGas;
        private bool hasSolarPanels;

        public MoveInData moveInData;
        public MMIRequestRetrieval requestRetrieval;
        public MMIState state;
        /// <summary>
        /// The last consumption figure returned by the plan service, kept after GetPlans has run.
        /// </summary>
        public decimal consumptions = 0;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public int PeopleAtProp
        {
            get => peopleAtProp;
            set
            {
                if (peopleAtProp != value)
                {
                    peopleAtProp = value;
                    NotifyPropertyChanged(nameof(PeopleAtProp));
                }
            }
        }

        public MMIEstimationDuration Duration
        {
            get => duration;
            set
            {
                if (duration != value)
                {
                    duration = value;
                    NotifyPropertyChanged(nameof(Duration));
                }
            }
        }

        public bool HasPool
        {
            get => hasPool;
            set
            {
                hasPool = value;
                NotifyPropertyChanged(nameof(HasPool));
            }
        }

        public bool HasGas
        {
            get => hasGas;
            set
            {
                hasGas = value;
                NotifyPropertyChanged(nameof(HasGas));
            }
        }

        public bool HasSolarPanels
        {
            get => hasSolarPanels;
            set
            {
                hasSolarPanels = value;
                NotifyPropertyChanged(nameof(HasSolarPanels));
            }
        }

        public MoveInSettingsPageViewModel(BindableObject page) : base(page) { }

        /// <summary>
        /// Returns false and leaves every setting unchanged when requestRetrieval is null. The
        /// state set here feeds GetPlans, so this has to be called first.
        /// </summary>
        public bool PopulateSettings()
        {
            if (requestRetrieval == null) return false;
            HasPool = requestRetrieval.Property.Pool;
            HasGas = requestRetrieval.Property.Gas;
            HasSolarPanels = requestRetrieval.Property.Solar;
            state = requestRetrieval.Property.State;
            return true;
        }

        public async Task<MMIPlanList> GetPlans()
        {
            var plans = new MMIPlanList();
            // requestRetrieval must be non-null here; the only case handled is missing connection
            // details, which returns an empty plan list.
            var connectionDetails = requestRetrieval.ConnectionDetails;
            if (connectionDetails == null) return plans;
            plans.Electricity = connectionDetails.ElectricityDetails.Plans;
            plans.Gas = connectionDetails.GasDetails.Plans;
            plans.BottledGas = connectionDetails.BottledGasDetails.Plans;
            decimal cost;

            double numberOfDays;
            // Average days per period in a 365-day year: 365/12 rounded to 30.42, then 365/4 and
            // 365/2. Any other duration uses 0, so only the usage charge counts.
            switch (duration)
            {
                case MMIEstimationDuration.Monthly:
                    numberOfDays = 30.42;
                    break;
                case MMIEstimationDuration.Quarterly:
                    numberOfDays = 91.25;
                    break;
                case MMIEstimationDuration.Semiannually:
                    numberOfDays = 182.5;
                    break;
                case MMIEstimationDuration.Annually:
                    numberOfDays = 365;
                    break;
                default:
                    numberOfDays = 0.0;
                    break;
            }
            // hasSolarPanels is not passed, so it has no effect on the estimate.
            consumptions = await App.MoveInPlanService.GetConsumptions(state, duration, peopleAtProp, hasPool, hasGas);
            foreach (var electricityPlan in plans.Electricity)
            {
                // Days times the daily charge, plus consumption times the unit charge, divided by
                // 100. For a monthly period with a daily charge of 100, consumption of 200 and a
                // unit charge of 25: (3042 + 5000) / 100 = 80.42.
                cost = ((decimal)(numberOfDays * electricityPlan.MaxDiscountDailyCharge) + (consumptions * (decimal)electricityPlan.MaxDiscountPerUnitCharge)) / 100;
                // Formatted to two decimals after the currency symbol and a space; a cost of zero
                // shows "Special". Gas and bottled gas plans are returned without estimates.
                electricityPlan.BillEstimate = cost != 0 ? string.Format(Culture.CurrencySymbol + " {0:F2}", cost) : "Special";
            }
            return plans;
        }
    }
}
