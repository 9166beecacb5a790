using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.Messaging
{
	/// <summary>
	/// Serialized with Newtonsoft.Json, so wire names come from the JsonProperty attributes.
	/// PhoneBookId goes out as "phonebookId" with a lower-case b. Renaming an attribute changes the
	/// request format. PatientId is a string here but an int in SendSelfbookMessageRequest. Unset
	/// bools are sent as false.
	/// </summary>
	public class SendClinicianMessageRequest
	{
		/// <summary>
		/// Default constructor of the model
		/// </summary>
		public SendClinicianMessageRequest()
        {
        }

        /// <summary>
        /// Gets or Sets PatientId
        /// </summary>
        [JsonProperty("patientId")]
        public string PatientId { get; set; }

        /// <summary>
        /// Gets or Sets Subject
        /// </summary>
        [JsonProperty("subject")]
        public string Subject { get; set; }

        /// <summary>
        /// Gets or Sets MessageText
        /// </summary>
        [JsonProperty("messageText")]
        public string MessageText { get; set; }

        /// <summary>
        /// Gets or Sets IsReadyToSend
        /// </summary>
        [JsonProperty("isReadyToSend")]
        public bool IsReadyToSend { get; set; }

        /// <summary>
        /// Gets or Sets SaveToPatientRecord
        /// </summary>
        [JsonProperty("saveToPatientRecord")]
        public bool SaveToPatientRecord { get; set; }

        /// <summary>
        /// Gets or Sets PhoneBookId
        /// </summary>
        [JsonProperty("phonebookId")]
        public string PhoneBookId { get; set; }

        /// <summary>
        /// Gets or Sets Recipient
        /// </summary>
        [JsonProperty("recipient")]
        public string Recipient { get; set; }

        /// <summary>
        /// Gets or Sets AppendMedicalRecord
        /// </summary>
        [JsonProperty("appendMedicalRecord")]
        public bool AppendMedicalRecord { get; set; }
    }
}
