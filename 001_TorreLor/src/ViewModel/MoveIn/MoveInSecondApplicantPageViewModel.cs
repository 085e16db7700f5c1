using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TorreLor.Model;

namespace TorreLor.ViewModel.MoveIn
{
	/// <summary>
	/// Collects the second applicant's details and adds them to the submission as its secondary
	/// occupant.
	/// </summary>
	class MoveInSecondApplicantPageViewModel : BaseNavigationPageViewModel
	{
		#region Private
		private bool isLoading;
		private string secondApplicantTitle;
		private string secondApplicantFName;
		private string secondApplicantLName;
		private DateTime? secondApplicantDOB;
		private string secondApplicantPhone;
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

		public string SecondApplicantTitle
		{
			get
			{
				return secondApplicantTitle;
			}
			set
			{
				secondApplicantTitle = value;
				NotifyPropertyChanged(nameof(SecondApplicantTitle));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public string SecondApplicantFName
		{
			get
			{
				return secondApplicantFName;
			}
			set
			{
				secondApplicantFName = value;
				NotifyPropertyChanged(nameof(SecondApplicantFName));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public string SecondApplicantLName
		{
			get
			{
				return secondApplicantLName;
			}
			set
			{
				secondApplicantLName = value;
				NotifyPropertyChanged(nameof(SecondApplicantLName));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public DateTime? SecondApplicantDOB
		{
			get
			{
				return secondApplicantDOB;
			}
			set
			{
				secondApplicantDOB = value;
				NotifyPropertyChanged(nameof(SecondApplicantDOB));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		public string SecondApplicantPhone
		{
			get
			{
				return secondApplicantPhone;
			}
			set
			{
				secondApplicantPhone = value;
				NotifyPropertyChanged(nameof(SecondApplicantPhone));
				NotifyPropertyChanged(nameof(EnableBtnNext));
			}
		}

		/// <summary>
		/// Next needs a title, both names, a phone and a date of birth at least 18 years back, the
		/// same age the page's warning checks.
		/// </summary>
		public bool EnableBtnNext
		{
			get
			{
				return !string.IsNullOrWhiteSpace(secondApplicantTitle) &&
					!string.IsNullOrWhiteSpace(secondApplicantFName) &&
					!string.IsNullOrWhiteSpace(secondApplicantLName) &&
					!string.IsNullOrWhiteSpace(secondApplicantPhone) &&
					secondApplicantDOB.HasValue && secondApplicantDOB.Value.Date <= DateTime.Today.AddYears(-18);
			}
		}
		#endregion

		public MoveInSecondApplicantPageViewModel(BindableObject page) : base(page)
		{
		}

		#region Methods

		/// <summary>
		/// Writes the second applicant into submitData, which the main applicant page created, and
		/// returns it.
		/// </summary>
		public MMIRequestSubmission SetSubmitData()
		{
			submitData.HasSecondaryOccupant = true;
			submitData.SecondaryOccupant = new MMIOccupant
			{
				PrimaryApplicant = false,
				Title = (MMITitle)Enum.Parse(typeof(MMITitle), SecondApplicantTitle),
				FirstName = SecondApplicantFName,
				LastName = SecondApplicantLName,
				DOB = SecondApplicantDOB.Value.Date,
				Mobile = SecondApplicantPhone,
				Identifications = new List<MMIIdentification>()
			};

			return submitData;
		}

		#endregion
	}
}
