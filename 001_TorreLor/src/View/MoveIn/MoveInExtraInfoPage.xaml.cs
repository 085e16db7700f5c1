/*
 * Runs the extra-information step of a move-in flow. The page builds its view model from the
 * move-in data, the retrieved request, the chosen plans and the submission being assembled, then
 * reveals optional sections based on those plans. A section appears when at least one selected
 * plan's settings ask for it. The energisation picker also depends on the retrieved electricity
 * status, and its answer defaults to "Yes" when it stays hidden. Tappable frames flip flags on the
 * view model or focus pickers, and the alternate billing address control pushes its fields into
 * the view model on every change before Next validates it.
 */
using TorreLor.Behaviors;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.ContentViews;
using TorreLor.ViewModel.MoveIn;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInExtraInfoPage : ContentPage
    {
        /// <summary>
        /// The view model is also the BindingContext, so every toggle and picker on the page reads
        /// and writes its properties.
        /// </summary>
        MoveInExtraInfoPageViewModel vm;

        /// <summary>
        /// Used by the state and electricity checks in PopulateControl and passed on to the view
        /// model's NextPage.
        /// </summary>
        MMIRequestRetrieval requestRetrieval;

        bool isNavigating;

        public MoveInExtraInfoPage(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, List<MMIDefaultPlan> selectedPlans, MMIRequestSubmission submitData)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // The view model is created and set as BindingContext before InitializeComponent, so
            // XAML bindings resolve against it from the start. It also receives the request's
            // connection date.
            vm = new MoveInExtraInfoPageViewModel(this, requestRetrieval.ConnectionDate);
            BindingContext = vm;
            vm.moveInData = moveInData;
            vm.selectedPlans = selectedPlans;
            vm.submitData = submitData;
            this.requestRetrieval = requestRetrieval;

            // Named controls such as AltBillingAddress only exist after this call, so every step
            // below that touches them must come after it.
            InitializeComponent();
            // Seeds the mandatory-field flag once. The callback below keeps it and the five
            // address parts in step with later edits.
            vm.AltBillingMandatoryFields = AltBillingAddress.HasMandatoryFields();
            AltBillingAddress.SetOnAddressInformationChange(() =>
            {
                vm.AltBillingMandatoryFields = AltBillingAddress.HasMandatoryFields();
                vm.AltStreetNumber = AltBillingAddress.GetStreetNumber();
                vm.AltStreetName = AltBillingAddress.GetStreetName();
                vm.AltSuburb = AltBillingAddress.GetSuburb();
                vm.AltPostcode = AltBillingAddress.GetPostcode();
                vm.AltState = AltBillingAddress.GetState();
            });
            PopulateControl();
            AddGestures();
        }

        protected override void OnAppearing()
        {
            // Cleared every time the page comes back into view, so returning from a pushed page
            // starts with the flag false.
            isNavigating = false;
            base.OnAppearing();
        }

        void PopulateControl()
        {
            // Joint financial responsibility needs both a secondary occupant and at least one plan
            // that allows it. For example, a single occupant with such a plan leaves the frame as
            // it was.
            if (vm.submitData.HasSecondaryOccupant)
            {
                if (vm.selectedPlans.Exists(plan => plan.PlanSettings.ShowJointFinancialResponsibility))
                {
                    frExtraBilling.IsVisible = true;
                }
            }

            // Each check is an "any plan" test. With two plans where only one has ShowConcession,
            // the concession frame still shows. These checks only ever turn things on, so anything
            // unmatched keeps the state set in XAML.
            if (vm.selectedPlans.Exists(plan => plan.PlanSettings.ShowConcession))
            {
                frConcession.IsVisible = true;
            }

            if (vm.selectedPlans.Exists(plan => plan.PlanSettings.AllowConcessionEntry))
            {
                vm.AllowConcessionEntry = true;
            }

            //Show text if propery is in Victoria
            if (requestRetrieval.Property.State == MMIState.VIC)
            {
                lblEnsureLifeSupportCorrect.IsVisible = true;
            }

            // Life support entry is switched on in the view model rather than on a control, so the
            // bound inputs decide how it appears.
            if (vm.selectedPlans.Exists(plan => plan.PlanSettings.AllowLifeSupportEntry))
            {
                vm.AllowLifeSupportEntry = true;
            }

            if (vm.selectedPlans.Exists(plan => plan.PlanSettings.ShowGoNeutral))
            {
                slGoNeutral.IsVisible = true;
            }

            //Check to see if electricity is already on; if yes then no need to show the options
            if (vm.selectedPlans.Exists(plan => plan.PlanSettings.ShowEnergisation) && requestRetrieval.ConnectionDetails.ElectricityDetails.EnergisationStatus != MMIEnergisationStatus.Empty)
                slEnergisation.IsVisible = true;
            else
                vm.IsElectricityOn = "Yes";
        }

        /// <summary>
        /// Turns frames into tap targets. The first group flips a boolean on the view model, so one
        /// tap checks and a second unchecks. The later group focuses an input inside the frame
        /// instead.
        /// </summary>
        void AddGestures()
        {
            frBillsEmail.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.BillsEmail = !vm.BillsEmail;
                })
            });

            frAltBillingAddr.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.AltBillingAddr = !vm.AltBillingAddr;
                })
            });

            frExtraBilling.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.ExtraBilling = !vm.ExtraBilling;
                })
            });

            frMarketingEmails.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.MarketingEmails = !vm.MarketingEmails;
                })
            });

            frConcession.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.Concession = !vm.Concession;
                })
            });

            frSclerosis.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.Sclerosis = !vm.Sclerosis;
                })
            });

            frLifeSupport.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.LifeSupport = !vm.LifeSupport;
                })
            });

            frGoNeutral.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.GoNeutral = !vm.GoNeutral;
                })
            });

            frDisconnections.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.Disconnections = !vm.Disconnections;
                })
            });

            frConcessionType.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Focus is posted to the main thread, so a tap anywhere on the surrounding
                    // frame moves focus to the picker inside it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bpConcessionType.Focus();
                    });
                })
            });

            frConcessionExpiry.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dpConcessionExpiry.Focus();
                    });
                })
            });

            frLifeSupportType.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bpLifeSupportType.Focus();
                    });
                })
            });

            frConnectionDay.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dpConnectionDay.Focus();
                    });
                })
            });

            frIsElectricityOn.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        bpIsElectricityOn.Focus();
                    });
                })
            });

            // The canExecute delegate reports false while IsLoading is true. IsLoading is raised
            // before the terms page is pushed and lowered once the navigation await completes.
            goNeutralTerms.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    vm.IsLoading = true;
                    var goNeutralTerms = new Uri("https://www.energyaustralia.com.au/home/bills-and-accounts/go-carbon-neutral");
                    await NavigationService.NavigateTo(new MoveInWebViewPage("Go Carbon Neutral", goNeutralTerms), true);
                    vm.IsLoading = false;
                }, () => !vm.IsLoading)
            });
        }

        async void btnNext_Clicked(object sender, System.EventArgs e)    
        {
            vm.IsLoading = true;
            // Awaiting a short delay yields to the UI loop, giving the IsLoading change a chance
            // to render before the address check and navigation run.
            await Task.Delay(50);

            // The entered address is checked only when the alternate billing address option is on.
            // An invalid one shows an alert and keeps the user on this page, while an unchecked
            // option goes straight to NextPage.
            if (vm.AltBillingAddr)
            {
                if (await App.MoveInPlanService.IsAddressValid(AltBillingAddress.GetStreetNumber(), AltBillingAddress.GetStreetName(),
                                                                AltBillingAddress.GetSuburb(), AltBillingAddress.GetPostcode(),
                                                                AltBillingAddress.GetState()))
                {
                    await vm.NextPage(requestRetrieval);
                }
                else
                    await DialogService.DisplayAlert("Invalid", "Sorry the alternate billing address is invalid, please try again", "OK");
            }
            else
            {
                await vm.NextPage(requestRetrieval);
            }
            // Reached after either branch completes, so the loading state clears both after
            // advancing and after the invalid-address alert.
            vm.IsLoading = false;
        }
    }
}
