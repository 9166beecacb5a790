/*
 * Request body naming the message to mark ready, under JSON "messageId".
 */
namespace TordeNia.DataAccess.Messaging
{
    using Newtonsoft.Json;

    public class MarkMessageReadyRequest
    {
        public MarkMessageReadyRequest()
        {
        }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }
    }
}
