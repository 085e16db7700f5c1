/*
 * Collects the billing, concession, life support, connection date and energisation answers for a
 * move-in request and decides where the flow goes next. The setters feed EnableBtnNext, a computed
 * gate that combines these answers. SetSubmitData copies them into the shared submitData object,
 * replacing its billing and energisation parts. NextPage calls SetSubmitData and then picks the
 * disconnection address, electricity connection or consent page from the plan settings, the
 * retrieved energisation status, IsElectricityOn and Disconnections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.MoveIn;

namespace TorreLor.ViewModel.MoveIn
{
	class MoveInExtraInfoPageViewModel : BaseNavigationPageViewModel
	{

		#region Private
		private bool isLoading;
		/// <summary>
		/// Set from outside to report that the alternate address fields are filled; EnableBtnNext
		/// reads it only while altBillingAddr is true.
		/// </summary>
		private bool altBillingMandatoryFields;
		private bool billsEmail;
		private bool altBillingAddr;
		private string altStreetNumber;
		private string altStreetName;
		private string altSuburb;
		private string altPostcode;
		private string altState;
		private bool extraBilling;
		private bool marketingEmails;
		private bool concession;
		private bool allowConcessionEntry;
		private string concessionCardNumber;
		/// <summary>
		/// Filled only by the ConcessionTypeList getter, mapping each display string to its enum
		/// value. SetSubmitData looks the chosen card type up here, so that getter must have run
		/// first.
		/// </summary>
		private Dictionary<string, int> ConcessionTypeDict;
		private string concessionCardType;
		private DateTime concessionExpiry;
		private bool sclerosis;
		private bool lifeSupport;
		private bool allowLifeSupportEntry;
		private string lifeSupportType;
		private bool goNeutral;
		private DateTime connectionDay;
		/// <summary>
		/// Holds enum member names, not display strings, because SetSubmitData parses the choice
		/// with Enum.Parse and NextPage compares it with the text Yes.
		/// </summary>
		private string[] isElectricityOnList;
		private string isElectricityOn;
		private bool disconnections;

		#endregion

		#region Public Fields

		public MoveInData moveInData;
		public List<MMIDefaultPlan> selectedPlans;
		public MMIRequestSubmission submitData;

		#endregion


		#region Public Properties
		public bool IsLoading
		{
			get
			{
				return isLoading;
			}
			set
			{
				isLoading = value;
				NotifyPropertyChanged(nameof(IsLoading));
			}
		}

		public bool AltBillingMandatoryFields
		{
			get
			{
				return altBillingMandatoryFields;
			}
			set
			{
				altBillingMandatoryFields = value;
				NotifyPropertyChanged(nameof(AltBillingMandatoryFields));
				// EnableBtnNext is computed, so each input it reads raises its change from its own
				// setter.
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}
		public bool BillsEmail
		{
			get
			{
				return billsEmail;
			}
			set
			{
				billsEmail = value;
				NotifyPropertyChanged(nameof(BillsEmail));

				// Turning email billing on clears AltBillingAddr through its property, so
				// AltBillingAddr and EnableBtnNext both raise changes. Turning it off leaves the
				// address choice as it was.
				if (billsEmail)
				{
					AltBillingAddr = false;
				}
			}
		}
		public bool AltBillingAddr
		{
			get
			{
				return altBillingAddr;
			}
			set
			{
				altBillingAddr = value;
				NotifyPropertyChanged(nameof(AltBillingAddr));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public string AltStreetNumber
		{
			get
			{
				return altStreetNumber;
			}
			set
			{
				altStreetNumber = value;
				NotifyPropertyChanged(nameof(AltStreetNumber));
			}
		}
		public string AltStreetName
		{
			get
			{
				return altStreetName;
			}
			set
			{
				altStreetName = value;
				NotifyPropertyChanged(nameof(AltStreetName));
			}
		}
		public string AltSuburb
		{
			get
			{
				return altSuburb;
			}
			set
			{
				altSuburb = value;
				NotifyPropertyChanged(nameof(AltSuburb));
			}
		}
		public string AltPostcode
		{
			get
			{
				return altPostcode;
			}
			set
			{
				altPostcode = value;
				NotifyPropertyChanged(nameof(AltPostcode));
			}
		}
		public string AltState
		{
			get
			{
				return altState;
			}
			set
			{
				altState = value;
				NotifyPropertyChanged(nameof(AltState));
			}
		}
		public bool ExtraBilling
		{
			get
			{
				return extraBilling;
			}
			set
			{
				extraBilling = value;
				NotifyPropertyChanged(nameof(ExtraBilling));
			}
		}
		public bool MarketingEmails
		{
			get
			{
				return marketingEmails;
			}
			set
			{
				marketingEmails = value;
				NotifyPropertyChanged(nameof(MarketingEmails));
			}
		}
		public bool Concession
		{
			get
			{
				return concession;
			}
			set
			{
				concession = value;
				NotifyPropertyChanged(nameof(Concession));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}
		public bool AllowConcessionEntry
		{
			get
			{
				return allowConcessionEntry;
			}
			set
			{
				allowConcessionEntry = value;
				NotifyPropertyChanged(nameof(AllowConcessionEntry));
			}
		}
		public string ConcessionCardNumber
		{
			get
			{
				return concessionCardNumber;
			}
			set
			{
				concessionCardNumber = value;
				NotifyPropertyChanged(nameof(ConcessionCardNumber));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public List<string> ConcessionTypeList
		{
			get
			{
				// Rebuilt on every read. ToDictionary throws if two members share a display
				// string.
				ConcessionTypeDict = Enum.GetValues(typeof(MMIConcessionType))
																		 .Cast<MMIConcessionType>()
																		 .ToDictionary(item => Enumerations.GetDisplayString(item), item => (int)item);
                // Drops the first key enumerated, as the other lists drop their first member. The
                // value sent is later taken from the dictionary, not from the position in this
                // list.
                return ConcessionTypeDict.Keys.Skip(1).ToList();
			}
		}
		public string ConcessionCardType
		{
			get
			{
				return concessionCardType;
			}
			set
			{
				concessionCardType = value;
				NotifyPropertyChanged(nameof(ConcessionCardType));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}
		public DateTime ConcessionExpiry
		{
			get
			{
				return concessionExpiry;
			}
			set
			{
				concessionExpiry = value;
				NotifyPropertyChanged(nameof(ConcessionExpiry));
			}
		}
		public bool Sclerosis
		{
			get
			{
				return sclerosis;
			}
			set
			{
				sclerosis = value;
				NotifyPropertyChanged(nameof(Sclerosis));
			}
		}
		public bool LifeSupport
		{
			get
			{
				return lifeSupport;
			}
			set
			{
				lifeSupport = value;
				NotifyPropertyChanged(nameof(LifeSupport));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}
		public bool AllowLifeSupportEntry
		{
			get
			{
				return allowLifeSupportEntry;
			}
			set
			{
				allowLifeSupportEntry = value;
				NotifyPropertyChanged(nameof(AllowLifeSupportEntry));
			}
		}
		public List<string> LifeSupportTypeList
		{
			get
			{
				List<string> l = new List<string>();
				foreach(MMILifeSupportType item in Enum.GetValues(typeof(MMILifeSupportType)).Cast<MMILifeSupportType>().Skip(1))
				{
					l.Add(Enumerations.GetDisplayString(item));
				}
				return l;
			}
		}
		public string LifeSupportType
		{
			get
			{
				return lifeSupportType;
			}
			set
			{
				lifeSupportType = value;
				NotifyPropertyChanged(nameof(LifeSupportType));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}
		public bool GoNeutral
		{
			get
			{
				return goNeutral;
			}
			set
			{
				goNeutral = value;
				NotifyPropertyChanged(nameof(GoNeutral));
			}
		}
		public DateTime ConnectMinDate
		{
			get
			{
				// Read fresh each time and includes the current time of day.
				return DateTime.Now;
			}
		}
		public DateTime ConnectionDay
		{
			get
			{
				return connectionDay;
			}
			set
			{
				connectionDay = value;
				NotifyPropertyChanged(nameof(ConnectionDay));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}
		public List<string> IsElectricityOnList
		{
			get
			{
				// Returns a new list each read, so changes made to it do not reach
				// isElectricityOnList.
				return isElectricityOnList.ToList();
			}
		}
		public string IsElectricityOn
		{
			get
			{
				return isElectricityOn;
			}
			set
			{
				isElectricityOn = value;
				NotifyPropertyChanged(nameof(IsElectricityOn));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}
		public bool Disconnections
		{
			get
			{
				return disconnections;
			}
			set
			{
				disconnections = value;
				NotifyPropertyChanged(nameof(Disconnections));
			}
		}
		public bool EnableBtnNext
		{
			get
			{
				// Each flag ends true when its section is switched off or complete.
				// weekDayConnectComplete starts true, and only a weekend connection date clears
				// it.
				bool concessionComplete = false;
				bool altBillingComplete = false;
				bool weekDayConnectComplete = true;
				bool lifeSupportComplete = false;


				if (altBillingAddr)
				{
					altBillingComplete = AltBillingMandatoryFields;
				}
				else
				{
					altBillingComplete = true;
				}


				// Concession fields count only when both flags are on. Whitespace-only text counts
				// as empty here, unlike the life support check, which uses IsNullOrEmpty.
				if (concession && allowConcessionEntry)
				{
					concessionComplete = !string.IsNullOrWhiteSpace(concessionCardNumber) && !string.IsNullOrWhiteSpace(concessionCardType);
				}
				else
				{
					concessionComplete = true;
				}

				// Example: a connectionDay on a Saturday disables Next however complete the rest
				// is, until a weekday is picked.
				switch (connectionDay.DayOfWeek)
				{
					case DayOfWeek.Saturday:
					case DayOfWeek.Sunday:
						weekDayConnectComplete = false;
						break;
				}

				if (lifeSupport)
				{
					lifeSupportComplete = !string.IsNullOrEmpty(lifeSupportType);
				}
				else
				{
					lifeSupportComplete = true;
				}

				// IsElectricityOn must also be chosen, since SetSubmitData parses it and NextPage
				// compares it.
				return altBillingComplete && concessionComplete && weekDayConnectComplete && lifeSupportComplete && !string.IsNullOrEmpty(isElectricityOn);
			}
		}
		#endregion


		#region Commands

		#region Page_OnBackClicked
		private Command page_OnBackClicked;

		public Command Page_OnBackClicked
		{
			get { return page_OnBackClicked; }
			set
			{
				if (page_OnBackClicked != value)
				{
					page_OnBackClicked = value;
					NotifyPropertyChanged(nameof(Page_OnBackClicked));
				}
			}
		}
		#endregion

		#endregion


		/// <summary>
		/// billsEmail and concessionExpiry are set through their fields, so the setters' side
		/// effects and notifications do not run. ConnectionDay is set through its property after
		/// the weekend shift.
		/// </summary>
		public MoveInExtraInfoPageViewModel(BindableObject page, DateTime idealDate) : base(page)
		{
			//Set default concession expiry date as tomorrow
			billsEmail = true;
			concessionExpiry = DateTime.Now.AddDays(1);
			isElectricityOnList = Enum.GetNames(typeof(MMIConsumerEnergisationStatus)).Where(name => name != nameof(MMIConsumerEnergisationStatus.Empty)).ToArray();

			// Moves a weekend idealDate to the following Monday (Saturday plus 2 days, Sunday plus
			// 1), so the starting date passes EnableBtnNext's weekday check.
			switch (idealDate.DayOfWeek)
			{
				case DayOfWeek.Sunday:
					idealDate = idealDate.AddDays(1);
					break;
				case DayOfWeek.Saturday:
					idealDate = idealDate.AddDays(2);
					break;
			}

			ConnectionDay = idealDate;
		}

		/// <summary>
		/// Builds a new billing object on each call and writes it and the other answers into
		/// submitData, which the owner must have set. Identifications[0] must already exist;
		/// MoveInIdentificationPageViewModel.SetSubmitData creates it.
		/// </summary>
		public MMIRequestSubmission SetSubmitData()
		{
			MMIBillingMarketingSubmissionDetails mbs = new MMIBillingMarketingSubmissionDetails();
			mbs.JointFinancialResponsibility = ExtraBilling;
			mbs.UseEmailBilling = BillsEmail;
			mbs.UseAlternateBillingAddress = AltBillingAddr;
			if (altBillingAddr)
			{
				MMIAddress addr = new MMIAddress();
				addr.StreetNo = AltStreetNumber;
				addr.Street = AltStreetName;
				addr.Suburb = AltSuburb;

				// AltState must be an MMIState member name, matched case-sensitively; blank text
				// leaves State at its default.
				if(!string.IsNullOrWhiteSpace(AltState))
				{
					addr.State = (MMIState)Enum.Parse(typeof(MMIState), AltState);
				}
				// Convert.ToInt32 gives 0 for a null postcode and throws FormatException for text
				// that is not a whole number.
				addr.PostCode = Convert.ToInt32(AltPostcode);
				mbs.AlternateAddressDTO = addr;
			}
			mbs.EmailMarketing = MarketingEmails;
			mbs.GoNeutral = GoNeutral;
			submitData.BillingMarketing = mbs;

			submitData.LifeSupport = LifeSupport;
			// Maps by position in LifeSupportTypeList plus one, like the other pickers. With no
			// type chosen, any earlier LifeSupportType on submitData is kept.
			if(!string.IsNullOrWhiteSpace(LifeSupportType))
			{
				submitData.LifeSupportType = (MMILifeSupportType)(LifeSupportTypeList.IndexOf(LifeSupportType) + 1);
			}

			submitData.MS = Sclerosis;

			submitData.ConnectionDate = ConnectionDay;

			// Uses the same condition as EnableBtnNext. Otherwise every concession field is reset,
			// so a value entered earlier is not sent.
			if (concession && allowConcessionEntry)
			{
				submitData.PrimaryOccupant.Identifications[0].Concession = true;
				submitData.PrimaryOccupant.Identifications[0].ConcessionCardNo = ConcessionCardNumber;

				if (!string.IsNullOrWhiteSpace(ConcessionCardType))
				{
					// ConcessionCardType must be a key of ConcessionTypeDict; indexing with a
					// missing key throws KeyNotFoundException.
					submitData.PrimaryOccupant.Identifications[0].ConcessionType = (MMIConcessionType)ConcessionTypeDict[ConcessionCardType];

				}
				submitData.PrimaryOccupant.Identifications[0].ConcessionExpiry = ConcessionExpiry;
			}
			else
			{
				submitData.PrimaryOccupant.Identifications[0].Concession = false;
				submitData.PrimaryOccupant.Identifications[0].ConcessionCardNo = string.Empty;
				submitData.PrimaryOccupant.Identifications[0].ConcessionType = MMIConcessionType.Empty;
				submitData.PrimaryOccupant.Identifications[0].ConcessionExpiry = DateTime.MinValue;
			}

			// Replaces EnergisationDetails with a new object holding only the parsed status.
			// MoveInElecConInfoPageViewModel.SetSubmitData later fills in the rest of that object
			// in place.
			submitData.EnergisationDetails = new MMIEnergisationSubmissionDetails() { ConsumerEnergisationStatus = (MMIConsumerEnergisationStatus)Enum.Parse(typeof(MMIConsumerEnergisationStatus), IsElectricityOn) };

			// When Disconnections is on, only services with a selected plan are marked and the
			// others keep their flag; when it is off, all three are cleared. ConnectionDetails and
			// its three detail objects must be non-null.
			if (Disconnections)
			{

				if (submitData.ConnectionDetails.ElectricityDetails.SelectedPlan)
				{
					submitData.ConnectionDetails.ElectricityDetails.DisconnectionRequired = true;
				}

				if (submitData.ConnectionDetails.GasDetails.SelectedPlan)
				{
					submitData.ConnectionDetails.GasDetails.DisconnectionRequired = true;
				}

				if (submitData.ConnectionDetails.BottledGasDetails.SelectedPlan)
				{
					submitData.ConnectionDetails.BottledGasDetails.DisconnectionRequired = true;
				}
			}
			else
			{
				submitData.ConnectionDetails.ElectricityDetails.DisconnectionRequired = false;
				submitData.ConnectionDetails.GasDetails.DisconnectionRequired = false;
				submitData.ConnectionDetails.BottledGasDetails.DisconnectionRequired = false;
			}

			return submitData;
		}

		/// <summary>
		/// Always calls SetSubmitData first and passes its result to whichever page comes next.
		/// selectedPlans must be set before this runs.
		/// </summary>
		public async Task NextPage(MMIRequestRetrieval requestRetrieval)
		{
            MMIRequestSubmission requestSubmission = SetSubmitData();
            // Example: a plan showing energisation, a retrieved status other than Empty and an
            // IsElectricityOn of Yes skip the electricity connection page. Any other combination
            // under such a plan goes to that page.
            if (selectedPlans.Exists(plan => plan.PlanSettings.ShowEnergisation))
			{
				if (requestRetrieval.ConnectionDetails.ElectricityDetails.EnergisationStatus != MMIEnergisationStatus.Empty && IsElectricityOn.Equals("Yes"))
				{
					if (Disconnections)
						await NavigationService.NavigateTo(new MoveInDisconnectAddrPage(moveInData, requestRetrieval, selectedPlans, requestSubmission));
					else
					{
						MoveInConsentPage consentPage = new MoveInConsentPage(moveInData, selectedPlans, requestSubmission, null);
						// The consent page is shown only when InitConsent returns true; otherwise
						// NextPage returns without navigating.
						if (await consentPage.InitConsent())
							await NavigationService.NavigateTo(consentPage);
					}
				}
				else
				{
					await NavigationService.NavigateTo(new MoveInElecConInfoPage(moveInData, requestRetrieval, selectedPlans, requestSubmission));
				}
			}
			else if (Disconnections)
				await NavigationService.NavigateTo(new MoveInDisconnectAddrPage(moveInData, requestRetrieval, selectedPlans, requestSubmission));
			else
			{
				MoveInConsentPage consentPage = new MoveInConsentPage(moveInData, selectedPlans, requestSubmission, null);
				if (await consentPage.InitConsent())
					await NavigationService.NavigateTo(consentPage);
			}
		}

	}
}
