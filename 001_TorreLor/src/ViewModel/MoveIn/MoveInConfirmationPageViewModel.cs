/*
 * Holds the form state for confirming a move-in, including address entry mode and text, a list of
 * keyed addresses, the chosen application, lease start and term, and an unsubscribe choice. The
 * constructor is the only logic; it sets the lease defaults, and the other members store values
 * for binding.
 */
using TorreLor.Model;
using TorreLor.View.MoveIn;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInConfirmationPageViewModel : BaseNavigationPageViewModel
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
                // Notifies only on a real change, unlike most setters below, which notify on every
                // assignment.
                if (isLoading != value)
                {
                    isLoading = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        private bool isAddressPicker;
        public bool IsAddressPicker
        {
            get
            {
                return isAddressPicker;
            }
            set
            {
                if (isAddressPicker != value)
                {
                    isAddressPicker = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        private bool isManualAddress;
        public bool IsManualAddress
        {
            get
            {
                return isManualAddress;
            }
            set
            {
                if (isManualAddress != value)
                {
                    isManualAddress = value;
                    this.NotifyPropertyChanged();
                }
            }
        }
        private string fullAddress;
        public string FullAddress
        {
            get
            {
                return fullAddress;
            }
            set
            {
                fullAddress = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Pairs an integer key with address text. This class only stores the list and raises
        /// notification when it is replaced.
        /// </summary>
        List<KeyValuePair<int, string>> propertyAddressList;
        public List<KeyValuePair<int, string>> PropertyAddressList
        {
            get
            {
                return propertyAddressList;
            }
            set
            {
                propertyAddressList = value;
                this.NotifyPropertyChanged();
            }
        }

        private int selectedApplicationID;
        public int SelectedApplicationID
        {
            get
            {
                return selectedApplicationID;
            }
            set
            {
                selectedApplicationID = value;
                this.NotifyPropertyChanged();
            }
        }

        private DateTime leaseStart;
        public DateTime LeaseStart
        {
            get
            {
                return leaseStart;
            }
            set
            {
                leaseStart = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The two lease term choices. The constructor takes index 1, so reordering this array
        /// changes the default term, and shortening it to one entry makes construction throw.
        /// </summary>
        private string[] leaseTerms = new string[] { "6 months", "12 months" };
        public List<string> LeaseTermList
        {
            get
            {
                // Builds a new List on each read, so edits to a returned list never reach
                // leaseTerms, and no notification is raised for this property.
                return leaseTerms.ToList();
            }
        }

        private string leaseTerm;
        public string LeaseTerm
        {
            get
            {
                return leaseTerm;
            }
            set
            {
                leaseTerm = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Held as the string "True" rather than a bool, so code that reads it must compare text.
        /// </summary>
        private string unsub = "True";
        public string Unsub
        {
            get
            {
                return unsub;
            }
            set
            {
                unsub = value;
                this.NotifyPropertyChanged();
            }
        }

        public MoveInConfirmationPageViewModel(BindableObject page) : base(page)
        {
            // Keeps the current time of day: created at 15:30 on a Monday, the lease start is
            // Tuesday 15:30 in local time.
            this.LeaseStart = DateTime.Now.AddDays(1);
            // Index 1 selects "12 months" as the default term.
            this.LeaseTerm = this.LeaseTermList[1];
        }
    }
}
