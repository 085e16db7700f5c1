/*
 * Holds the electricity connection answers for a move-in request as display strings and flags, and
 * copies them into a shared submission object. Each string property has a companion list built
 * from an enum with its first member skipped. SetSubmitData turns the chosen string back into the
 * enum by its list position plus one. The owner sets the public fields, above all submitData,
 * before SetSubmitData runs, and that object must already carry EnergisationDetails. Renovations
 * and MainSwitch also raise a change for ProcessAssisted, which is computed from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TorreLor.Model;
using TorreLor.Services;
using TorreLor.View.MoveIn;

namespace TorreLor.ViewModel.MoveIn
{
	class MoveInElecConInfoPageViewModel : BaseNavigationPageViewModel
	{

		#region Private
		private bool isLoading;
		/// <summary>
		/// Defaults are held as display strings, the same form the lists hold, because
		/// SetSubmitData finds the selection by its text in the matching list.
		/// </summary>
		private string attendInspection = Enumerations.GetDisplayString(MMIInspectionAttendance.Attend);
		private string keysLeft = Enumerations.GetDisplayString(MMIKeyLocation.MeterBox);
		private string inspectionWindow = Enumerations.GetDisplayString(MMIEnergexInspectionWindow.From8);
		/// <summary>
		/// Unlike the defaults above, this one is a literal, and SetSubmitData still matches it by
		/// exact text against AusgridInspectionTimeList. Text not found in that list maps to the
		/// underlying value 0.
		/// </summary>
		private string ausgridInspectionTime = "8am";
		private bool disconnected;
		private bool renovations;
		/// <summary>
		/// Starts true, so ProcessAssisted starts false until Renovations is set or this flag is
		/// cleared.
		/// </summary>
		private bool mainSwitch = true;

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

		public List<string> AttendInspectionList
		{
			get
			{
				List<string> l = new List<string>();
				// Enum.GetValues returns members in value order, and Skip(1) leaves out the first.
				// List index i then stands for value i + 1, which holds when the members are
				// numbered 0, 1, 2 and so on.
				foreach(MMIInspectionAttendance item in Enum.GetValues(typeof(MMIInspectionAttendance)).Cast<MMIInspectionAttendance>().Skip(1) )
				{
					l.Add(Enumerations.GetDisplayString(item));
				}
				return l;
			}
		}

		public string AttendInspection
		{
			get
			{
				return attendInspection;
			}
			set
			{
				attendInspection = value;
				NotifyPropertyChanged(nameof(AttendInspection));
			}
		}

		/// <summary>
		/// Like the other lists, this is rebuilt on every read, so SetSubmitData's IndexOf searches
		/// the same order the bound picker was given.
		/// </summary>
		public List<string> KeysLeftList
		{
			get
			{
				List<string> l = new List<string>();
				foreach (MMIKeyLocation item in Enum.GetValues(typeof(MMIKeyLocation)).Cast<MMIKeyLocation>().Skip(1))
				{
					l.Add(Enumerations.GetDisplayString(item));
				}
				return l;
			}
		}

		public string KeysLeft
		{
			get
			{
				return keysLeft;
			}
			set
			{
				keysLeft = value;
				NotifyPropertyChanged(nameof(KeysLeft));
			}
		}

		public List<string> InspectionWindowList
		{
			get
			{
				List<string> l = new List<string>();
				foreach (MMIEnergexInspectionWindow item in Enum.GetValues(typeof(MMIEnergexInspectionWindow)).Cast<MMIEnergexInspectionWindow>().Skip(1))
				{
					l.Add(Enumerations.GetDisplayString(item));
				}
				return l;
			}
		}

		public string InspectionWindow
		{
			get
			{
				return inspectionWindow;
			}
			set
			{
				inspectionWindow = value;
				NotifyPropertyChanged(nameof(InspectionWindow));
			}
		}

		public List<string> AusgridInspectionTimeList
		{
			get
			{
				List<string> l = new List<string>();
				foreach (MMIAusgridInspectionTime item in Enum.GetValues(typeof(MMIAusgridInspectionTime)).Cast<MMIAusgridInspectionTime>().Skip(1))
				{
					l.Add(Enumerations.GetDisplayString(item));
				}
				return l;
			}
		}

		public string AusgridInspectionTime
		{
			get
			{
				return ausgridInspectionTime;
			}
			set
			{
				ausgridInspectionTime = value;
				NotifyPropertyChanged(nameof(AusgridInspectionTime));
			}
		}

		public bool Disconnected
		{
			get
			{
				return disconnected;
			}
			set
			{
				disconnected = value;
				NotifyPropertyChanged(nameof(Disconnected));
			}
		}

		public bool Renovations
		{
			get
			{
				return renovations;
			}
			set
			{
				renovations = value;
				NotifyPropertyChanged(nameof(Renovations));
                // ProcessAssisted has no setter of its own, so each of its two inputs raises its
                // change here and in MainSwitch.
                NotifyPropertyChanged(nameof(ProcessAssisted));
            }
		}

		public bool MainSwitch
		{
			get
			{
				return mainSwitch;
			}
			set
			{
				mainSwitch = value;
				NotifyPropertyChanged(nameof(MainSwitch));
                NotifyPropertyChanged(nameof(ProcessAssisted));
            }
		}

        /// <summary>
        /// True when Renovations is set or MainSwitch is cleared; with the defaults (false, true)
        /// it is false.
        /// </summary>
        public bool ProcessAssisted
        {
            get
            {
                return Renovations || !MainSwitch;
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
				// Raises a change only when a different command instance is assigned.
				if (page_OnBackClicked != value)
				{
					page_OnBackClicked = value;
					NotifyPropertyChanged(nameof(Page_OnBackClicked));
				}
			}
		}
        #endregion

        #endregion


        #region Public Fields
        /// <summary>
        /// Public fields with no change notification; the constructor leaves them unset, so the
        /// owner must fill submitData before calling SetSubmitData.
        /// </summary>
        public MoveInData moveInData;
		public List<MMIDefaultPlan> selectedPlans;
		public MMIRequestSubmission submitData;

        #endregion


        public MoveInElecConInfoPageViewModel(BindableObject page) : base(page)
		{
        }

		/// <summary>
		/// Writes the answers into submitData.EnergisationDetails in place and returns that same
		/// object. Each selection maps back through IndexOf + 1: choosing the second entry of
		/// KeysLeftList gives index 1, so KeyLocation becomes value 2. Text that is not in the list
		/// gives -1 + 1 = 0.
		/// </summary>
		public MMIRequestSubmission SetSubmitData(MMIRequestRetrieval requestRetrieval)
		{
			submitData.EnergisationDetails.KeyLocation = (MMIKeyLocation)(KeysLeftList.IndexOf(KeysLeft) + 1);
			submitData.EnergisationDetails.MainSwitchOff = MainSwitch;
			// The inspection window is only sent for the EX distributor and the inspection time
			// for EA; for others any earlier value is left as it was.
			if(requestRetrieval.ConnectionDetails.ElectricityDetails.Distributor == MMIElectricityDistributor.EX)
			{
				submitData.EnergisationDetails.EnergexInspectionWindow = (MMIEnergexInspectionWindow)(InspectionWindowList.IndexOf(InspectionWindow) + 1);
			}
			else if(requestRetrieval.ConnectionDetails.ElectricityDetails.Distributor == MMIElectricityDistributor.EA)
			{
				submitData.EnergisationDetails.AusgridInspectionTime = (MMIAusgridInspectionTime)(AusgridInspectionTimeList.IndexOf(AusgridInspectionTime) + 1);
			}
			submitData.EnergisationDetails.InspectionAttendance = (MMIInspectionAttendance)(AttendInspectionList.IndexOf(AttendInspection) + 1);
			submitData.EnergisationDetails.Renovations = Renovations;
			submitData.EnergisationDetails.ElectricityDisconnect12Months = Disconnected;

			return submitData;
		}
	}
}
