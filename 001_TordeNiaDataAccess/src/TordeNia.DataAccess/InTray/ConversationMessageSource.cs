/*
 * Maps one message of a conversation from JSON: its text, author, timestamps, filing status,
 * attachments, recipient details, delivery and read state, and assignment. Nested JSON fills the
 * AttachmentSource and AddedToPatientLogEntrySource types from this document, and several C# names
 * differ from their wire keys.
 */
using System;
using TordeNia.DataAccess.Data;
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class ConversationMessageSource : IAuditedConversationMessageSource
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("messageText")]
        public string MessageText { get; set; }

        [JsonProperty("authorType")]
        public string AuthorType { get; set; }

        [JsonProperty("authorTitle")]
        public string AuthorTitle { get; set; }

        [JsonProperty("authorFirstName")]
        public string AuthorFirstName { get; set; }

        [JsonProperty("authorLastName")]
        public string AuthorLastName { get; set; }

        /// <summary>
        /// Non-nullable, so a JSON null here makes deserialization fail, while a missing key leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Nullable, like DeliveryTime and ReadTime, so a null or missing value stays null instead
        /// of failing.
        /// </summary>
        [JsonProperty("sentAt")]
        public DateTime? SentAt { get; set; }

        [JsonProperty("clinicalRecordStatus")]
        public string FilingStatus { get; set; }

        [JsonProperty("attachments")]
        public AttachmentSource[] Attachments { get; set; }

        [JsonProperty("clinicalRecordStatusUpdate")]
        public AddedToPatientLogEntrySource AddedToPatientRecordLog { get; set; }

        [JsonProperty("recipientPhoneNumber")]
        public string RecipientPhoneNumber { get; set; }

        [JsonProperty("recipientEmailAddress")]
        public string RecipientEmailAddress { get; set; }

        [JsonProperty("sentViaChannel")]
        public string SentViaChannel { get; set; }

        [JsonProperty("deliveryStatus")]
        public string DeliveryStatus { get; set; }

        [JsonProperty("deliveryTime")]
        public DateTime? DeliveryTime { get; set; }

        [JsonProperty("readById")]
        public int? ReadById { get; set; }

        [JsonProperty("readByName")]
        public string ReadByName { get; set; }

        /// <summary>
        /// Ignore works in both directions: a JSON null leaves the property at its default, and a
        /// null value is left out when serializing.
        /// </summary>
        [JsonProperty("readAt", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ReadTime { get; set; }

        [JsonProperty("assigned", NullValueHandling = NullValueHandling.Ignore)]
        public Assigned Assigned { get; set; }
    }
}
