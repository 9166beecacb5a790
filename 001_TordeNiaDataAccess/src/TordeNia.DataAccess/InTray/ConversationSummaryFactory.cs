/*
 * Deserializes one in-tray row for a conversation and converts it, through Get, into an
 * IConversationSummary. GetInTrayResponse lists rows of this type, and GetConversationResponse
 * holds IConversationSummary values like those Get returns. Get passes every field on as it is,
 * except Status, which it maps to a ConversationStatus.
 */
using System;
using TordeNia.DataAccess.InTray;
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class ConversationSummaryFactory
    {
        [JsonProperty("conversationId")]
        public string ConversationId { get; set; }

        /// <summary>
        /// Read from the JSON key "patientId" and passed to the patientConnectId parameter of Get,
        /// so three names refer to the same value.
        /// </summary>
        [JsonProperty("patientId")]
        public string PatientMpGpId { get; set; }

        [JsonProperty("patientTitle")]
        public string Title { get; set; }

        [JsonProperty("patientFirstName")]
        public string FirstName { get; set; }

        [JsonProperty("patientLastName")]
        public string LastName { get; set; }

        /// <summary>
        /// Non-nullable, so a JSON null here fails deserialization; the original message time, by
        /// contrast, may be null.
        /// </summary>
        [JsonProperty("recentMessageAt")]
        public DateTime RecentMessageDateTime { get; set; }

        [JsonProperty("recentMessagePreview")]
        public string RecentMessagePreview { get; set; }

        [JsonProperty("originalMessageAt")]
        public DateTime? InitialMessageDateTime { get; set; }

        [JsonProperty("originalMessagePreview")]
        public string InitialMessagePreview { get; set; }

        [JsonProperty("deliveryStatus")]
        public string DeliveryStatus { get; set; }

        [JsonProperty("deliveryTime")]
        public DateTime? DeliveryTime { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("isRead")]
        public bool IsRead { get; set; }

        [JsonProperty("has_video")]
        public bool IsVideoCall { get; set; }

        [JsonProperty("pq")]
        public PqSummary Pq { get; set; }

        public IConversationSummary Get()
        {
            // Named arguments keep the mapping explicit. The only conversion is Status: "OPEN"
            // becomes ConversationStatus.Open and an unknown value becomes Unknown. A null Status
            // throws when Get runs, not when the JSON is read.
            return new ConversationSummary(
                conversationId: ConversationId,
                patientConnectId: PatientMpGpId,
                title: Title,
                firstName: FirstName,
                lastName: LastName,
                recentMessageDateTime: RecentMessageDateTime,
                recentMessagePreview: RecentMessagePreview,
                initialMessageDateTime: InitialMessageDateTime,
                initialMessagePreview: InitialMessagePreview,
                deliveryStatus: DeliveryStatus,
                deliveryTime: DeliveryTime,
                status: ConversationStatusHelper.GetStatus(Status),
                isRead: IsRead,
                isVideoCall: IsVideoCall,
                pq: Pq
            );
        }
    }
}
