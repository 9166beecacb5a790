/*
 * Holds the viewer root URL, read from the JSON key "pq-url".
 */
namespace TordeNia.DataAccess.MessageTemplates
{
    using Newtonsoft.Json;
    using Widget.talnoVikApi;

    public class PqViewerRootResponse
    {
        public PqViewerRootResponse()
        {
        }

        [JsonProperty("pq-url")]
        public string PqViewerRootUrl { get; set; }
    }
}
