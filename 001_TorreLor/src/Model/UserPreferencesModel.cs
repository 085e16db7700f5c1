/*
 * Stores a user's property search filters: ranges for beds, baths, cars and price, move-in
 * details, chosen categories, features and suburbs. A copy constructor lets an edited copy change
 * independently of the original.
 */
using System;
using System.Collections.Generic;

namespace TorreLor.Model
{
	public class UserPreferencesModel
	{
		public UserPreferencesModel()
		{

		}

		public UserPreferencesModel(UserPreferencesModel other)
		{
			// Scalars and strings are assigned directly. The three lists are rebuilt just below.
			Initialized = other.Initialized;
			ID = other.ID;
			MinBeds = other.MinBeds;
			MaxBeds = other.MaxBeds;
			MinBaths = other.MinBaths;
			MaxBaths = other.MaxBaths;
			MinCars = other.MinCars;
			MaxCars = other.MaxCars;
			MinPrice = other.MinPrice;
			MaxPrice = other.MaxPrice;
			MoveInBy = other.MoveInBy;
			MoveInWith = other.MoveInWith;
			MoveInDateUTC = other.MoveInDateUTC;
			// New lists mean adding or removing entries in the copy leaves the original's lists
			// untouched. Entries are copied as they are, so reference-type entries are still
			// shared. A null other, or a null list on it, throws.
			PropertySearchTypes = new List<PropertyCategory>(other.PropertySearchTypes);
			PropertyFeatureList = new List<PropertyFeature>(other.PropertyFeatureList);
			Suburbs = new List<SuburbModel>(other.Suburbs);
			Status = other.Status;
			Keywords = other.Keywords;
			EarlyBirdUnsubDateUTC = other.EarlyBirdUnsubDateUTC;
		}

		public InitializedState Initialized { get; set; }
		public int ID { get; set; }
		public int MinBeds { get; set; }
		public int MaxBeds { get; set; }
		public int MinBaths { get; set; }
		public int MaxBaths { get; set; }
		public int MinCars { get; set; }
		public int MaxCars { get; set; }
		public int MinPrice { get; set; }
		public int MaxPrice { get; set; }
		public MoveInBy MoveInBy { get; set; }
		public MoveInWith MoveInWith { get; set; }
		/// <summary>
		/// Epoch marks "no move-in date chosen".
		/// </summary>
		public DateTime MoveInDateUTC { get; set; } = Globals.Epoch;
		public DateTime MoveInDate
		{
			get
			{
				// Converts using the device's time zone. DateTime.ToLocalTime treats an
				// Unspecified Kind as UTC and leaves a Local value unchanged.
				return MoveInDateUTC.ToLocalTime();
			}
		}
		public List<PropertyCategory> PropertySearchTypes { get; set; } = new List<PropertyCategory>();
		public List<PropertyFeature> PropertyFeatureList { get; set; } = new List<PropertyFeature>();
		public List<SuburbModel> Suburbs { get; set; } = new List<SuburbModel>();
		/// <summary>
		/// A new profile starts as JustBrowsing.
		/// </summary>
		public TenantStatus Status { get; set; } = TenantStatus.JustBrowsing;
		/// <summary>
		/// Left null by default, unlike most of the other fields.
		/// </summary>
		public string Keywords { get; set; }
		public DateTime EarlyBirdUnsubDateUTC { get; set; } = Globals.Epoch;
	}

}
