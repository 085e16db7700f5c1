/*
 * Holds personal references for an application. It counts as complete with at least one contact
 * and reports the newest contact update time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
	public class ReferencesCategory
	{
		public ReferencesCategory()
		{
			ContactList = new List<ApplicationContact>();
		}
		public int ID { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.PersonalReferences; } }
		public String Name
		{
			get
			{
				return "Personal References";
			}
		}
		public String IconURL
		{
			get
			{
				return "personal_references_icon.png";
			}
		}
		public List<ApplicationContact> ContactList { get; set; }
		public bool IsCompleted
		{
			get
			{
				// A null list compares as null, which is false, and an empty list is false as
				// well.
				return ContactList?.Count > 0;
			}
		}
		public DateTime LastUpdatedUTC
		{
			get
			{
				DateTime date = Globals.Epoch;
				// An empty list keeps Epoch. Otherwise the latest reference timestamp is returned.
				if (ContactList.Count > 0)
				{
					date = ContactList.OrderByDescending(c => c.LastUpdatedUTC)?.FirstOrDefault()?.LastUpdatedUTC ?? Globals.Epoch;
				}
				return date;
			}
		}
		/// <summary>
		/// A public field defaulting to true, which nothing here changes.
		/// </summary>
		public bool IsMandatory = true;
	}
}
