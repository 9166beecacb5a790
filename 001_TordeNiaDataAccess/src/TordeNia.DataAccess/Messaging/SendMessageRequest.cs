/*
 * Request body for sending a message to a patient, serialized to JSON under explicit key names.
 */
using System;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.Messaging
{
    public class SendMessageRequest
    {
        [JsonProperty("patientId")]
        public string PatientId { get; set; }

        [JsonProperty("messageText")]
        public string MessageText { get; set; }

        /// <summary>
        /// Bools are always written, so a flag left unset goes out as false rather than being left
        /// out.
        /// </summary>
        [JsonProperty("isReplyRequested")]
        public bool IsReplyRequested { get; set; }

        [JsonProperty("isReadyToSend")]
        public bool IsReadyToSend { get; set; }

        [JsonProperty("saveToPatientRecord")]
        public bool SaveToPatientRecord { get; set; }

        [JsonProperty("pqTemplateId")]
        public string PqTemplateId { get; set; }

        [JsonProperty("templateId")]
        public string TemplateId { get; set; }

        [JsonProperty("customPatientPhoneNumber")]
        public string CustomPatientPhoneNumber { get; set; }

        /// <summary>
        /// The wire key differs from the C# name, as with "code", "term" and "note" below; renaming
        /// the property leaves the JSON unchanged.
        /// </summary>
        [JsonProperty("customNhsMail")]
        public string CustomEmailAddress { get; set; }

        /// <summary>
        /// Under default null handling, an unset time is sent as JSON null.
        /// </summary>
        [JsonProperty("scheduledTime")]
        public DateTime? ScheduledTime { get; set; }

        [JsonProperty("code")]
        public string AdditionalCode { get; set; }

        [JsonProperty("term")]
        public string AdditionalTerm { get; set; }

        [JsonProperty("note")]
        public string AdditionalNote { get; set; }

        [JsonProperty("preferredChannel")]
        public string PreferredChannel { get; set; }
    }
}
