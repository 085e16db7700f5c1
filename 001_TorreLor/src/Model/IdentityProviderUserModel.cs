/*
 * Maps an identity provider's user JSON onto one object through Newtonsoft attributes. Either the
 * given_name/family_name keys or the first_name/last_name keys fill the same two names. The
 * picture field is reduced to a single URL string, whether it arrives as a string or as a nested
 * data.url object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorreLor.Model
{
    [JsonObject]
    public class IdentityProviderUserModel
    {
        [JsonProperty("id")]
        public string ID { get; set; }       
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("first_name")]
        public string FirstName { get; set; }
        [JsonProperty("last_name")]
        public string LastName { get; set; }
        // Facebook don't support "given_name" and "family_name"
        [JsonProperty("given_name")]
        string GivenName { get { return FirstName; } set { FirstName = value; } }

        [JsonProperty("family_name")]
        string FamilyName { get { return LastName; } set { LastName = value; } }

        string picture = null;
        [JsonProperty("picture")]
        public object Picture
        {
            get { return picture; }
            set
            {
                // A plain string or null is stored as is; any other value is read as a nested data.url
                // object.
                if (value == null || value is string)
                {
                    picture = value as string;
                }
                else
                {
                    // Everything because Facebook don't support
                    // "picture" but "picture.type(large)"
                    var pictureObject = ((JToken)value).ToObject<Picture>();
                    picture = pictureObject.data.url;
                }
            }
        }        
        [JsonProperty("provider_type")]
        public IdentityProviderType ProviderType { get; set; }
    }

    /// <summary>
    /// Data and Picture mirror the nested picture shape that the Picture setter converts, {"data":
    /// {"url": ...}}.
    /// </summary>
    public class Data
    {
        public string url { get; set; }
    }

    public class Picture
    {
        public Data data { get; set; }
    }
}
