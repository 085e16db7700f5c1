using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.ViewModel.Inspections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreLor.View.Inspections
{
    /// <summary>
    /// Offers the properties that can be viewed in one free span of the day, each with its times.
    /// A time is picked on the property's row or on its OrganisePropertyPage; Next (or Auto add,
    /// which picks the times itself) then opens OrganiseConfirmTimesPage. The day lists are the
    /// caller's own instances, so the choices made here show in them.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganiseSelectTimesPage : ContentPage
    {
        private OrganiseSelectTimesPageViewModel vm;

        /// <summary>
        /// The properties of the span as they came in, offered again when every choice is cancelled
        /// on the confirm page.
        /// </summary>
        private List<OrganisePropertyModel> propsInTimeSpan;

        private bool isNavigating;

        /// <summary>
        /// Raised with the updated PropertyModel as sender when a property is changed on this page
        /// or on its OrganisePropertyPage.
        /// </summary>
        public event EventHandler OnPropertyUpdated;

        public OrganiseSelectTimesPage(DateTime date, DateTime spanStart, DateTime spanEnd,
                                       List<OrganisePropertyModel> inSpan, List<OrganisePropertyModel> availOnDay,
                                       List<OrganisePropertyModel> withTimeSelected, List<InspectionData> inspOnDay)
        {
            propsInTimeSpan = inSpan;

            vm = new OrganiseSelectTimesPageViewModel(this)
            {
                SelectedDate = date,
                TimeSpanStart = spanStart,
                TimeSpanEnd = spanEnd,
                PropsAvailInTimeSpan = new ObservableCollection<OrganisePropertyModel>(inSpan),
                PropsAvailOnDay = availOnDay,
                PropsSelectedTimeOnDay = withTimeSelected,
                InspOnDay = inspOnDay
            };

            BindingContext = vm;

            InitializeComponent();

            AddBookingViewEvents();
        }

        protected override void OnAppearing()
        {
            isNavigating = false;
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // While the booking popup is open, back closes only the popup.
            if (cvBookingView.IsVisible)
            {
                cvBookingView.CloseBookingPopUp();
                App.DialogBack = true;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void AddBookingViewEvents()
        {
            cvBookingView.DialogClosed += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    cvBookingView.IsVisible = false;
                });

                vm.DimmingMenu = false;
            };

            cvBookingView.OnDimmingMenu += (sender, e) =>
            {
                vm.DimmingMenu = true;
            };
        }

        private async void lvPropsInTimeSpan_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e?.Item == null || isNavigating)
                    return;

                isNavigating = true;

                var propertyPage = new OrganisePropertyPage((OrganisePropertyModel)e.Item);
                propertyPage.StartTimeSelection += TimeSelection_Started;
                propertyPage.FinishTimeSelection += TimeSelection_Finished;
                propertyPage.OnPropertyUpdated += (s, args) => OnPropertyUpdated?.Invoke(s, null);

                await NavigationService.NavigateTo(propertyPage, true);
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseSelectTimesPage", "lvPropsInTimeSpan_ItemTapped", ex);
            }
        }

        private void TimeSelection_Started(object sender, EventArgs e)
        {
            vm.IsLoading = true;
        }

        /// <summary>
        /// The sender is the OrganisePropertyModel with its SelectedDateTime set. InspectionTimesView
        /// raises this off the UI thread, so the lists are changed on the main thread.
        /// </summary>
        private void TimeSelection_Finished(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var property = (OrganisePropertyModel)sender;
                    property.Available = false;

                    if (!vm.PropsWithTimeSelected.Contains(property))
                        vm.PropsWithTimeSelected.Add(property);

                    // Blocks the times that clash with this one (travel time included) and leaves
                    // only the other properties that still have a free time.
                    vm.SelectInspectionTime(property);
                }
                catch (Exception ex)
                {
                    Logger.LogError("OrganiseSelectTimesPage", "TimeSelection_Finished", ex);
                }
                finally
                {
                    vm.IsLoading = false;
                }
            });
        }

        private void InspectionTimesView_ProcessingPopup(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => vm.IsLoading = true);
        }

        /// <summary>
        /// The sender is the property whose application form was e-mailed (or could not be).
        /// </summary>
        private void InspectionTimesView_EmailPDFApplicationMessage(object sender, bool success)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    vm.IsLoading = false;
                    cvBookingView.Property = (PropertyModel)sender;
                    cvBookingView.IsVisible = true;
                    cvBookingView.ShowEmailPDFApplicationMessage(success);
                }
                catch (Exception ex)
                {
                    Logger.LogError("OrganiseSelectTimesPage", "InspectionTimesView_EmailPDFApplicationMessage", ex);
                }
            });
        }

        /// <summary>
        /// The sender is the property's PropertyModel; a removed property is no longer offered.
        /// </summary>
        private void InspectionTimesView_OnPropertyUpdated(object sender, bool removeProperty)
        {
            try
            {
                var property = (PropertyModel)sender;

                if (removeProperty)
                {
                    var orgProperty = vm.PropsAvailInTimeSpan.FirstOrDefault(p => p.PropDetail.ID == property.ID);
                    if (orgProperty != null)
                        vm.PropsAvailInTimeSpan.Remove(orgProperty);
                }

                OnPropertyUpdated?.Invoke(property, null);
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseSelectTimesPage", "InspectionTimesView_OnPropertyUpdated", ex);
            }
        }

        private async void btnAutoAdd_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (isNavigating || vm.IsLoading)
                    return;

                vm.IsLoading = true;
                await vm.AutoAddInspectionTimes();
                vm.IsLoading = false;

                await NavigateToConfirmTimes();
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseSelectTimesPage", "btnAutoAdd_Clicked", ex);
            }
        }

        private async void btnNext_Clicked(object sender, EventArgs e)
        {
            await NavigateToConfirmTimes();
        }

        private async Task NavigateToConfirmTimes()
        {
            try
            {
                if (isNavigating)
                    return;

                isNavigating = true;

                // The times picked in this span join the day's selection before it is shown.
                vm.MergeTimeSpanAndDayLists();

                if (vm.PropsSelectedTimeOnDay.Count == 0)
                {
                    await DisplayAlert($"No {Culture.Inspection.ToLower()} times selected", "Select a time for at least one property.", "OK");
                    isNavigating = false;
                    return;
                }

                var confirmPage = new OrganiseConfirmTimesPage(vm.SelectedDate, vm.PropsAvailOnDay, vm.PropsSelectedTimeOnDay, vm.InspOnDay);
                confirmPage.ClearPropertySelection += ConfirmPage_ClearPropertySelection;

                await NavigationService.NavigateTo(confirmPage, true);
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseSelectTimesPage", "NavigateToConfirmTimes", ex);
            }
        }

        /// <summary>
        /// Every chosen time was cancelled on the confirm page, which then comes back here: the
        /// properties of this span are offered again.
        /// </summary>
        private void ConfirmPage_ClearPropertySelection(object sender, EventArgs e)
        {
            try
            {
                vm.PropsWithTimeSelected.Clear();
                vm.PropsAvailInTimeSpan = new ObservableCollection<OrganisePropertyModel>(propsInTimeSpan);
            }
            catch (Exception ex)
            {
                Logger.LogError("OrganiseSelectTimesPage", "ConfirmPage_ClearPropertySelection", ex);
            }
        }
    }
}
