/*
 * Holds employment history entries for an application. It counts as complete either when marked
 * not applicable or with at least one entry, and reports the newest entry's update time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENLATIA.Data.Portable.Models.Applications;
using Newtonsoft.Json;

namespace TorreLor.Model
{
	public class EmploymentDetailCategory
	{
		public EmploymentDetailCategory()
		{
			EmploymentList = new List<EmploymentDetail>();
		}
		public List<EmploymentDetail> EmploymentList { get; set; }
		public int ID { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.EmploymentDetail; } }
		public String Name
		{
			get
			{
				return "Employment History";
			}
		}
		public String IconURL
		{
			get
			{
				return "personal_information_icon.png";
			}
		}
		public bool NotApplicable { get; set; } = false;
		public bool IsCompleted
		{
			get
			{
				// NotApplicable short-circuits, so an applicant with no jobs can still complete
				// this category.
				return NotApplicable || EmploymentList?.Count > 0;
			}
		}
		public DateTime LastUpdatedUTC
		{
			get
			{
				DateTime date = Globals.Epoch;
				// An empty list returns Epoch. Otherwise the newest LastUpdatedUTC among the
				// entries wins.
				if (EmploymentList.Count > 0)
				{
					date = EmploymentList.OrderByDescending(h => h.LastUpdatedUTC)?.FirstOrDefault()?.LastUpdatedUTC ?? Globals.Epoch;
				}
				return date;
			}
		}
		/// <summary>
		/// UserAppDetailModel.Completed sets this to false when the applicant's occupation is not
		/// Employed.
		/// </summary>
		public bool IsMandatory { get; set; } = true;
	}
}
