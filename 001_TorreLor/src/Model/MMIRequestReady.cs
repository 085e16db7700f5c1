/*
 * Pairs a request-ready status, read from the JSON key RequestReadyStatusDTO through Newtonsoft,
 * with an app link.
 */
namespace TorreLor.Model
{
    public class MMIRequestReady
    {
        [Newtonsoft.Json.JsonProperty("RequestReadyStatusDTO")]
        public MMIRequestReadyStatus RequestReadyStatus { get; set; }
        public string AppLink { get; set; }
    }
}
