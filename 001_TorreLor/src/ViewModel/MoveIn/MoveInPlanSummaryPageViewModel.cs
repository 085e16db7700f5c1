/*
 * Backs a plan summary screen by exposing the chosen plan, its detail points, tariff info items
 * and move-in data to bindings, and by turning taps into actions. The constructor builds three
 * parameterised commands. The disclaimer command hands straight to the plan's own popup. The two
 * tariff commands each open a MoveInWebViewPage. Those two share the isNavigating flag, so while
 * one navigation is being awaited, a second tap on either is ignored.
 */
using System;
using System.Collections.Generic;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.MoveIn;
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    public class MoveInPlanSummaryPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// This guard is shared by the two web-page navigations; the disclaimer popup does not
        /// check it.
        /// </summary>
        bool isNavigating;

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

        MMIDefaultPlan plan;
        public MMIDefaultPlan Plan
        {
            get => plan;
            set
            {
                plan = value;
                NotifyPropertyChanged();
            }
        }

        List<MMIPoint> details;
        public List<MMIPoint> Details
        {
            get => details;
            set
            {
                details = value;
                NotifyPropertyChanged();
            }
        }

        List<MMITariffInfoItem> tariffInfoItems;
        public List<MMITariffInfoItem> TariffInfoItems
        {
            get => tariffInfoItems;
            set
            {
                tariffInfoItems = value;
                NotifyPropertyChanged();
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

        bool showTariffInfo;
        public bool ShowTariffInfo
        {
            get => showTariffInfo;
            set
            {
                showTariffInfo = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The constructor does not assign this command, so it stays null until set from outside.
        /// The setter only notifies when a different instance is assigned.
        /// </summary>
        Command page_OnBackClicked;
        public Command Page_OnBackClicked
        {
            get => page_OnBackClicked;
            set
            {
                if (page_OnBackClicked != value)
                {
                    page_OnBackClicked = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public System.Windows.Input.ICommand OnDisclaimerClicked { get; protected set; }

        public System.Windows.Input.ICommand OnTariffInfoClicked { get; protected set; }

        public System.Windows.Input.ICommand OnTariffInfoItemClicked { get; protected set; }

        public MoveInPlanSummaryPageViewModel(BindableObject page) : base(page)
        {
            // Each command takes its plan or item as the command parameter and passes it to the
            // matching private method below.
            OnDisclaimerClicked = new Command<MMIDefaultPlan>(async (plan) =>
            {
                await PopupDisclaimer(plan);
            });

            OnTariffInfoClicked = new Command<MMIDefaultPlan>(async (plan) =>
            {
                await NavigateToTariffInfoPage(plan);
            });

            OnTariffInfoItemClicked = new Command<MMITariffInfoItem>(async (item) =>
            {
                await NavigateToTariffInfoItemPage(item);
            });
        }

        async System.Threading.Tasks.Task PopupDisclaimer(MMIDefaultPlan plan)
        {
            await plan.PopupDisclaimer();
        }

        async System.Threading.Tasks.Task NavigateToTariffInfoPage(MMIDefaultPlan plan)
        {
            // Returns at once if a navigation is already under way, so rapid taps do not push
            // duplicate pages.
            if (isNavigating) return;

            isNavigating = true;

            // The fact-sheet address is appended as-is to a Google Docs viewer query, so the web
            // view shows the file through that viewer.
            var uri = new Uri("https://docs.google.com/gview?embedded=true&url=" + plan.FactsheetURL);
            await NavigationService.NavigateTo(new MoveInWebViewPage("Price Fact Sheet", uri, 0, false), true);

            // Cleared only after the navigation task for the pushed page completes.
            isNavigating = false;
        }

        async System.Threading.Tasks.Task NavigateToTariffInfoItemPage(MMITariffInfoItem item)
        {
            if (isNavigating) return;

            isNavigating = true;

            // An item without a URL opens nothing, though the flag is still set and cleared.
            if (item.HasURL)
            {
                // A bottled-gas item opens its URL directly under the title "Additional Info". Any
                // other item goes through the same document viewer as the fact sheet, titled
                // "Price Fact Sheet".
                if (IsBottledGas)
                {
                    await NavigationService.NavigateTo(new MoveInWebViewPage("Additional Info", new Uri(item.URL), 0, false), true);
                }
                else
                {
                    await NavigationService.NavigateTo(new MoveInWebViewPage("Price Fact Sheet", new Uri("https://docs.google.com/gview?embedded=true&url=" + item.URL), 0, false), true);
                }
            }

            isNavigating = false;
        }
    }
}
