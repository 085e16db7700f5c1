/*
 * Holds financial proof documents for an application. It is complete once any one of them has a
 * file, and it reports the newest document update time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
	public class FinancialCategory
	{
		public FinancialCategory()
		{
			FinancialFileList = new List<CategoryApplicationFile>();
		}
		public int ID { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.FinancialProof; } }
		public String Name
		{
			get
			{
				return "Financial Proof";
			}
		}
		public String IconURL
		{
			get
			{
				return "financial_proof_icon.png";
			}
		}
		public List<CategoryApplicationFile> FinancialFileList { get; set; }
		public bool IsMandatory = true;
		public bool IsCompleted { get
			{
				// At least one file must have FileID > 0. For example, FileIDs 0, 0 and 12 give
				// true, while an empty or null list gives false.
				return FinancialFileList?.Count(d => d.IsCompleted) > 0;
			}
		}
		public DateTime LastUpdatedUTC
		{
			get
			{
				DateTime date = Globals.Epoch;
				// An empty list keeps Epoch. Otherwise the latest file timestamp is returned.
				if(FinancialFileList.Count > 0)
				{
					date = FinancialFileList.OrderByDescending(f => f.LastUpdatedUTC)?.FirstOrDefault()?.LastUpdatedUTC ?? Globals.Epoch;
				}
				return date;
			}
		}
	}
}
