/*
 * Deserializes a status update for one conversation. Get builds a ConversationStatusUpdate from
 * ConversationId and from Status, which it maps through the shared lookup; it reads no other
 * field.
 */
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class ConversationStatusUpdateFactory : IConversationStatusUpdateSource
    {
        [JsonProperty("conversationId")]
        public string ConversationId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("statusChangeLog")]
        public ConversationStatusChangeLogSource[] StatusChangeLog { get; set; }

        public ConversationStatusUpdate Get()
        {
            return new ConversationStatusUpdate(
                ConversationId,
                ConversationStatusHelper.GetStatus(Status));
        }
    }
}
