/*
 * Edits a move-in request's settings: the number of people at the property, an estimation
 * duration, and pool, gas and solar-panel toggles, all held in a view model that is the page's
 * binding context. The constructor loads the incoming data into the view model, sets the sliders,
 * fills the settings and wires tap toggles on three frames. Both buttons copy the toggles into the
 * request's property and fetch plans from the view model. Next then pushes a plan list page, while
 * OK raises OnUpdateSelected and goes back.
 */
using System;
using TorreLor.CustomRenderers;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.MoveIn;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.MoveIn
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveInSettingsPage : ContentPage
    {
        /// <summary>
        /// Raised by btnOk_Clicked with an object array of request, plans, people count and
        /// duration as the sender, and null event args.
        /// </summary>
        public event EventHandler OnUpdateSelected;

        MoveInSettingsPageViewModel vm;

        public MoveInSettingsPage(MoveInData moveInData, MMIRequestRetrieval requestRetrieval, int peopleAtProp, MMIEstimationDuration duration)
        {
            vm = new MoveInSettingsPageViewModel(this);
            vm.moveInData = moveInData;
            vm.requestRetrieval = requestRetrieval;
            // The binding context is set before InitializeComponent, so bindings declared on the
            // page resolve against this view model.
            BindingContext = vm;

            InitializeComponent();

            vm.PeopleAtProp = peopleAtProp;
            vm.Duration =duration;
            lblDuration.Text = Enumerations.GetDisplayString(duration);

            InitSetting();
            AddGestures();
        }

        /// <summary>
        /// Returns whatever PopulateSettings returns. Both sliders end up enabled on every path,
        /// and the ValueChanged handlers only act on enabled sliders.
        /// </summary>
        public bool InitSetting()
        {
            if (PopulateSettings())
            {
                if (DeviceInfoService.IsAndroid)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // On Android the values are set on the main thread with a 0.01 offset
                        // before enabling, so a count of 3 is written as 3.01.
                        PeopleSlider.Value = vm.PeopleAtProp+ 0.01;
                        // Casting the duration to int gives its slider position.
                        DurationSlider.Value = ((int)vm.Duration) + 0.01;
                        PeopleSlider.IsEnabled = true;
                        DurationSlider.IsEnabled = true;
                    });
                }
                else
                {
                    PeopleSlider.IsEnabled = true;
                    DurationSlider.IsEnabled = true;
                }
                return true;
            }
            else
            {
                PeopleSlider.IsEnabled = true;
                DurationSlider.IsEnabled = true;
                return false;
            }
        }

        bool PopulateSettings()
        {
            return vm.PopulateSettings();
        }

        void AddGestures()
        {
            frHasPool.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.HasPool = !vm.HasPool;
                })
            });

            frHasGas.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.HasGas = !vm.HasGas;
                })
            });

            frHasSolarPanels.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    vm.HasSolarPanels = !vm.HasSolarPanels;
                })
            });
        }

        async void btnNext_Clicked(object sender, EventArgs e)
        {
            vm.IsLoading = true;
            vm.requestRetrieval.Property.Pool = vm.HasPool;
            vm.requestRetrieval.Property.Gas = vm.HasGas;
            vm.requestRetrieval.Property.Solar = vm.HasSolarPanels;
            var dblplan = await vm.GetPlans();
            // The page is pushed before the consumption check, so the alert appears over the plan
            // list and loading is cleared only after it is dismissed.
            await NavigationService.NavigateTo(new MoveInPlanListPage(vm.moveInData, vm.requestRetrieval, dblplan, vm.PeopleAtProp,vm.Duration,0,new MMIElectricityPlan(),null), true);
            if (vm.consumptions == 0)
            {
                await DialogService.DisplayAlert("Alert", "The bill estimate will exclude typical consumption because it can not be calculated at the moment.", "OK");
            }
            vm.IsLoading = false;
        }

        void PeopleSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (PeopleSlider.IsEnabled)
            {
                // Setting the rounded value fires this handler again, for example 2.6 becomes 3,
                // and that second pass rounds 3 to itself.
                PeopleSlider.Value = Math.Round(e.NewValue);
            }
        }

        void DurationSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (DurationSlider.IsEnabled)
            {
                string DurationText;
                var sliderValue = Math.Round(e.NewValue);
                // Enum names are indexed by slider position, so this relies on the enum's
                // declaration order matching the slider scale.
                DurationText = Enum.GetNames(typeof(MMIEstimationDuration))[(int)sliderValue];
                lblDuration.Text = DurationText;
                // Position 3 is pushed to 4. Setting the value then re-enters this handler with 4,
                // so the label ends on the name at index 4.
                if(sliderValue == 3)
                {
                    sliderValue = 4;
                }
                
                DurationSlider.Value = sliderValue;
                vm.Duration = (MMIEstimationDuration)((int)sliderValue);
            }
        }

        async void btnOk_Clicked(object sender, EventArgs e)
        {
            // The body only runs when event args are supplied.
            if(e!=null)
            {
                vm.IsLoading = true;
                vm.requestRetrieval.Property.Pool = vm.HasPool;
                vm.requestRetrieval.Property.Gas = vm.HasGas;
                vm.requestRetrieval.Property.Solar = vm.HasSolarPanels;
                var dblplan = await vm.GetPlans();
                // Subscribers get the updated values before the page navigates back.
                OnUpdateSelected?.Invoke(new object[] { vm.requestRetrieval, dblplan, vm.PeopleAtProp, vm.Duration }, null);
                await NavigationService.NavigateBack(true);
                vm.IsLoading = false;
            }
        }
    }
}
