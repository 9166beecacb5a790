/*
 * Request body carrying the clinician message id, sent as JSON "clinicianMessageId", to save to a
 * patient record.
 */
namespace TordeNia.DataAccess.Messaging
{
    using Newtonsoft.Json;

    public class SaveToPatientRecordRequest
    {
        public SaveToPatientRecordRequest()
        {
        }

        [JsonProperty("clinicianMessageId")]
        public string ClinicianMessageId { get; set; }
    }
}
