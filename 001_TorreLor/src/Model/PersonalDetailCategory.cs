/*
 * Wraps the applicant's personal information and treats it as complete once it has been saved with
 * a real date of birth.
 */
using System;
using FENLATIA.Data.Portable.Models.Applications;

namespace TorreLor.Model
{
	public class PersonalDetailCategory
	{
		public PersonalDetailCategory()
		{
			PersonalInfo = new ApplicantPersonalInfo();
		}
		public int ID { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.PersonalDetail; } }
		public String Name
		{
			get
			{
				return "Personal Information";
			}
		}
		public String IconURL
		{
			get
			{
				return "personal_information_icon.png";
			}
		}
		public ApplicantPersonalInfo PersonalInfo { get; set; }
		public bool IsCompleted
		{
			get
			{
				// All three checks must hold: the info must exist, have an ID above 0, and have a
				// DateOfBirth other than Epoch, which marks "not entered".
				return PersonalInfo != null && PersonalInfo.ID > 0 && PersonalInfo.DateOfBirth != Globals.Epoch;
			}
		}
		public DateTime LastUpdatedUTC
		{
			get
			{
				// Expects PersonalInfo to be non-null, since it reads the timestamp straight from
				// it.
				return PersonalInfo.LastUpdatedUTC;
			}
		}
	}
}
