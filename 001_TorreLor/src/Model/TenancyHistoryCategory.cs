/*
 * Holds the applicant's residential history and counts as complete only when one entry is marked
 * as the current address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
	public class TenancyHistoryCategory
	{
		public TenancyHistoryCategory()
		{
			TenancyHistoryList = new List<TenancyHistory>();
		}

		public int ID { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.TenancyHistory; } }
		public String Name
		{
			get
			{
				return "Residential History";
			}
		}
		public String IconURL
		{
			get
			{
				return "tenancy_history_icon.png";
			}
		}

		public List<TenancyHistory> TenancyHistoryList { get; set; }
		public bool IsCompleted
		{
			get
			{
				// The list must be non-null and non-empty, and one entry must have
				// IsCurrentAddress set. For example, two past addresses with none current give
				// false.
				if (TenancyHistoryList?.Count > 0)
				{
					return TenancyHistoryList.FirstOrDefault(i => i.IsCurrentAddress) != null;
				}
				else
				{
					return false;
				}
			}
		}
		public DateTime LastUpdatedUTC
		{
			get
			{
				DateTime date = Globals.Epoch;
				// An empty list returns Epoch. Otherwise the newest entry's LastUpdatedUTC is
				// returned.
				if (TenancyHistoryList.Count > 0)
				{
					date = TenancyHistoryList.OrderByDescending(h => h.LastUpdatedUTC)?.FirstOrDefault()?.LastUpdatedUTC ?? Globals.Epoch;
				}
				return date;
			}
		}
		/// <summary>
		/// A public field defaulting to true.
		/// </summary>
		public bool IsMandatory = true;
	}
}
