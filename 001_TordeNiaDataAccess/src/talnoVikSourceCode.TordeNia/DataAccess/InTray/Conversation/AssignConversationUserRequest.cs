/*
 * Internal request body that assigns a user by numeric id; the ConversationId property is written
 * under the JSON key conversationUuid.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray.Conversation
{
    internal class AssignConversationUserRequest
    {
        [JsonProperty("userId")]
        public int UserId { get; set; }

        [JsonProperty("conversationUuid")]
        public string ConversationId { get; set; }
    }
}
