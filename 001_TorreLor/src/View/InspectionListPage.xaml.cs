/*
 * Shows either an enquiry list or an inspection list inside slContainer, depending on the active
 * tab, together with a QR image that opens an entry pass page and a ride-share popup. Every
 * constructor ends in the (tab, date) one, which defaults to the Inspections tab and today's date.
 * The view model holds the flags shared by all the handlers. The child views' events set
 * DimmingMenu, and the back button reads it. IsQRLoading blocks repeated QR taps until the page
 * appears again.
 */
using System;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.ContentViews;
using TorreLor.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreLor.View.RideShareTaxi;
using TorreLor.ViewModel.Inspections;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace TorreLor.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectionListPage : ContentPage
    {
        /// <summary>
        /// Also the BindingContext. It is created with a reference to this page and the requested
        /// tab.
        /// </summary>
        InspectionListPageViewModel vm;
        /// <summary>
        /// PopulateStackLayout creates only one of these two views for the active tab, so the other
        /// stays null.
        /// </summary>
        InspectionListView inspListView;
        EnquiryListView enqListView;
        /// <summary>
        /// Passed to InspectionListView. The default DateTime.Now.Date has no time part.
        /// </summary>
        private DateTime selectedDate;
        public InspectionListPage() : this(PropertiesTab.Inspections)
        {
        }

        public InspectionListPage(DateTime selectedDate) : this(PropertiesTab.Inspections, selectedDate)
        {
        }

        public InspectionListPage(PropertiesTab active) : this(active, DateTime.Now.Date)
        {
        }

        public InspectionListPage(PropertiesTab active, DateTime selectedDate)
        {
            // Must be set before PopulateStackLayout, which hands it to InspectionListView.
            this.selectedDate = selectedDate;
            BindingContext = vm = new InspectionListPageViewModel (this, active);
            // imgQr, slContainer and rsRideShareView exist only after this call, so the three
            // setup calls must follow it.
            InitializeComponent ();
            AddGestures ();
            PopulateStackLayout (vm.ActiveTab);
            AddRideShareEvents ();
            App.FacebookLogEvent("InspectionListPage");
        }

        protected async override void OnAppearing ()
        {
            try
            {
                base.OnAppearing();
                await Task.Yield(); // Base.OnAppearing() needs to be completed to prevent UI errors
                // Clearing IsQRLoading here re-enables the QR tap after returning from
                // EntryPassPage, because the tap handler sets the flag and never clears it.
                vm.SetupQRCode();
                vm.IsQRLoading = false;

                // Uses the same ActiveTab switch as PopulateStackLayout, so the view called here
                // is the one that was created.
                switch (vm.ActiveTab)
                {
                    case PropertiesTab.Enquiries:
                        enqListView.OnAppearing();
                        break;
                    case PropertiesTab.Inspections:
                        inspListView.OnAppearing();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListPage", "OnAppearing", ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // While a dimming popup is open, the first back press closes the enquiry booking
            // popup. Either way the method returns true, so the press is consumed.
            if (vm.DimmingMenu)
            {
                enqListView?.CloseBookingPopUp();
                App.DialogBack = true;
            }
            return true; // Disable back button to not go previouse page
        }

        #region methods

        private void AddGestures ()
        {
            try
            {
                imgQr.GestureRecognizers.Add (new TapGestureRecognizer () { Command = new Command ( async() =>
                {
                    try
                    {
                        // Drops taps while an earlier tap's navigation is pending.
                        if (vm.IsQRLoading)
                        {
                            return;
                        }

                        vm.IsQRLoading = true;

                        // The entry pass gets the inspection data only when property detail is
                        // shown; otherwise it gets null.
                        if (vm.DisplayPropertyDetail)
                        {
                            await NavigationService.NavigateTo(new EntryPassPage(vm.inspectionData), true);
                        }
                        else
                        {
                            await NavigationService.NavigateTo(new EntryPassPage(null), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("InspectionListPage", "imgQr Command", ex);
                    }
                }) });
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListPage", "AddGestures", ex);
            }
        }

        private void PopulateStackLayout (PropertiesTab activeTab)
        {
            try
            {
                // Clearing first keeps a single list view in the container.
                slContainer.Children.Clear ();
                switch (activeTab) {
                    case PropertiesTab.Enquiries:
                        enqListView = new EnquiryListView ();
                        enqListView.VerticalOptions = LayoutOptions.FillAndExpand;
                        // Closing the dialog clears the dimming flag and slides the QR image back
                        // to x=0. Dimming slides it 70 units right, both over 200 ms.
                        enqListView.DialogClosed += async (sender, e) =>
                        {
                            vm.DimmingMenu = false;
                            await imgQr.TranslateTo(0, 0, 200, Easing.Linear);
                        };
                        enqListView.OnDimmingMenu += async (sender, e) =>
                        {
                            vm.DimmingMenu = true;
                            await imgQr.TranslateTo(70, 0, 200, Easing.Linear);
                        };
                        slContainer.Children.Add (enqListView);
                        break;
                    case PropertiesTab.Inspections:
                        inspListView = new InspectionListView (selectedDate);
                        // The inspection view raises this event with the selected PropertyModel as
                        // the sender.
                        inspListView.openRideShare += OpenRideSharePopup;
                        inspListView.VerticalOptions = LayoutOptions.FillAndExpand;
                        slContainer.Children.Add (inspListView);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListPage", "PopulateStackLayout", ex);
            }
        }

        private void OpenRideSharePopup(object sender, EventArgs e)
        {
            try
            {
                // A null sender is ignored. Any sender that is not a PropertyModel throws on the
                // cast, and that exception is caught and logged below.
                if (sender != null)
                {
                    var inspection = (PropertyModel)sender;
                    rsRideShareView.ShowRideSharePopUp(inspection.Address, inspection.Latitude, inspection.Longitude);
                    rsRideShareView.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListPage", "OpenRideSharePopup", ex);
            }
        }

        private void AddRideShareEvents()
        {
            rsRideShareView.DialogClosed += (sender, e) =>
            {
                // Hiding is queued on the main thread, while the dimming flag is cleared at once.
                Device.BeginInvokeOnMainThread(() =>
                {
                    rsRideShareView.IsVisible = false;
                });
                vm.DimmingMenu = false;
            };

            rsRideShareView.OnDimmingMenu += (sender, e) =>
            {
                vm.DimmingMenu = true;
            };
        }

        #endregion
    }
}
