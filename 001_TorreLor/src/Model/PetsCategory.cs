/*
 * Holds an applicant's pets. It counts as complete with at least one pet and reports the newest
 * pet update time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
	public class PetsCategory
	{
		public PetsCategory()
		{
			PetList = new List<Pet>();
		}
		public int ID { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.Pets; } }
		public String Name
		{
			get
			{
				return "Pets";
			}
		}
		public String IconURL
		{
			get
			{
				return "pet_icon.png";
			}
		}
		public List<Pet> PetList { get; set; }
		/// <summary>
		/// This flag plays no part in IsCompleted here, so only a non-empty PetList completes the
		/// category.
		/// </summary>
		public bool NotApplicable { get; set; } = false;
		public bool IsCompleted
		{
			get
			{
				return PetList?.Count > 0;
			}
		}
		public DateTime LastUpdatedUTC
		{
			get
			{
				DateTime date = Globals.Epoch;
				// An empty list returns Epoch. Otherwise the newest pet LastUpdatedUTC is
				// returned.
				if (PetList.Count > 0)
				{
					date = PetList.OrderByDescending(p => p.LastUpdatedUTC)?.FirstOrDefault()?.LastUpdatedUTC ?? Globals.Epoch;
				}
				return date;
			}
		}
		/// <summary>
		/// UserAppDetailModel.Completed sets this to false when the applicant is not applying with
		/// pets.
		/// </summary>
		public bool IsMandatory { get; set; } = true;
	}
}
