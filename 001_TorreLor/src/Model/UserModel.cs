/*
 * Holds the signed-in user's account, session and subscription state, with defaults that make a
 * new instance usable before any data is loaded.
 */
using System;
using Akavache.Sqlite3.Internal;
using FENLATIA.Data.Portable.Models;

namespace TorreLor.Model
{
	public class UserModel
	{
		/// <summary>
		/// The Akavache SQLite attribute makes ID the stored table's key.
		/// </summary>
		[PrimaryKey]
		public int ID { get; set; }
		/// <summary>
		/// Guid.Empty marks a user or token that has not been assigned yet.
		/// </summary>
		public Guid UserID { get; set; } = Guid.Empty;
		public Guid Token { get; set; } = Guid.Empty;
		/// <summary>
		/// Both expiry times default to the moment of construction, so a fresh instance is already
		/// at its expiry time.
		/// </summary>
		public DateTime TokenExpiryUTC { get; set; } = DateTime.UtcNow;
		public DateTime DataExpiryUTC { get; set; } = DateTime.UtcNow;
		/// <summary>
		/// Text fields default to empty rather than null.
		/// </summary>
		public string FirstName { get; set; } = string.Empty;
		public string LastName { get; set; } = string.Empty;
		public string Mobile { get; set; } = string.Empty;
		public string Email { get; set; } = string.Empty;
		public string ProfileImageURL { get; set; } = "user_profile.png";
		public IdentityProviderType IdentityProviderType { get; set; }
		public bool ConfirmOnHideProperty { get; set; } = true;
		public string DevicePlatform { get; set; } = string.Empty;
		public bool AppEnabled { get; set; }
		public bool ConfirmOnHideTip { get; set; } = true;
		public string ProviderUserID { get; set; } = string.Empty;
		public string PushToken { get; set; } = string.Empty;
		public RatingActivated RatingActivated { get; set; }
		public RatingResponse RatingResponse { get; set; }
		/// <summary>
		/// Epoch marks that no rating prompt has been activated yet.
		/// </summary>
		public DateTime LastRatingActivatedUTC { get; set; } = Globals.Epoch;
		public int BuildNumber { get; set; }
		public int LeaseID { get; set; }
		public int PropertyID { get; set; }
		public int ProspectID { get; set; }
		public string TimeZone { get; set; } = string.Empty;
		public Guid InspectionGUID { get; set; } = Guid.Empty;
		/// <summary>
		/// Each user starts with its own empty preferences object.
		/// </summary>
		public UserPreferencesModel Preferences { get; set; } = new UserPreferencesModel();
		public FENLATIAProfileSubscriptionInclusions FENLATIAProfileSubscriptionInclusions { get; set; }
		public FENLATIAProfileSubscriptionType FENLATIAProfileSubscriptionType { get; set; }
		/// <summary>
		/// Subscription dates are left at default(DateTime) until they are set.
		/// </summary>
		public DateTime FENLATIAProfileSubscriptionStartDateUTC { get; set; }
		public DateTime FENLATIAProfileSubscriptionEndDateUTC { get; set; }
	}
}
