namespace TorreLor.Model
{
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// A property address components model.
    /// </summary>
    public class AddressComponents
    {
        /// <summary>
        /// Gets or sets the long name of the address component.
        /// </summary>
        [JsonProperty("long_name")]
        public string LongName { get; set; }

        /// <summary>
        /// Gets or sets the short name (abbreviated) of the address component.
        /// </summary>
        [JsonProperty("short_name")]
        public string ShortName { get; set; }

        /// <summary>
        /// Gets or sets the component's postcode localities.
        /// </summary>
        [JsonProperty("postcode_localities")]
        public List<string> PostCodeLocalities { get; set; }

        /// <summary>
        /// Gets or sets the component types.
        /// </summary>
        [JsonProperty("types")]
        public List<string> Types { get; set; }
    }
}
