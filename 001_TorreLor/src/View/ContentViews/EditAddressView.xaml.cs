/*
 * Edits an address inside a content view whose own view model is bound to it and holds every field
 * value. Callers read the street number and name, suburb, postcode and state through getters, ask
 * whether the mandatory fields are filled, and register a change callback. Tapping frState moves
 * focus to bpState.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.ViewModel.ContentViews;

namespace TorreLor.View.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditAddressView : ContentView
    {
        private EditAddressViewViewModel vm;

        public EditAddressView()
        {
            vm = new EditAddressViewViewModel();
            this.BindingContext = vm;
            InitializeComponent();
            // Must follow InitializeComponent, since frState and bpState are only assigned while
            // the XAML loads.
            AddGestures();
        }

        public void SetOnAddressInformationChange(System.Action onAddressInformationChange)
        {
            // The view model stores the callback and decides when it runs.
            vm.OnAddressInformationChange = onAddressInformationChange;
        }

        public bool HasMandatoryFields()
        {
            return vm.HasMandatoryFields;
        }

        public string GetStreetNumber()
        {
            return vm.StreetNumber;
        }

        public string GetStreetName()
        {
            return vm.StreetName;
        }

        public string GetSuburb()
        {
            return vm.Suburb;
        }

        public string GetPostcode()
        {
            return vm.Postcode;
        }

        public string GetState()
        {
            return vm.State;
        }

        private void AddGestures()
        {
            frState.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Device.BeginInvokeOnMainThread(() =>
                {
                    // Dispatched through BeginInvokeOnMainThread so focus changes on the UI
                    // thread.
                    bpState.Focus();
                }))
            });
        }
    }
}
