using Newtonsoft.Json;
using System.Collections.Generic;

namespace TordeNia.Widget.DataAccess.Messaging
{
    /// <summary>
    /// Wire names come from the JsonProperty attributes. ScheduledTime goes out as "dateSend".
    /// Because it is a string, the serializer applies no date formatting, so callers must supply
    /// the format the endpoint expects. PatientId and SlotTypeId are ints, so unset values are sent
    /// as 0 rather than left out. StaffFilter is a List&lt;int&gt; and serializes as a JSON array.
    /// </summary>
    public class SendSelfbookMessageRequest
    {
        /// <summary>
        /// Default constructor of the model
        /// </summary>
        public SendSelfbookMessageRequest()
        {
        }

        /// <summary>
        /// Gets or Sets PatientId
        /// </summary>
        [JsonProperty("patientId")]
        public int PatientId { get; set; }

        /// <summary>
        /// Gets or Sets MessageText
        /// </summary>
        [JsonProperty("messageText")]
        public string MessageText { get; set; }

        /// <summary>
        /// Gets or Sets SlotTypeId
        /// </summary>
        [JsonProperty("slotTypeId")]
        public int SlotTypeId { get; set; }

        /// <summary>
        /// Gets or Sets CustomSlotTypeName
        /// </summary>
        [JsonProperty("customSlotTypeName")]
        public string CustomSlotTypeName { get; set; }

        /// <summary>
        /// Gets or Sets AppointmentType
        /// </summary>
        [JsonProperty("appointmentType")]
        public string AppointmentType { get; set; }

        /// <summary>
        /// Gets or Sets when the message should be delivered to the doctor queue
        /// </summary>
        [JsonProperty("dateSend")]
        public string ScheduledTime { get; set; }

        /// <summary>
        /// Gets or Sets CustomMobileNumber
        /// </summary>
        [JsonProperty("customMobileNumber")]
        public string CustomMobileNumber { get; set; }

        /// <summary>
        /// Gets or Sets SaveToPatientRecord
        /// </summary>
        [JsonProperty("saveToPatientRecord")]
        public bool SaveToPatientRecord { get; set; }

        /// <summary>
        /// Gets or Sets PreferredChannel
        /// </summary>
        [JsonProperty("preferredChannel")]
        public string PreferredChannel { get; set; }

        /// <summary>
        /// Gets or Sets StaffFilter. Delimited by comma
        /// </summary>
        [JsonProperty("staffFilter")]
        public List<int> StaffFilter { get; set; }
    }
}
