/*
 * Holds the conversation identifier sent under the JSON key conversationUuid.
 */
using TordeNia.DataAccess.Http;
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray
{
    public class MarkMessageReadRequest
    {
        [JsonProperty("conversationUuid")]
        public string ConversationUuid { get; set; }
    }
}
