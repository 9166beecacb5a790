/*
 * Reads the id of the sent message from the send response.
 */
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.Messaging
{
    public class SendMessageResponse
    {
        [JsonProperty("messageId")]
        public string MessageId { get; set; }
    }
}
