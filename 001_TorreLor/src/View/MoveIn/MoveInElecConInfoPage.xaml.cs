/*
 * Collects electricity connection details for a move-in request and moves the user on to the next
 * step. The constructor hands the move-in data, chosen plans and submission data to a view model,
 * then shows or hides controls based on the retrieved request's energisation status, distributor
 * and property state. Tap gestures on three frames toggle matching view-model flags, and a picker
 * shows or hides the keys section. On Next, the view model builds the submission, and the page
 * goes to the disconnect-address page when any electricity, gas or bottled gas disconnection is
 * required, otherwise to the consent page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;

namespace TorreLor.View.MoveIn
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MoveInElecConInfoPage : ContentPage
	{
		MoveInElecConInfoPageViewModel vm;
		MMIRequestRetrieval requestRetrieval;
		public MoveInElecConInfoPage(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, List<MMIDefaultPlan> selectedPlans, MMIRequestSubmission submitData)
		{
			// The view model gets its data before InitializeComponent so that bindings see it, and
			// PopulateControl and AddGestures run after it because they use the named XAML
			// controls it creates.
			NavigationPage.SetHasNavigationBar(this, false);
			vm = new MoveInElecConInfoPageViewModel(this);
			BindingContext = vm;
			vm.moveInData = moveInData;
			vm.selectedPlans = selectedPlans;
			vm.submitData = submitData;
			this.requestRetrieval = requestRetrieval;
			InitializeComponent();
			PopulateControl();
			AddGestures();
		}

		bool isNavigating = false;
		protected override void OnAppearing()
		{
			isNavigating = false;
			base.OnAppearing();
		}
		private void PopulateControl()
		{
			if (requestRetrieval.ConnectionDetails.ElectricityDetails.EnergisationStatus == MMIEnergisationStatus.Deactive)
			{
				// Energisation Status is deactive => show disclaimer message
				lblEnergisationDeactive.IsVisible = true;
			}
			// Only the EA and EX distributors reveal a section; any other distributor leaves both
			// hidden.
			switch (requestRetrieval.ConnectionDetails.ElectricityDetails.Distributor)
			{
				case MMIElectricityDistributor.EA:
					slDistributorEA.IsVisible = true;
					break;
				case MMIElectricityDistributor.EX:
					slDistributorEX.IsVisible = true;
					break;
			}
			// Only VIC properties show the extra section, and their power text says "unrestricted"
			// where every other state gets "unhindered".
			if (requestRetrieval.Property.State == MMIState.VIC)
			{
				// If selection state is Vic, show message with dot
				slStateVic.IsVisible = true;
				ensureYourPowerText.Text = "To ensure your power is connected you must make sure that there is clear and unrestricted access to the meter and the main switch is in the off position prior to the connection date and your local electricity distributor will attempt to re-energise the property.";
			}
			else
			{
				ensureYourPowerText.Text = "To ensure your power is connected you must make sure that there is clear and unhindered access to the meter and the main switch is in the off position prior to the connection date and your local electricity distributor will attempt to re-energise the property.";
			}
		}
		private void AddGestures()
		{
			frDisconnected.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					// Each tap flips the flag, so two taps restore the original value.
					vm.Disconnected = !vm.Disconnected;
				})
			});
			frRenovations.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					vm.Renovations = !vm.Renovations;
				})
			});
			frMainSwitch.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					vm.MainSwitch = !vm.MainSwitch;
				})
			});
		}
		private void bpAttendInspection_SelectedIndexChanged(object sender, EventArgs e)
		{
			var picker = (CustomRenderers.CustomPicker)sender;
			// The keys section is shown only when the selection text is exactly "Leave Keys".
			if (picker.SelectedItem.ToString() == "Leave Keys")
			{
				slKeysLeft.IsVisible = true;
			}
			else
			{
				slKeysLeft.IsVisible = false;
			}
		}
		private async void btnNext_Clicked(object sender, EventArgs e)
		{
			vm.IsLoading = true;
			// The short delay yields so the loading state can take effect before the submission is
			// built.
			await Task.Delay(50);
			var submitData = vm.SetSubmitData(requestRetrieval);
			// The disconnection flags are read from the view model's submission data after
			// SetSubmitData has run.
			if (vm.submitData.ConnectionDetails.ElectricityDetails.DisconnectionRequired ||
			vm.submitData.ConnectionDetails.GasDetails.DisconnectionRequired ||
			vm.submitData.ConnectionDetails.BottledGasDetails.DisconnectionRequired)
			{
				// Go to Disconnect Address page
				await NavigationService.NavigateTo(new MoveInDisconnectAddrPage(vm.moveInData, requestRetrieval, vm.selectedPlans, submitData), true);
			}
			else
			{
				// Get Consent and go to Consent page
				var consentPage = new MoveInConsentPage(vm.moveInData, vm.selectedPlans, submitData, null);
				// If consent setup returns false, the page stays put and only the loading state is
				// cleared.
				if (await consentPage.InitConsent())
				{
					await NavigationService.NavigateTo(consentPage, true);
				}
			}
			vm.IsLoading = false;
		}
	}
}
