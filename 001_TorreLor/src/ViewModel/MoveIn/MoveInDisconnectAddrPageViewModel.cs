/*
 * Collects a disconnection address and writes it into a submission object. The caller must set the
 * public submitData field, with a non-null ConnectionDetails, before calling SetSubmitData. That
 * method builds a new address from the entry properties, stores it on the submission and returns
 * the same instance. The Next button's state comes only from DisconnectMandatoryFields, whose
 * setter also announces EnableBtnNext.
 */
using TorreLor.Model;
using TorreLor.View.MoveIn;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInDisconnectAddrPageViewModel : BaseNavigationPageViewModel
    {
        private bool isLoading;
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                isLoading = value;
                this.NotifyPropertyChanged();
            }
        }

        private bool disconnectMandatoryFields;
        public bool DisconnectMandatoryFields
        {
            get
            {
                return disconnectMandatoryFields;
            }
            set
            {
                disconnectMandatoryFields = value;
                this.NotifyPropertyChanged();
                // EnableBtnNext has no setter and is derived from this flag, so its change must be
                // announced here for the button to refresh.
                this.NotifyPropertyChanged("EnableBtnNext");
            }
        }

        private string disconnectionStreetNumber;
        public string DisconnectionStreetNumber
        {
            get
            {
                return disconnectionStreetNumber;
            }
            set
            {
                disconnectionStreetNumber = value;
                this.NotifyPropertyChanged();
            }
        }

        private string disconnectionStreetName;
        public string DisconnectionStreetName
        {
            get
            {
                return disconnectionStreetName;
            }
            set
            {
                disconnectionStreetName = value;
                this.NotifyPropertyChanged();
            }
        }

        private string disconnectionSuburb;
        public string DisconnectionSuburb
        {
            get
            {
                return disconnectionSuburb;
            }
            set
            {
                disconnectionSuburb = value;
                this.NotifyPropertyChanged();
            }
        }

        private string disconnectionPostcode;
        public string DisconnectionPostcode
        {
            get
            {
                return disconnectionPostcode;
            }
            set
            {
                disconnectionPostcode = value;
                this.NotifyPropertyChanged();
            }
        }

        private string disconnectionState;
        public string DisconnectionState
        {
            get
            {
                return disconnectionState;
            }
            set
            {
                disconnectionState = value;
                this.NotifyPropertyChanged();
            }
        }

        public bool EnableBtnNext
        {
            get
            {
                // Reflects only the flag; the address fields themselves are not checked here.
                return DisconnectMandatoryFields;
            }
        }

        private Command page_OnBackClicked;
        public Command Page_OnBackClicked
        {
            get { return page_OnBackClicked; }
            set
            {
                if (page_OnBackClicked != value)
                {
                    page_OnBackClicked = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Public fields, not properties, so assigning them raises no notification. submitData is
        /// the object SetSubmitData writes into.
        /// </summary>
        public MoveInData moveInData;
        public List<MMIDefaultPlan> selectedPlans;
        public MMIRequestSubmission submitData;

        public MoveInDisconnectAddrPageViewModel(BindableObject page) : base(page)
        {

        }

        public MMIRequestSubmission SetSubmitData()
        {
            var disconnectionAddress = new MMIAddress();
            disconnectionAddress.StreetNo = this.DisconnectionStreetNumber;
            disconnectionAddress.Street = this.DisconnectionStreetName;
            disconnectionAddress.Suburb = this.DisconnectionSuburb;
            // The state is parsed only when it is non-blank. Enum.Parse is case-sensitive here and
            // throws ArgumentException for text that names no MMIState member, so the value must
            // match a member name exactly.
            if (!String.IsNullOrWhiteSpace(this.DisconnectionState))
                disconnectionAddress.State = (MMIState)Enum.Parse(typeof(MMIState), this.DisconnectionState);
            // Convert.ToInt32 turns a null postcode into 0 but throws FormatException on blank or
            // non-numeric text. Leading zeros are lost: "3000" becomes 3000, and "0800" becomes
            // 800.
            disconnectionAddress.PostCode = Convert.ToInt32(this.DisconnectionPostcode);

            // Replaces any disconnection address already on the submission. The object is changed
            // in place, so the caller's reference sees the change before the return.
            this.submitData.ConnectionDetails.DisconnectionAddress = disconnectionAddress;
            return this.submitData;
        }
    }
}
