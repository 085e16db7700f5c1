/*
 * Backs the inspection list page: it tracks which tab is active, whether the floating QR button
 * shows, and whether a next inspection exists. SetupQRCode asks the inspection service for the
 * next inspection from now, stores it in inspectionData, and sets ShowQr and DisplayPropertyDetail
 * from the result.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;

using Xamarin.Forms;

using TorreLor.Model;
using TorreLor.Extensions;

namespace TorreLor.ViewModel.Inspections
{
    class InspectionListPageViewModel : BaseNavigationPageViewModel
    {
        /// <summary>
        /// Set by hasNextInspection when its page-title check passes; a null value then means no
        /// next inspection was found.
        /// </summary>
        public InspectionData inspectionData;
        public bool DisplayPropertyDetail = false;

        private PropertiesTab activeTab;
        private bool isQRLoading = false;
        private bool showQr = false;

        public PropertiesTab ActiveTab
        {
            get { return activeTab; }
            set
            {
                activeTab = value;
                NotifyPropertyChanged(nameof(ActiveTab));
                // DisplayFloatingQR is derived from the active tab, so it is announced again
                // whenever the tab changes.
                NotifyPropertyChanged(nameof(DisplayFloatingQR));
            }
        }

        public bool IsQRLoading
        {
            get => isQRLoading;
            set
            {
                if (isQRLoading != value)
                {
                    isQRLoading = value;
                    NotifyPropertyChanged(nameof(IsQRLoading));
                }
            }
        }

        public bool DisplayFloatingQR
        {
            get
            {
                // True only for the Inspections tab.
                if (activeTab == PropertiesTab.Inspections)
                {
                    return true;
                }
                return false;
            }
        }

        public InspectionListPageViewModel(BindableObject page, PropertiesTab active) : base(page)
        {
            ActiveFooterMenu = FooterMenuOption.Inspections;
            ActiveTab = active;

            MenuRightButtonImage = "chat_title_bar.png";
            // The right-hand title bar button opens live chat.
            MenuRightButtonCommand = LiveChatCommand;
            IsMenuRightButtonVisible = true;

            this.isQRLoading = false;
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it; every failure is therefore caught
        /// and logged here.
        /// </summary>
        public async void SetupQRCode()
        {
            try
            {
                ShowQr = await hasNextInspection();

                if (!ShowQr)
                {
                    DisplayPropertyDetail = false;
                    return;
                }

                DisplayPropertyDetail = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("InspectionListPageViewModel", "SetupQRCode", ex);
            }

        }

        private async Task<bool> hasNextInspection()
        {
            // Queries the service only when the page title is Culture.Inspection with an "s"
            // appended. With any other title it returns false without calling the service.
            if (PageTitle == Culture.Inspection + "s")
            {
                inspectionData = await App.InspectionService.GetNextInspectionAsync(DateTime.Now);
                if (inspectionData != null) return true;
                return false;
            }
            return false;
        }

        public bool ShowQr
        {
            get => showQr;
            set
            {
                showQr = value;
                NotifyPropertyChanged(nameof(ShowQr));
            }
        }
    }
}
