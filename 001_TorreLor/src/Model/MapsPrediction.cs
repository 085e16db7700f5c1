/*
 * Models for address autocomplete responses deserialised with Newtonsoft.Json.
 * PlacesLocationPredictions is the top level and holds the status text and the list of
 * MapsPrediction entries. Each prediction carries its description, a main text, matched spans,
 * terms, ids, a reference and type tags.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TorreLor.Model
{
    public class MapsPrediction
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("structured_formatting")]
        public StructuredFormatting StructuredFormatting { get; set; }

        [JsonProperty("matched_substrings")]
        public List<PlacesMatchedSubstring> MatchedSubstrings { get; set; }

        [JsonProperty("place_id")]
        public string PlaceId { get; set; }

        [JsonProperty("reference")]
        public string Reference { get; set; }

        [JsonProperty("terms")]
        public List<PlacesTerm> Terms { get; set; }

        [JsonProperty("types")]
        public List<string> Types { get; set; }
    }

    public class StructuredFormatting
    {
        [JsonProperty("main_text")]
        public string MainText { get; set; }
    }

    public class PlacesLocationPredictions
    {
        [JsonProperty("predictions")]
        public List<MapsPrediction> Predictions { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    /// <summary>
    /// Each matched span is stored as an integer offset and length.
    /// </summary>
    public class PlacesMatchedSubstring
    {
        [JsonProperty("length")]
        public int Length { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }
    }

    /// <summary>
    /// A term pairs a piece of text with its integer offset.
    /// </summary>
    public class PlacesTerm
    {
        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
