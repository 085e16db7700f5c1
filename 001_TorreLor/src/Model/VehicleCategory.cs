/*
 * Holds an applicant's vehicles. It counts as complete with at least one vehicle and reports the
 * newest vehicle update time.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace TorreLor.Model
{
	public class VehicleCategory
	{
		public VehicleCategory()
		{
			VehicleList = new List<VehicleModel>();
		}
		public int ID { get; set; }
		public List<VehicleModel> VehicleList { get; set; }
		public ApplicationCategory Type { get { return ApplicationCategory.Vehicles; } }
		public String Name
		{
			get
			{
				return "Vehicle";
			}
		}
		public String IconURL
		{
			get
			{
				return "car_icon_application.png";
			}
		}
		/// <summary>
		/// This flag plays no part in IsCompleted, so only a non-empty VehicleList completes the
		/// category.
		/// </summary>
		public bool NotApplicable { get; set; } = false;
		public bool IsCompleted
		{
			get
			{
				return VehicleList?.Count > 0;
			}
		}
		public DateTime LastUpdatedUTC
		{
			get
			{
				DateTime date = Globals.Epoch;
				// An empty list returns Epoch. Otherwise the newest vehicle LastUpdatedUTC is
				// returned.
				if (VehicleList.Count > 0)
				{
					date = VehicleList.OrderByDescending(p => p.LastUpdatedUTC)?.FirstOrDefault()?.LastUpdatedUTC ?? Globals.Epoch;
				}
				return date;
			}
		}
		/// <summary>
		/// This defaults to false here, unlike the categories that start mandatory.
		/// </summary>
		public bool IsMandatory { get; set; }
	}
}
