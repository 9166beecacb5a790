/*
 * Deserialized form of a single conversation, holding its patient, messages, status history, video
 * links, action flags and prompt texts. Get hands this whole object to the Conversation
 * constructor, so the JSON reader must fill it before Get is called.
 */
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class ConversationFactory : IConversationSource
    {
        [JsonProperty("patient")]
        public ConversationPatient Patient { get; set; }

        [JsonProperty("messages")]
        public ConversationMessageSource[] Messages { get; set; }

        [JsonProperty("statusChangeLog")]
        public ConversationStatusChangeLogSource[] StatusChangeLog { get; set; }

        /// <summary>
        /// Wire keys mix camelCase and snake_case, so each attribute must match the sender exactly;
        /// renaming the C# property does not change the mapping.
        /// </summary>
        [JsonProperty("video_data")]
        public VideoCall VideoCall { get; set; }

        [JsonProperty("pq")]
        public PqDetails PqDetails { get; set; }

        [JsonProperty("isRead")]
        public bool IsRead { get; set; }

        [JsonProperty("resend_allowed")]
        public bool ResendAllowed { get; set; }

        [JsonProperty("resend_message")]
        public string ResendMessage { get; set; }

        [JsonProperty("reset_allowed")]
        public bool ResetAllowed { get; set; }

        [JsonProperty("reset_message")]
        public string ResetMessage { get; set; }

        [JsonProperty("selfbook")]
        public ConversationSelfbook Selfbook { get; set; }

        public Conversation Get()
        {
            return new Conversation(this);
        }
    }
}
