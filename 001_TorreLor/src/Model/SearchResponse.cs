using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Model
{
    public class SearchResponse
    {
        public List<SearchProperty> Properties { get; set; }

        public UserPreferences Preferences { get; set; }
    }

    /// <summary>
    /// Stores details about each property from a search
    /// </summary>
    public class SearchProperty
    {
        public SearchProperty()
        {
            // PropDetail starts as an empty model so a search result never exposes a null detail.
            PropDetail = new PropertyModel();
        }

        public PropertyModel PropDetail { get; set; }
    }
}
