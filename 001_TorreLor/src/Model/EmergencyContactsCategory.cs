/*
 * Holds emergency contacts for an application. It counts as complete with at least one contact and
 * reports the newest contact update time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
	public class EmergencyContactsCategory
	{
		public EmergencyContactsCategory()
		{
			ContactList = new List<ApplicationContact>();
		}
		public int ID { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.EmergencyContacts; } }
		public String Name
		{
			get
			{
				return "Emergency Contacts";
			}
		}
		public String IconURL
		{
			get
			{
				return "emergency_contact_icon.png";
			}
		}
		public List<ApplicationContact> ContactList { get; set; }
		public bool IsCompleted
		{
			get
			{
				// A null list yields a null comparison, which evaluates to false.
				return ContactList?.Count > 0;
			}
		}
		public DateTime LastUpdatedUTC
		{
			get
			{
				DateTime date = Globals.Epoch;
				// An empty list keeps Epoch, which UserAppDetailModel treats as "no timestamp".
				// Otherwise the result is the newest LastUpdatedUTC among the contacts.
				if (ContactList.Count > 0)
				{
					date = ContactList.OrderByDescending(c => c.LastUpdatedUTC)?.FirstOrDefault()?.LastUpdatedUTC ?? Globals.Epoch;
				}
				return date;
			}
		}
		/// <summary>
		/// A public field rather than a property, defaulting to true.
		/// </summary>
		public bool IsMandatory = true;
	}
}
