/*
 * Deserializes the JSON "results" array into a list of MapResult objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorreLor.Model
{
    public class GeocodeResult
    {
        [JsonProperty("results")]
        public List<MapResult> Results { get; set; }
    }
}
