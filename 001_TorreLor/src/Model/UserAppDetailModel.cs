/*
 * Aggregates one applicant's eleven application categories, each created empty by the constructor,
 * and derives overall progress and the latest update time from them. Completed always weighs six
 * categories and adds pets, employment and other applicants only when the personal details say
 * they apply. Reading Completed also clears IsMandatory on those three when they do not apply.
 * CompleteBool builds on Completed, and LastUpdatedUTC takes the newest non-Epoch timestamp across
 * nine of the categories.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace TorreLor.Model
{
	public class UserAppDetailModel
	{
		public UserAppDetailModel()
		{
			Identity = new IdentityCategory();
			Financial = new FinancialCategory();
			TenancyHistory = new TenancyHistoryCategory();
			References = new ReferencesCategory();
			EmergencyContacts = new EmergencyContactsCategory();
			OtherApplicants = new OtherApplicantsCategory();
			Pets = new PetsCategory();
			AgentQuestions = new AgentQuestionCategory();
			PersonalDetail = new PersonalDetailCategory();
			EmploymentDetail = new EmploymentDetailCategory();
			Vehicle = new VehicleCategory();
		}
		public IdentityCategory Identity { get; set; }
		public FinancialCategory Financial { get; set; }
		public TenancyHistoryCategory TenancyHistory { get; set; }
		public ReferencesCategory References { get; set; }
		public EmergencyContactsCategory EmergencyContacts { get; set; }
		public OtherApplicantsCategory OtherApplicants { get; set; }
		public PetsCategory Pets { get; set; }
		public AgentQuestionCategory AgentQuestions { get; set; }
		public PersonalDetailCategory PersonalDetail { get; set; }
		public EmploymentDetailCategory EmploymentDetail { get; set; }
		public VehicleCategory Vehicle { get; set; }
		public double Completed
		{
			get
			{
				// The base of 6 counts Identity, Financial, TenancyHistory, References,
				// EmergencyContacts and PersonalDetail. Each conditional category below adds one,
				// so the total ranges from 6 to 9.
				var total = 6.0;
				var completed = 0.0;

				//Check the category requirements
				if (PersonalDetail?.PersonalInfo?.ApplyingWithPets ?? false)
				{
					total++;
					if (Pets?.IsCompleted ?? false)
					{
						completed++;
					}
				}
				else
				{
					// A getter side effect: this getter never sets the flag back to true, so a
					// later change to ApplyingWithPets does not restore it.
					Pets.IsMandatory = false;
				}
				// Only the Employed occupation brings employment history into the total.
				if (PersonalDetail?.PersonalInfo?.Occupation == Occupation.Employed)
				{
					total++;
					if (EmploymentDetail?.IsCompleted ?? false)
					{
						completed++;
					}
				}
				else
				{
					EmploymentDetail.IsMandatory = false;
				}

				if (PersonalDetail?.PersonalInfo?.ApplyingWithOthers ?? false)
				{
					total++;
					if (OtherApplicants?.IsCompleted ?? false)
					{
						completed++;
					}
				}
				else
				{
					OtherApplicants.IsMandatory = false;
				}
				// AgentQuestions and Vehicle never enter the ratio.
				if (Identity?.IsCompleted ?? false)
				{
					completed++;
				}
				if (Financial?.IsCompleted ?? false)
				{
					completed++;
				}
				if (TenancyHistory?.IsCompleted ?? false)
				{
					completed++;
				}
				if (References?.IsCompleted ?? false)
				{
					completed++;
				}
				if (EmergencyContacts?.IsCompleted ?? false)
				{
					completed++;
				}
				if (PersonalDetail?.IsCompleted ?? false)
				{
					completed++;
				}

				// Example: applying with pets and employed gives a total of 8. Five of the base
				// six plus pets complete gives 6/8 = 0.75.
				if(completed == 0.0)
				{
					return 0;
				}
				return completed / total;
			}
		}
		public bool CompleteBool
		{
			get
			{
				// An exact floating comparison: it is true only when completed equals total, for
				// example 7/7, since dividing a count by itself yields exactly 1.
				if (Completed == 1)
				{
					return true;
				}
				return false;
			}
		}
		public DateTime LastUpdatedUTC
		{
			get
			{
				List<DateTime> DateList = new List<DateTime>();
				// Seeding Epoch keeps the list non-empty so First cannot throw, and it makes Epoch
				// the result when no category has a timestamp.
				DateList.Add(Globals.Epoch);
				if (Identity?.LastUpdatedUTC != Globals.Epoch)
				{
					DateList.Add(Identity.LastUpdatedUTC);
				}
				if (Financial?.LastUpdatedUTC != Globals.Epoch)
				{
					DateList.Add(Financial.LastUpdatedUTC);
				}
				if (TenancyHistory?.LastUpdatedUTC != Globals.Epoch)
				{
					DateList.Add(TenancyHistory.LastUpdatedUTC);
				}
				if (References?.LastUpdatedUTC != Globals.Epoch)
				{
					DateList.Add(References.LastUpdatedUTC);
				}
				if (EmergencyContacts?.LastUpdatedUTC != Globals.Epoch)
				{
					{
						DateList.Add(EmergencyContacts.LastUpdatedUTC);
					}
				}
				if (OtherApplicants?.LastUpdatedUTC != Globals.Epoch)
				{
					{
						DateList.Add(OtherApplicants.LastUpdatedUTC);
					}
				}
				if (Pets?.LastUpdatedUTC != Globals.Epoch)
				{
					{
						DateList.Add(Pets.LastUpdatedUTC);
					}
				}
				if (PersonalDetail?.LastUpdatedUTC != Globals.Epoch)
				{
					{
						DateList.Add(PersonalDetail.LastUpdatedUTC);
					}
				}
				if (Vehicle?.LastUpdatedUTC != Globals.Epoch)
				{
					{
						DateList.Add(Vehicle.LastUpdatedUTC);
					}
				}

				// EmploymentDetail and AgentQuestions are not consulted here, although
				// EmploymentDetail has its own LastUpdatedUTC.
				return DateList.OrderByDescending(d => d).First();
			}
		}
	}
}
