/*
 * Drives one step of a move-in plan picker, where a page shows either electricity, gas or bottled
 * gas plans and hands the chosen plan to a summary page. The constructor picks the stage in the
 * order electricity, then gas, then bottled gas, dropping to the next stage when the current one
 * has no plans, and sets whether skip or cancel is offered. Default property flags and bill
 * estimate strings are captured at construction so the back button can restore them after settings
 * or slider changes altered them. The isNavigating flag is shared by taps, list selection and
 * sliders to stop a second action starting while one is in flight; OnAppearing clears it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MoveInPlanListPage : ContentPage
	{
		MoveInPlanListPageViewModel vm;
		/// <summary>
		/// Replaced when the settings page reports an update, so later navigation uses the updated
		/// request.
		/// </summary>
		MMIRequestRetrieval requestRetrieval;
		MMIDefaultPlan plan;
		/// <summary>
		/// Shared with the following pages, which add to or remove from it as the user moves
		/// through the stages.
		/// </summary>
		List<MMIDefaultPlan> selectedPlans;
		bool isNavigating;
		/// <summary>
		/// Swapped on every slider change so that only the last change within 100 ms leads to a gas
		/// price request.
		/// </summary>
		CancellationTokenSource tokenSource;

		/// <summary>
		/// Snapshot taken only on the electricity stage and written back to the request when the
		/// user goes back.
		/// </summary>
		private bool defaultPropertyPool;
		private bool defaultPropertyGas;
		private bool defaultPropertySolar;
		/// <summary>
		/// Index-aligned with defaultElectricityPlans: entry i is the estimate that plan i had when
		/// the page was built.
		/// </summary>
		private List<string> defaultElectricityBillEstimate;
		private List<MMIElectricityPlan> defaultElectricityPlans;
		private List<string> defaultGasBillEstimate;

		/// <summary>
		/// A plan that is not electricity, gas or bottled gas passes the stage checks unchanged. A
		/// bottled gas stage with no bottled gas plans throws.
		/// </summary>
		public MoveInPlanListPage (
			MoveInData moveInData, MMIRequestRetrieval requestRetrieval, MMIPlanList planList, int peopleAtProp, MMIEstimationDuration duration, int noOfBottledGas, MMIDefaultPlan plan,
			List<MMIDefaultPlan> selectedPlans = null)
		{
			tokenSource = new CancellationTokenSource();
			NavigationPage.SetHasNavigationBar(this, false);

			vm = new MoveInPlanListPageViewModel(this, plan, selectedPlans, requestRetrieval, requestRetrieval.Property.Pool, requestRetrieval.Property.Gas, requestRetrieval.Property.Solar, planList.Electricity.Select(p => p.BillEstimate).ToList(), planList.Gas.Select(p => p.BillEstimate).ToList());
			vm.MoveInData = moveInData;
			vm.PlanList = planList;
			vm.PeopleAtProp = peopleAtProp;
			vm.Duration = duration;
			vm.NoOfBottledGas = noOfBottledGas;
			BindingContext = vm;
			this.requestRetrieval = requestRetrieval;

			if (selectedPlans == null)
			{
				this.selectedPlans = new List<MMIDefaultPlan>();
			}
			else
			{
				this.selectedPlans = selectedPlans;
			}

			int plansElectricity = planList.Electricity?.Count ?? 0;
			int plansGas = planList.Gas?.Count ?? 0;
			int plansBottledGas = planList.BottledGas?.Count ?? 0;
			// E -> NG -> BG
			if (plan is MMIElectricityPlan)
			{
				defaultPropertyPool = requestRetrieval.Property.Pool;
				defaultPropertyGas = requestRetrieval.Property.Gas;
				defaultPropertySolar = requestRetrieval.Property.Solar;
				defaultElectricityBillEstimate = planList.Electricity.Select(p => p.BillEstimate).ToList();
				defaultElectricityPlans = planList.Electricity.ToList();
				// With no electricity plans the page becomes the gas stage, and the gas checks
				// below then run on it.
				if (plansElectricity == 0)
				{
					plan = new MMIGasPlan();
				}
				else if (plansGas + plansBottledGas == 0)
				{
					// Electricity is the only stage with plans, so skipping would leave nothing to
					// pick and cancel is offered instead.
					vm.ShowSkip = false;
				}
			}
			if (plan is MMIGasPlan)
			{
				vm.Duration = MMIEstimationDuration.Monthly;
				defaultGasBillEstimate = planList.Gas.Select(p => p.BillEstimate).ToList();
				// Gas plans from the named provider are listed only when an electricity plan from
				// that same provider is already selected.
				if (!this.selectedPlans.Exists(p => p.ConnectionType == MMIConnectionType.Electricity && p.ProviderName == "Alinta"))
				{
					vm.PlanListGas = planList.Gas.Where(p => p.ProviderName != "Alinta").ToList();
				}
				else
				{
					vm.PlanListGas = planList.Gas;
				}
				// Recounted after filtering, so a gas list that held only "Alinta" plans counts as
				// empty and the flow moves on to bottled gas, when there are bottled gas plans;
				// otherwise the empty gas stage is shown, with skip or cancel.
				plansGas = vm.PlanListGas?.Count ?? 0;
				if (plansGas == 0 && plansBottledGas > 0)
				{
					// Example: 0 electricity, 0 gas left after filtering and 2 bottled gas plans
					// gives a bottled gas page.
					plan = new MMIBottledGasPlan();
				}
				else if (this.selectedPlans.Count == 0)
				{
					vm.ShowSkip = false;
				}
				else
				{
					// Read as ShowSkip && !SkipBottledGas when moving on, so pages after this one
					// get that combined flag.
					vm.SkipBottledGas = true;
				}
			}
			if (plan is MMIBottledGasPlan)
			{
				if (plansBottledGas == 0)
				{
					throw new InvalidOperationException("This should not be happening.");
				}
				if (this.selectedPlans.Count == 0)
				{
					vm.ShowSkip = false;
				}
			}
			this.plan = plan;

			InitializeComponent();

			// The connection type's display name is shown in upper case and bold between the two
			// plain parts.
			lblHeadline.FormattedText = new FormattedString
			{
				Spans =
				{
					new Span { Text = "Select your ", ForegroundColor = Colors.Maroon, FontSize = 20 },
					new Span {
						Text = Enumerations.GetDisplayString(plan.ConnectionType).ToUpper(),
						FontAttributes = FontAttributes.Bold,
						ForegroundColor = Colors.Maroon,
						FontSize = 22
					},
					new Span { Text = " plan", ForegroundColor = Colors.Maroon, FontSize = 20 }
				}
			};
			string article = "a ";
			// These three types take "an "; all other types take "a " in the footer sentence.
			if (plan.ConnectionType == MMIConnectionType.Electricity || plan.ConnectionType == MMIConnectionType.Internet || plan.ConnectionType == MMIConnectionType.Insurance)
			{
				article = "an ";
			}
			string verbiage = "skip";
			if (vm.ShowSkip == false)
			{
				verbiage = "cancel";
			}
			lblFooter.Text = $"If you do not want to select {article}{Enumerations.GetDisplayString(plan.ConnectionType).ToLower()} plan, please click the {verbiage} button below.";

			PopulatePlanItemList();
			AddGestures();
		}

		protected override void OnAppearing()
		{
			this.isNavigating = false;
			base.OnAppearing();
		}

		protected override bool OnBackButtonPressed()
		{
			// Done before the switch so the earlier stage's plan state is unwound first.
			this.plan.PreviousPlan(this.selectedPlans);
			switch (this.plan)
			{
				case MMIElectricityPlan _:
					requestRetrieval.Property.Pool = this.defaultPropertyPool;
					requestRetrieval.Property.Gas = this.defaultPropertyGas;
					requestRetrieval.Property.Solar = this.defaultPropertySolar;
					int i = 0;
					foreach (MMIElectricityPlan p in defaultElectricityPlans)
					{
						// Restores onto the plans captured with the snapshot, so count and order
						// match even after a settings update replaced the list.
						p.BillEstimate = defaultElectricityBillEstimate[i++];
					}
					break;
				case MMIGasPlan _:
					i = 0;
					// Restores by position against the snapshot taken in the constructor. The
					// slider recalculation writes estimates onto these same plan objects, so they
					// would otherwise keep the slider-based values.
					foreach (MMIGasPlan p in vm.PlanList.Gas)
					{
						p.BillEstimate = defaultGasBillEstimate[i++];
					}
					break;
			}
			// The page directly below this one on the stack; if it is the summary page,
			// electricity selections are dropped from the shared list.
			int stackPosition = NavigationService.Navigation.NavigationStack.Count - 2;
			if (NavigationService.Navigation.NavigationStack[stackPosition].GetType().Equals(typeof(MoveInPlanSummaryPage)))
			{
				this.selectedPlans.RemoveAll(plan => plan.ConnectionType == MMIConnectionType.Electricity);
			}
			return base.OnBackButtonPressed();
		}

		private void AddGestures()
		{
			frPeopleAtProp.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(async () =>
				{
					if (isNavigating)
					{
						return;
					}
					isNavigating = true;
					MoveInSettingsPage moveInSettingsPage = new MoveInSettingsPage(vm.MoveInData, requestRetrieval, vm.PeopleAtProp, vm.Duration);
					// The sender is an object array holding, in order, the request, plan list,
					// people count and duration; the casts depend on that order.
					moveInSettingsPage.OnUpdateSelected += new EventHandler((object sender, EventArgs e) =>
					{
						object[] args = (object[])sender;
						this.requestRetrieval = (MMIRequestRetrieval)args[0];
						this.vm.PlanList = (MMIPlanList)args[1];
						this.vm.PeopleAtProp = (int)args[2];
						this.vm.Duration = (MMIEstimationDuration)args[3];
						// Clearing the source first makes the list view rebind even when the same
						// list instance comes back.
						PlanItemListView.ItemsSource = null;
						PlanItemListView.ItemsSource = vm.PlanList.Electricity;
					});
					await NavigationService.NavigateTo(moveInSettingsPage, true);
				})
			});
			frDuration.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(async () =>
				{
					if (isNavigating)
					{
						return;
					}
					isNavigating = true;
					MoveInSettingsPage moveInSettingsPage = new MoveInSettingsPage(vm.MoveInData, requestRetrieval, vm.PeopleAtProp, vm.Duration);
					moveInSettingsPage.OnUpdateSelected += new EventHandler((object sender, EventArgs e) =>
					{
						object[] args = (object[])sender;
						this.requestRetrieval = (MMIRequestRetrieval)args[0];
						this.vm.PlanList = (MMIPlanList)args[1];
						this.vm.PeopleAtProp = (int)args[2];
						this.vm.Duration = (MMIEstimationDuration)args[3];
						PlanItemListView.ItemsSource = null;
						PlanItemListView.ItemsSource = vm.PlanList.Electricity;
					});
					await NavigationService.NavigateTo(moveInSettingsPage, true);
				})
			});
			lblVicLink.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(async () =>
				{
					if (isNavigating)
					{
						return;
					}
					isNavigating = true;
					Uri uri = new Uri($"https://compare.switchon.vic.gov.au");
					await NavigationService.NavigateTo(new MoveInWebViewPage("Energy Compare", uri, 0, false), true);
				})
			});
		}

		private void PopulatePlanItemList()
		{
			vm.IsLoading = true;
			// The view work is queued onto the UI thread, so IsLoading is set back to false on the
			// next line without waiting for it.
			Device.BeginInvokeOnMainThread(() =>
			{
				if (vm.PlanList == null)
				{
					lblNoPlans.IsVisible = true;
				}
				else
				{
					switch (plan.ConnectionType)
					{
						case MMIConnectionType.Electricity:
							slBillingOpitons.IsVisible = true;
							lblDisclaimer.IsVisible = true;
							PlanItemListView.ItemsSource = vm.PlanList.Electricity;
							break;
						case MMIConnectionType.Gas:
							slGasEstimatedConsumption.IsVisible = true;
							// Values are set before IsEnabled is turned on, and the ValueChanged
							// handlers check IsEnabled, so these sets trigger no price request
							// unless the slider was already enabled.
							GasEstimatedConsumptionSlider.Value = 40;
							GasEstimatedDurationSlider.Value = 0.01;
							GasEstimatedConsumptionSlider.IsEnabled = true;
							GasEstimatedDurationSlider.IsEnabled = true;
							PlanItemListView.ItemsSource = vm.PlanListGas;
							break;
						case MMIConnectionType.BottledGas:
							vm.IsBottledGas = true;
							slBottledGasHeader.IsVisible = true;
							if (requestRetrieval.ConnectionDetails.BottledGasDetails.ConfirmedBottledGas)
							{
								lblConfirmedBottledGas.Text = "Early serviceability searches performed by Elgas has identified a previous bottled gas connection at this address. Please select Elgas as your bottled gas provider below.";
							}
							else
							{
								lblConfirmedBottledGas.Text = "Early serviceability searches performed by Elgas has not identified an active Bottled Gas connection at this address. However, IF you know that the property has Bottled Gas, you should proceed and pick Elgas as your bottled gas provider.";
							}
							if (string.IsNullOrWhiteSpace(requestRetrieval.ConnectionDetails.BottledGasDetails.CompliancePlate))
							{
								// With no compliance plate there is no bottle count to show, so
								// the count is zeroed and its slider stays hidden.
								vm.NoOfBottledGas = 0;
							}
							else
							{
								slCompliancePlate.IsVisible = true;
								NoOfBottledGasSlider.Value = NoOfBottledGasSlider.Minimum + 0.01;
								lblCompliancePlate.Text = requestRetrieval.ConnectionDetails.BottledGasDetails.CompliancePlate;
								vm.NoOfBottledGas = requestRetrieval.ConnectionDetails.BottledGasDetails.NoOfGasBottles;
								NoOfBottledGasSlider.IsEnabled = true;
							}
							PlanItemListView.ItemsSource = vm.PlanList.BottledGas;
							break;
						case MMIConnectionType.Internet:
							break;
						case MMIConnectionType.PayTV:
							break;
						case MMIConnectionType.Phone:
							break;
						case MMIConnectionType.Insurance:
							break;
					}
					// Whether there is a message is set for any state, but the text itself is
					// filled in only for VIC properties below.
					vm.HasEnergyMessage = string.IsNullOrWhiteSpace(requestRetrieval.ConnectionDetails.EnergyMessage) == false;
				}

				if ((requestRetrieval.Property.State == MMIState.VIC && string.IsNullOrWhiteSpace(requestRetrieval.ConnectionDetails.EnergyMessage) == false))
				{
					vm.EnergyMessage = requestRetrieval.ConnectionDetails.EnergyMessage;
				}
			});
			vm.IsLoading = false;
		}

		private async void PlanItemListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (isNavigating)
			{
				((ListView)sender).SelectedItem = null;
				return;
			}
			isNavigating = true;
			vm.IsLoading = true;

			if (e.SelectedItem is null)
			{
				vm.IsLoading = false;
				return;
			}
			this.plan = (MMIDefaultPlan)e.SelectedItem;
			// The summary page receives ShowSkip && !SkipBottledGas so it follows the same skip
			// rule as this page.
			await NavigationService.NavigateTo(new MoveInPlanSummaryPage(vm.MoveInData, requestRetrieval, vm.PlanList, vm.PeopleAtProp, vm.Duration, vm.NoOfBottledGas, this.plan, selectedPlans, vm.ShowSkip && !vm.SkipBottledGas), true);
			((ListView)sender).SelectedItem = null;
			vm.IsLoading = false;
		}

		private async void btnCancel_Clicked(object sender, EventArgs e)
		{
			vm.IsLoading = true;
			// Only a "Yes" disables the application's log and returns to the root page; "No" stays
			// here.
			if (await DisplayAlert("Are you sure?", "You're only 3 mins away from connecting to the best deals in the state and qualifying for FREE PIZZA!\n\nAre you sure you want to leave?", "Yes", "No"))
			{
				await App.MoveInPlanService.DisableLog(vm.MoveInData.ApplicationID);
				await NavigationService.NavigateToRoot();
			}
			vm.IsLoading = false;
		}

		private async void btnSkip_Clicked(object sender, EventArgs e)
		{
			vm.IsLoading = true;
			// Awaiting the short delay returns control to the UI loop before NextPlan runs.
			await Task.Delay(50);
			await plan.NextPlan(vm.MoveInData, requestRetrieval, vm.PlanList, vm.PeopleAtProp, vm.Duration, vm.NoOfBottledGas, selectedPlans, vm.ShowSkip && !vm.SkipBottledGas);
			vm.IsLoading = false;
		}

		[SuppressMessage("Auto Generated", "SA1600:ElementsMustBeDocumented", Justification = "Auto Generated")]
		private void GasEstimatedConsumptionSlider_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			if (this.GasEstimatedConsumptionSlider.IsEnabled)
			{
				// Stays set until CalculateGasBillEstimate finishes, so list taps are ignored
				// while a recalculation is pending.
				isNavigating = true;

				vm.GasEstimatedConsumption = (int)Math.Round(e.NewValue);

				// The old source is taken and cancelled atomically, so an earlier pending delay
				// never reaches its continuation: OnlyOnRanToCompletion skips cancelled delays.
				CancellationTokenSource cts = Interlocked.Exchange(ref this.tokenSource, new CancellationTokenSource());
				cts.Cancel();

				Task.Delay(TimeSpan.FromMilliseconds(100), this.tokenSource.Token)
							.ContinueWith(
								t =>
								{
									CalculateGasBillEstimate();
								},
								CancellationToken.None,
								TaskContinuationOptions.OnlyOnRanToCompletion,
								TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		[SuppressMessage("Auto Generated", "SA1600:ElementsMustBeDocumented", Justification = "Auto Generated")]
		private void GasEstimatedDurationSlider_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			if (this.GasEstimatedDurationSlider.IsEnabled)
			{
				isNavigating = true;
				double newValue = Math.Round(e.NewValue);
				// The label uses the enum name at the rounded position, before the snap below.
				// Example: 2.6 rounds to 3, shows name index 3, then snaps to 4.
				lblGasEstimatedDuration.Text = Enum.GetNames(typeof(MMIEstimationDuration)).GetValue((int)newValue).ToString();
				// Values below 2 snap to 0 and all others to 4, so only these two enum values
				// reach the view model.
				if (newValue < 2)
				{
					newValue = 0.00;
				}
				else
				{
					newValue = 4.00;
				}
				// Setting the value here raises ValueChanged again with the snapped value, which
				// gives the same result and restarts the 100 ms debounce.
				GasEstimatedDurationSlider.Value = newValue;
				vm.Duration = (MMIEstimationDuration)((int)newValue);
				CancellationTokenSource cts = Interlocked.Exchange(ref this.tokenSource, new CancellationTokenSource());
				cts.Cancel();
				Task.Delay(TimeSpan.FromMilliseconds(100), this.tokenSource.Token)
							.ContinueWith(
								t =>
								{
									CalculateGasBillEstimate();
								},
								CancellationToken.None,
								TaskContinuationOptions.OnlyOnRanToCompletion,
								TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		[SuppressMessage("Auto Generated", "SA1600:ElementsMustBeDocumented", Justification = "Auto Generated")]
		private void NoOfBottledGasSlider_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			if (this.NoOfBottledGasSlider.IsEnabled)
			{
				// Rounded so that the bottle count is a whole number.
				double newValue = Math.Round(e.NewValue);
				vm.NoOfBottledGas = (int)newValue;
			}
		}

		private async void CalculateGasBillEstimate()
		{
			// The returned list is read by index against PlanListGas, so entry i is the price of
			// plan i.
			List<decimal> gasBillEstimates = await App.MoveInPlanService.GetGasPrice(vm.Duration, vm.GasEstimatedConsumption, vm.PlanListGas.Select(p => p.PlanID).ToList());
			if (gasBillEstimates == null)
			{
				lblNoPlans.IsVisible = true;
			}
			else
			{
				// ToList copies the list, not the plans: removals leave PlanListGas whole, while
				// the new estimate strings land on the shared plan objects.
				List<MMIGasPlan> planGas = vm.PlanListGas.ToList();
				// Walks backwards so RemoveAt does not shift plans not yet visited. Example:
				// estimates [10.5, -1, 0] drop plan 2, mark plan 3 "Special" and give plan 1 "$
				// 10.50".
				for (int i = planGas.Count - 1; i >= 0; i--)
				{
					decimal gasEstimate = gasBillEstimates[i];
					if (gasEstimate == -1)
					{
						planGas.RemoveAt(i);
					}
					else
					{
						planGas[i].BillEstimate = gasEstimate == 0 ? "Special" : $"$ {gasEstimate:F2}";
					}
				}
				if (planGas.Count > 0)
				{
					PlanItemListView.ItemsSource = null;
					PlanItemListView.ItemsSource = planGas;
				}
				else
				{
					lblNoPlans.IsVisible = true;
				}
			}
			// Clears the flag set by the sliders, so list taps work again once prices are shown.
			isNavigating = false;
		}

		private void wb_Navigating(object sender, WebNavigatingEventArgs e)
		{
			// Every navigation from the web view is handed to the app-wide link handler.
			App.WebViewOpenLinkInBrowser(e);
		}
	}
}
