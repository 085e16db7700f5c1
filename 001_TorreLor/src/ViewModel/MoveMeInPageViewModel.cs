/*
 * Holds bindable state for the move-me-in page: loading and dialog flags, an address picker or
 * manual-address mode, a full address, a property address list with a selected application ID,
 * connection services and a headline. IsLoading and IsShowingDialog both feed the computed
 * DimmingBg, so each of their setters also raises a change for DimmingBg. The constructor sets up
 * the footer and right-hand menu button from the base class, starts an unawaited background fetch
 * of the headline, and starts with an empty connection service list.
 */
using Octane.Xamarin.Forms.VideoPlayerPlugin;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorreLor.Model;
using TorreLor.ViewModel;
using TorreLor.Services;
using Acr.UserDialogs;


namespace TorreLor.ViewModel
{
    public class MoveMeInPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                // Notifies only on a real change, so setting the same value again raises no
                // IsLoading or DimmingBg events.
                if (isLoading != value)
                {
                    isLoading = value;
                    NotifyPropertyChanged("IsLoading");
                    // DimmingBg has no backing field, so bound views only recompute it when they
                    // are told it changed.
                    NotifyPropertyChanged("DimmingBg");
                }
            }
        }

        private bool isDialogProcessing;
        public bool IsDialogProcessing
        {
            get { return isDialogProcessing; }
            set
            {
                if (isDialogProcessing != value)
                {
                    isDialogProcessing = value;
                    NotifyPropertyChanged("IsDialogProcessing");
                }
            }
        }

        private bool isShowingDialog;
        public bool IsShowingDialog
        {
            get { return isShowingDialog; }
            set
            {
                if (isShowingDialog != value)
                {
                    isShowingDialog = value;
                    NotifyPropertyChanged("IsShowingDialog");
                    // Same reason as in IsLoading: DimmingBg depends on this flag.
                    NotifyPropertyChanged("DimmingBg");
                }
            }
        }

        /// <summary>
        /// Read-only and computed on each read: true while loading or while a dialog is showing,
        /// e.g. IsLoading false and IsShowingDialog true gives true.
        /// </summary>
        public bool DimmingBg
        {
            get
            {
                // Each read also writes the combined value into the base class's DimmingMenu, so
                // that member matches the result returned here.
                DimmingMenu = IsLoading || IsShowingDialog;
                return DimmingMenu;
            }
        }

        private double mmiLogoHeight;
        public double MmiLogoHeight
        {
            get { return mmiLogoHeight; }
            set
            {
                if (mmiLogoHeight != value)
                {
                    mmiLogoHeight = value;
                    NotifyPropertyChanged("MmiLogoHeight");
                }
            }
        }

        private List<MMIConnectionService> connectionServiceList;
        public List<MMIConnectionService> ConnectionServiceList
        {
            get { return connectionServiceList; }
            // Unlike the flag properties, there is no equality check here, so every set raises a
            // change, even with the same list.
            set
            {
                connectionServiceList = value;
                NotifyPropertyChanged("ConnectionServiceList");
            }
        }

        private bool isAddressPicker;
        public bool IsAddressPicker
        {
            get { return isAddressPicker; }
            set
            {
                if (isAddressPicker != value)
                {
                    isAddressPicker = value;
                    NotifyPropertyChanged("IsAddressPicker");
                }
            }
        }

        private bool isManualAddress;
        public bool IsManualAddress
        {
            get { return isManualAddress; }
            set
            {
                if (isManualAddress != value)
                {
                    isManualAddress = value;
                    NotifyPropertyChanged("IsManualAddress");
                }
            }
        }

        private string fullAddress = string.Empty;
        public string FullAddress
        {
            get { return fullAddress; }
            set
            {
                fullAddress = value;
                NotifyPropertyChanged("FullAddress");
            }
        }

        /// <summary>
        /// Each entry pairs an int key with a string; the code here does not read either part.
        /// </summary>
        private List<KeyValuePair<int, string>> propertyAddressList;
        public List<KeyValuePair<int, string>> PropertyAddressList
        {
            get { return propertyAddressList; }
            set
            {
                propertyAddressList = value;
                NotifyPropertyChanged("PropertyAddressList");
            }
        }

        private int selectedApplicationID;
        public int SelectedApplicationID
        {
            get { return selectedApplicationID; }
            set
            {
                selectedApplicationID = value;
                NotifyPropertyChanged("SelectedApplicationID");
            }
        }

        private string moveMeInHeadline;
        public string MoveMeInHeadline
        {
            get { return moveMeInHeadline; }
            set
            {
                moveMeInHeadline = value;
                NotifyPropertyChanged("MoveMeInHeadline");
            }
        }

        #region Constructor
        public MoveMeInPageViewModel(BindableObject page) : base(page)
        {
            ActiveFooterMenu = FooterMenuOption.MoveMeIn;
            MenuRightButtonImage = "chat_title_bar.png";
            MenuRightButtonCommand = LiveChatCommand;
            IsMenuRightButtonVisible = true;
            // Not awaited, so the constructor returns before the headline arrives and
            // MoveMeInHeadline stays null until the fetch finishes.
            Task.Run(async () =>
            {
                MoveMeInHeadline = await App.SettingService.GetMoveMeInHeadline();
            });
            // Starts as an empty list, so a binding that reads it right after construction gets an
            // empty list rather than null.
            ConnectionServiceList = new List<MMIConnectionService>();
        }
        #endregion
    }
}
