/*
 * Deep-copies user preferences through a Newtonsoft JSON round trip. The copy shares no references
 * with the source. Null input gives null.
 */
using TorreLor.Model;
using Newtonsoft.Json;

namespace TorreLor.Extensions
{
    public static class PreferencesExtensions
    {
        public static UserPreferencesModel DeepCopy(this UserPreferencesModel preferences)
        {
            if (preferences == null) return null;

            return JsonConvert.DeserializeObject<UserPreferencesModel>(preferences.ToJsonString());
        }

        public static string ToJsonString(this UserPreferencesModel preferences)
        {
            if (preferences == null) return null;

            return JsonConvert.SerializeObject(preferences);
        }
    }
}
