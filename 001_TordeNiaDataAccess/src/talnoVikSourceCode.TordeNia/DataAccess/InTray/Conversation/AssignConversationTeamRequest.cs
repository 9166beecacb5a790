/*
 * Request body that assigns a team by numeric id; the ConversationId property is written under the
 * JSON key conversationUuid.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray.Conversation
{
    public class AssignConversationTeamRequest
    {
        [JsonProperty("teamId")]
        public int TeamId { get; set; }

        [JsonProperty("conversationUuid")]
        public string ConversationId { get; set; }
    }
}
