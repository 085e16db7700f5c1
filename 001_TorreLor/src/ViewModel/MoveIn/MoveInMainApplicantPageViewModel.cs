using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorreLor.Model;

namespace TorreLor.ViewModel.MoveIn
{
	/// <summary>
	/// Collects the main applicant's details, prefilled from the request's primary occupant, and
	/// starts the submission that the later pages fill in.
	/// </summary>
	class MoveInMainApplicantPageViewModel : BaseNavigationPageViewModel
	{
		#region Private
		private bool isLoading;
		private bool secondApplicant;
		private string mainApplicantTitle;
		private string mainApplicantFName;
		private string mainApplicantLName;
		private DateTime? mainApplicantDOB;
		private string mainApplicantMobile;
		private string mainApplicantEmail;
		private MMIOccupant occupant;
		#endregion

		#region Public Fields
		public MoveInData moveInData;
		public List<MMIDefaultPlan> selectedPlans;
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

		public bool SecondApplicant
		{
			get
			{
				return secondApplicant;
			}
			set
			{
				secondApplicant = value;
				NotifyPropertyChanged(nameof(SecondApplicant));
			}
		}

		/// <summary>
		/// The title names without Empty, so a picked name parses straight back to MMITitle.
		/// </summary>
		public List<string> TitleList
		{
			get
			{
				return Enum.GetNames(typeof(MMITitle)).Where(name => name != nameof(MMITitle.Empty)).ToList();
			}
		}

		public string MainApplicantTitle
		{
			get
			{
				return mainApplicantTitle;
			}
			set
			{
				mainApplicantTitle = value;
				NotifyPropertyChanged(nameof(MainApplicantTitle));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public string MainApplicantFName
		{
			get
			{
				return mainApplicantFName;
			}
			set
			{
				mainApplicantFName = value;
				NotifyPropertyChanged(nameof(MainApplicantFName));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public string MainApplicantLName
		{
			get
			{
				return mainApplicantLName;
			}
			set
			{
				mainApplicantLName = value;
				NotifyPropertyChanged(nameof(MainApplicantLName));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public DateTime? MainApplicantDOB
		{
			get
			{
				return mainApplicantDOB;
			}
			set
			{
				mainApplicantDOB = value;
				NotifyPropertyChanged(nameof(MainApplicantDOB));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public string MainApplicantMobile
		{
			get
			{
				return mainApplicantMobile;
			}
			set
			{
				mainApplicantMobile = value;
				NotifyPropertyChanged(nameof(MainApplicantMobile));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public string MainApplicantEmail
		{
			get
			{
				return mainApplicantEmail;
			}
			set
			{
				mainApplicantEmail = value;
				NotifyPropertyChanged(nameof(MainApplicantEmail));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		/// <summary>
		/// Next needs a title, both names, a mobile, an e-mail and a date of birth at least 18 years
		/// back, the same age the page's warning checks.
		/// </summary>
		public bool EnableBtnNext
		{
			get
			{
				return !string.IsNullOrWhiteSpace(mainApplicantTitle) &&
					!string.IsNullOrWhiteSpace(mainApplicantFName) &&
					!string.IsNullOrWhiteSpace(mainApplicantLName) &&
					!string.IsNullOrWhiteSpace(mainApplicantMobile) &&
					!string.IsNullOrWhiteSpace(mainApplicantEmail) &&
					mainApplicantDOB.HasValue && mainApplicantDOB.Value.Date <= DateTime.Today.AddYears(-18);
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

		public MoveInMainApplicantPageViewModel(BindableObject page, List<MMIDefaultPlan> selectedPlans, MMIConnectionType connectionType) : base(page)
		{
			this.selectedPlans = selectedPlans;
		}

		#region Methods

		/// <summary>
		/// Fills the form from the request's primary occupant, or its first occupant when none is
		/// marked primary. False when the request has no occupant.
		/// </summary>
		public bool GetOccupant(MMIRequestRetrieval requestRetrieval)
		{
			occupant = requestRetrieval?.Occupants?.FirstOrDefault(o => o.PrimaryApplicant) ?? requestRetrieval?.Occupants?.FirstOrDefault();
			if (occupant == null)
			{
				return false;
			}

			MainApplicantTitle = occupant.Title == MMITitle.Empty ? null : occupant.Title.ToString();
			MainApplicantFName = occupant.FirstName;
			MainApplicantLName = occupant.LastName;
			// An unset date of birth leaves the picker empty rather than showing year 1.
			MainApplicantDOB = occupant.DOB == DateTime.MinValue ? (DateTime?)null : occupant.DOB;
			MainApplicantMobile = occupant.Mobile;
			MainApplicantEmail = occupant.Email;

			return true;
		}

		/// <summary>
		/// Starts the submission: the main applicant as primary occupant, and for each utility
		/// whether a plan was chosen and which. The later pages add the second applicant,
		/// identification, billing, energisation and disconnection details.
		/// </summary>
		public Task<MMIRequestSubmission> SetSubmitData(MMIRequestRetrieval requestRetrieval, int noOfBottledGas)
		{
			var primaryOccupant = occupant ?? new MMIOccupant();
			primaryOccupant.PrimaryApplicant = true;
			primaryOccupant.Title = (MMITitle)Enum.Parse(typeof(MMITitle), MainApplicantTitle);
			primaryOccupant.FirstName = MainApplicantFName;
			primaryOccupant.LastName = MainApplicantLName;
			primaryOccupant.DOB = MainApplicantDOB.Value.Date;
			primaryOccupant.Mobile = MainApplicantMobile;
			primaryOccupant.Email = MainApplicantEmail;
			// The identification page writes the first entry of this list.
			if (primaryOccupant.Identifications == null)
			{
				primaryOccupant.Identifications = new List<MMIIdentification>();
			}

			var plans = selectedPlans ?? new List<MMIDefaultPlan>();
			var electricityPlan = plans.FirstOrDefault(plan => plan.ConnectionType == MMIConnectionType.Electricity);
			var gasPlan = plans.FirstOrDefault(plan => plan.ConnectionType == MMIConnectionType.Gas);
			var bottledGasPlan = plans.FirstOrDefault(plan => plan.ConnectionType == MMIConnectionType.BottledGas);

			var submitData = new MMIRequestSubmission
			{
				SecretToken = requestRetrieval.SecretToken,
				ConnectionSource = MMIConnectionSource.TenantApp,
				MoveInDate = requestRetrieval.MoveInDate,
				ConnectionDate = requestRetrieval.ConnectionDate,
				PrimaryOccupant = primaryOccupant,
				HasSecondaryOccupant = SecondApplicant,
				// Every detail object exists even for a utility without a plan, since the later
				// pages read SelectedPlan and DisconnectionRequired on all three.
				ConnectionDetails = new MMIConnectionSubmissionDetails
				{
					ElectricityDetails = new MMIElectricitySubmissionDetails
					{
						SelectedPlan = electricityPlan != null,
						SelectedPlanID = electricityPlan?.PlanID ?? 0
					},
					GasDetails = new MMIGasSubmissionDetails
					{
						SelectedPlan = gasPlan != null,
						SelectedPlanID = gasPlan?.PlanID ?? 0
					},
					BottledGasDetails = new MMIBottledGasSubmissionDetails
					{
						SelectedPlan = bottledGasPlan != null,
						SelectedPlanID = bottledGasPlan?.PlanID ?? 0,
						CompliancePlate = requestRetrieval.ConnectionDetails?.BottledGasDetails?.CompliancePlate,
						NoOfGasBottles = noOfBottledGas
					}
				}
			};

			return Task.FromResult(submitData);
		}

		#endregion
	}
}
