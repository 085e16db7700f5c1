/*
 * Captures which of electricity, natural gas and bottled gas the user wants disconnected, with a
 * date, old provider and account number for each, and writes these into a shared submission
 * object. The caller supplies the provider dictionaries, which map an integer key to a name, along
 * with submitData; the displayed provider lists and chosen names are separate properties.
 * EnableBtnNext is recomputed on each read, so every setter that feeds it also announces it.
 * SetSubmitData turns chosen provider names back into keys and sets each service's
 * DisconnectionRequired flag either way.
 */
using TorreLor.Model;
using TorreLor.View.MoveIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreLor.ViewModel.MoveIn
{
    class MoveInDisconnectServicesPageViewModel : BaseNavigationPageViewModel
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

        private bool disconnectElectricity;
        public bool DisconnectElectricity
        {
            get
            {
                return disconnectElectricity;
            }
            set
            {
                disconnectElectricity = value;
                this.NotifyPropertyChanged();
                // Each disconnect toggle and account-number setter also announces EnableBtnNext,
                // since that property has no backing field and changes with them.
                this.NotifyPropertyChanged("EnableBtnNext");
            }
        }

        private bool disconnectNaturalGas;
        public bool DisconnectNaturalGas
        {
            get
            {
                return disconnectNaturalGas;
            }
            set
            {
                disconnectNaturalGas = value;
                this.NotifyPropertyChanged();
                this.NotifyPropertyChanged("EnableBtnNext");
            }
        }

        private bool disconnectBottledGas;
        public bool DisconnectBottledGas
        {
            get
            {
                return disconnectBottledGas;
            }
            set
            {
                disconnectBottledGas = value;
                this.NotifyPropertyChanged();
                this.NotifyPropertyChanged("EnableBtnNext");
            }
        }

        /// <summary>
        /// The dates are independent of the toggles; a date goes into the submission only for a
        /// service that is switched on.
        /// </summary>
        private DateTime disconnectElectricityDate;
        public DateTime DisconnectElectricityDate
        {
            get
            {
                return disconnectElectricityDate;
            }
            set
            {
                disconnectElectricityDate = value;
                this.NotifyPropertyChanged();
            }
        }

        private DateTime disconnectNaturalGasDate;
        public DateTime DisconnectNaturalGasDate
        {
            get
            {
                return disconnectNaturalGasDate;
            }
            set
            {
                disconnectNaturalGasDate = value;
                this.NotifyPropertyChanged();
            }
        }

        private DateTime disconnectBottledGasDate;
        public DateTime DisconnectBottledGasDate
        {
            get
            {
                return disconnectBottledGasDate;
            }
            set
            {
                disconnectBottledGasDate = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Public field filled by the caller. SetSubmitData finds the key whose value equals
        /// ElectricityProvider, so a name must match that text exactly to be found. The same
        /// applies to the two gas dictionaries.
        /// </summary>
        public Dictionary<int, string> ElectricityDisconnectionProviders;
        private List<string> electricityProviderList;
        public List<string> ElectricityProviderList
        {
            get
            {
                return electricityProviderList;
            }
            set
            {
                electricityProviderList = value;
                this.NotifyPropertyChanged();
            }
        }

        private string electricityProvider;
        public string ElectricityProvider
        {
            get
            {
                return electricityProvider;
            }
            set
            {
                electricityProvider = value;
                this.NotifyPropertyChanged();
            }
        }

        public Dictionary<int, string> NaturalGasDisconnectionProviders;
        private List<string> naturalGasProviderList;
        public List<string> NaturalGasProviderList
        {
            get
            {
                return naturalGasProviderList;
            }
            set
            {
                naturalGasProviderList = value;
                this.NotifyPropertyChanged();
            }
        }

        private string naturalGasProvider;
        public string NaturalGasProvider
        {
            get
            {
                return naturalGasProvider;
            }
            set
            {
                naturalGasProvider = value;
                this.NotifyPropertyChanged();
            }
        }

        public Dictionary<int, string> BottledGasDisconnectionProviders;
        private List<string> bottledGasProviderList;
        public List<string> BottledGasProviderList
        {
            get
            {
                return bottledGasProviderList;
            }
            set
            {
                bottledGasProviderList = value;
                this.NotifyPropertyChanged();
            }
        }

        private string bottledGasProvider;
        public string BottledGasProvider
        {
            get
            {
                return bottledGasProvider;
            }
            set
            {
                bottledGasProvider = value;
                this.NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Account numbers gate the Next button only for services that are switched on.
        /// </summary>
        private string electricityAccNo;
        public string ElectricityAccNo
        {
            get
            {
                return electricityAccNo;
            }
            set
            {
                electricityAccNo = value;
                this.NotifyPropertyChanged();
                this.NotifyPropertyChanged("EnableBtnNext");
            }
        }

        private string naturalGasAccNo;
        public string NaturalGasAccNo
        {
            get
            {
                return naturalGasAccNo;
            }
            set
            {
                naturalGasAccNo = value;
                this.NotifyPropertyChanged();
                this.NotifyPropertyChanged("EnableBtnNext");
            }
        }

        private string bottledGasAccNo;
        public string BottledGasAccNo
        {
            get
            {
                return bottledGasAccNo;
            }
            set
            {
                bottledGasAccNo = value;
                this.NotifyPropertyChanged();
                this.NotifyPropertyChanged("EnableBtnNext");
            }
        }

        public bool EnableBtnNext
        {
            get
            {
                // Each service passes when it is not being disconnected or its account number has
                // non-whitespace text, and Next needs all three to pass. With electricity on and
                // an empty account number, and both gases off, the values are false, true, true,
                // so the result is false; entering "123" makes it true. Providers and dates are
                // not checked.
                bool one = false;
                bool two = false;
                bool three = false;
                if (disconnectElectricity)
                {
                    one = !String.IsNullOrWhiteSpace(electricityAccNo);
                }
                else
                    one = true;

                if (disconnectNaturalGas)
                {
                    two = !String.IsNullOrWhiteSpace(naturalGasAccNo);
                }
                else
                    two = true;
                

                if (disconnectBottledGas)
                {
                    three = !String.IsNullOrWhiteSpace(bottledGasAccNo);
                }
                else
                    three = true;

                // All three values are already computed, so the non-short-circuit & gives the same
                // result as &&.
                return one & two & three;
            }
        }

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
        private Command page_OnBackClicked;

        /// <summary>
        /// Public fields set by the caller. submitData, its ConnectionDetails and all three service
        /// detail objects must be non-null, because SetSubmitData dereferences each one even for
        /// services that are off.
        /// </summary>
        public MoveInData moveInData;
        public List<MMIDefaultPlan> selectedPlans;
        public MMIRequestSubmission submitData;

        public DateTime DisconnectMinDate
        {
            get
            {
                // Recomputed from the local clock on every read and raises no notification as time
                // passes. Read at 23:59, it gives tomorrow at 23:59.
                return DateTime.Now.AddDays(1);
            }
        }

        public MoveInDisconnectServicesPageViewModel(BindableObject page) : base(page)
        {
            // All three dates start one day ahead in local time, matching DisconnectMinDate. The
            // chained assignment raises each date's notification.
            this.DisconnectElectricityDate = this.DisconnectNaturalGasDate = this.DisconnectBottledGasDate = DateTime.Now.AddDays(1);
        }

        public MMIRequestSubmission SetSubmitData()
        {
            // One variable is reused, but a new object is created for each service that is
            // switched on, so no two services share an instance.
            MMIDisconnection disconnection = null;
            if (this.disconnectElectricity)
            {
                disconnection = new MMIDisconnection();
                disconnection.ConnectionType = MMIConnectionType.Electricity;
                disconnection.DisconnectionDate = this.DisconnectElectricityDate;
                // Looks up the chosen name to find its key. With entries {5:"A", 9:"B"} and "B"
                // chosen, OldProvider is 9. If no entry matches, FirstOrDefault returns a default
                // pair and OldProvider becomes 0. When names repeat, the first match in
                // enumeration order wins. A null dictionary throws.
                disconnection.OldProvider = this.ElectricityDisconnectionProviders.FirstOrDefault(p => p.Value == this.ElectricityProvider).Key;
                disconnection.OldAccountNo = this.ElectricityAccNo;

                this.submitData.ConnectionDetails.ElectricityDetails.Disconnection = disconnection;
                this.submitData.ConnectionDetails.ElectricityDetails.DisconnectionRequired = true;
            }
            else
                this.submitData.ConnectionDetails.ElectricityDetails.DisconnectionRequired = false;

            if (this.disconnectNaturalGas)
            {
                disconnection = new MMIDisconnection();
                disconnection.ConnectionType = MMIConnectionType.Gas;
                disconnection.DisconnectionDate = this.DisconnectNaturalGasDate;
                disconnection.OldProvider = this.NaturalGasDisconnectionProviders.FirstOrDefault(p => p.Value == this.NaturalGasProvider).Key;
                disconnection.OldAccountNo = this.NaturalGasAccNo;

                this.submitData.ConnectionDetails.GasDetails.Disconnection = disconnection;
                this.submitData.ConnectionDetails.GasDetails.DisconnectionRequired = true;
            }
            else
                this.submitData.ConnectionDetails.GasDetails.DisconnectionRequired = false;

            if (this.disconnectBottledGas)
            {
                disconnection = new MMIDisconnection();
                disconnection.ConnectionType = MMIConnectionType.BottledGas;
                disconnection.DisconnectionDate = this.DisconnectBottledGasDate;
                disconnection.OldProvider = this.BottledGasDisconnectionProviders.FirstOrDefault(p => p.Value == this.BottledGasProvider).Key;
                disconnection.OldAccountNo = this.BottledGasAccNo;

                this.submitData.ConnectionDetails.BottledGasDetails.Disconnection = disconnection;
                this.submitData.ConnectionDetails.BottledGasDetails.DisconnectionRequired = true;
            }
            else
                this.submitData.ConnectionDetails.BottledGasDetails.DisconnectionRequired = false;

            // Returns the same instance it modified, so the caller's submitData and the returned
            // value are one object.
            return this.submitData;
        }
    }
}
