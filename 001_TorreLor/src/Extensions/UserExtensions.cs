/*
 * Classifies a UserModel as invalid, guest, new or validated, serializes it with Json.NET, and
 * checks subscription inclusions against the current UTC time.
 */
using System;
using TorreLor.Model;
using Newtonsoft.Json;

namespace TorreLor.Extensions
{
    public static class UserExtensions
    {
        public static bool IsInvalid(this UserModel user)
        {
            // Invalid when the user is null, has neither a UserID nor a ProviderUserID, has an
            // empty Token, or has a Mobile of exactly "DELETED".
            return user == null || (user.UserID == Guid.Empty && user.ProviderUserID.IsEmpty()) || user.Token == Guid.Empty || user.Mobile.Equals("DELETED");
        }

        public static string ToJsonString(this UserModel user)
        {
            return user == null ? string.Empty : JsonConvert.SerializeObject(user);
        }

        public static bool IsGuestUser(this UserModel user)
        {
            // Guest and new users both have ID 0; the UserID tells them apart.
            return user != null && user.ID == 0 && user.UserID != Guid.Empty;
        }

        public static bool IsNewUser(this UserModel user)
        {
            return user != null && user.ID == 0 && user.UserID == Guid.Empty;
        }

        public static bool IsNotGuestUser(this UserModel user)
        {
            return user != null && !user.IsGuestUser();
        }

        public static bool IsUserValidated(this UserModel user)
        {
            return user != null
                && user.UserID != Guid.Empty
                && user.Preferences != null
                && user.Preferences.Initialized == InitializedState.Completed
                && !user.Preferences.Suburbs.IsEmpty();
        }

        public static bool HasSubscriptionInclusion(this UserModel user, FENLATIAProfileSubscriptionInclusions inclusion)
        {
            // For a null user the lifted comparison is false and the rest is skipped. The start
            // date is inclusive and the end date exclusive.
            return user?.FENLATIAProfileSubscriptionStartDateUTC <= DateTime.UtcNow
                && user?.FENLATIAProfileSubscriptionEndDateUTC > DateTime.UtcNow
                && user.FENLATIAProfileSubscriptionInclusions.HasFlag(inclusion);
        }
    }
}
