/*
 * Pet record linked to a prospect by GUID and serialized with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

namespace TorreLor.Model
{
    public class Pet
    {
        public const string PetDegree = "5EC741B7-7727";

        public int ID { get; set; }

        public Guid ProspectGUID { get; set; }

        public string Name { get; set; }

        public string Age { get; set; }

        public string Breed { get; set; }

        public string Registration { get; set; }

        public int ImageID { get; set; }

        /// <summary>
        /// An ImageID of zero or below means there is no picture.
        /// </summary>
        public bool HasPicture => ImageID > 0;

        /// <summary>
        /// These two properties use different names in the JSON than in C#.
        /// </summary>
        [JsonProperty("AnimalType")]
        public AnimalType Type { get; set; }

        [JsonProperty("Comments")]
        public string Comment { get; set; }

        /// <summary>
        /// Defaults to a fixed date rather than DateTime.MinValue when no value is given.
        /// </summary>
        public DateTime LastUpdatedUTC { get; set; } = new DateTime(2000, 1, 1);
    }
}
