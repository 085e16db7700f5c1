/*
 * Holds co-applicants for an application. It counts as complete either when marked not applicable
 * or with at least one applicant.
 */
using System;
using System.Collections.Generic;
using FENLATIA.Data.Portable.Models.Applications;

namespace TorreLor.Model
{
	public class OtherApplicantsCategory
	{
		public OtherApplicantsCategory()
		{
			ApplicantList = new List<ApplicationContact>();
		}
		public int ID { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.OtherApplicants; } }
		public String Name
		{
			get
			{
				return "Other Applicants";
			}
		}
		public String IconURL
		{
			get
			{
				return "other_residents_icon.png";
			}
		}
		public List<ApplicationContact> ApplicantList { get; set; }
		public bool NotApplicable { get; set; } = false;
		public bool IsCompleted
		{
			get
			{
				// NotApplicable wins even when the list is empty, and a null list with
				// NotApplicable false is incomplete.
				return NotApplicable || ApplicantList?.Count > 0;
			}
		}
		/// <summary>
		/// Stored and settable, defaulting to Epoch, rather than derived from the applicant list as
		/// the other categories do.
		/// </summary>
		public DateTime LastUpdatedUTC { get; set; } = Globals.Epoch;
		/// <summary>
		/// UserAppDetailModel.Completed sets this to false when the applicant is not applying with
		/// others.
		/// </summary>
		public bool IsMandatory { get; set; } = true;
	}
}
