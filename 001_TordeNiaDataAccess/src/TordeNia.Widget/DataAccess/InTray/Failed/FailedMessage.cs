/*
 * Models a failed outgoing message as Json.NET reads and writes it, mapping JSON keys such as
 * mobile and sent_at onto the conversation-summary properties, and can produce a copy of itself
 * through Get.
 */
using System;
using System.Collections.Generic;
using TordeNia.Widget.Common.Data;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray.FailedMessages
{
    public class FailedMessage : IConversationSummary
    {
        [JsonProperty("id")]
        public string ConversationId { get; set; }

        [JsonProperty("name")]
        public string Recipient { get; set; }

        [JsonProperty("mobile")]
        public string RecipientEndpoint { get; set; }

        [JsonProperty("sender")]
        public string Sender { get; set; }

        [JsonProperty("gateway")]
        public string Gateway { get; set; }

        [JsonProperty("sms_type")]
        public string SMSType { get; set; }

        [JsonProperty("sent_at")]
        public DateTime RecentMessageDateTime { get; set; }

        [JsonProperty("patientId")]
        public string PatientId { get; set; }

        [JsonProperty("body")]
        public string Body { get; set; }

        /// <summary>
        /// A bool cannot be null, so Ignore never drops it when writing; when reading, a null or
        /// missing value leaves it false.
        /// </summary>
        [JsonProperty("reply_requested", NullValueHandling = NullValueHandling.Ignore)]
        public bool ReplyRequested{ get; set; }

        /// <summary>
        /// As with ReplyRequested, a null or absent template id reads as 0.
        /// </summary>
        [JsonProperty("pq_template_id", NullValueHandling = NullValueHandling.Ignore)]
        public int PQTemplateId { get; set; }

        /// <summary>
        /// Stays null when the JSON has no recipients key.
        /// </summary>
        [JsonProperty("recipients")]
        public List<Recipient> Recipients{ get; set; }

        /// <summary>
        /// Returns a shallow copy: the scalar values are copied, but Recipients points to the same
        /// list, so changing recipients through the copy also changes the original.
        /// </summary>
        public FailedMessage Get()
        {
            var result = new FailedMessage();

            result.ConversationId = this.ConversationId;
            result.Recipient = this.Recipient;
            result.RecipientEndpoint = this.RecipientEndpoint;
            result.Sender = this.Sender;
            result.Gateway = this.Gateway;
            result.SMSType = this.SMSType;
            result.RecentMessageDateTime = this.RecentMessageDateTime;
            result.PatientId = this.PatientId;
            result.Body = this.Body;
            result.ReplyRequested = this.ReplyRequested;
            result.PQTemplateId = this.PQTemplateId;
            result.Recipients = this.Recipients;

            return result;
        }

    }

    public class Recipient
    {
        [JsonProperty("clientId")]
        public string ClientId { get; set; }
        /// <summary>
        /// This key is capitalised, unlike clientId; Json.NET matches it case-insensitively when
        /// reading but writes it as Name.
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }
    }

}
