/*
 * Request body for creating a video session, with JsonProperty attributes setting the JSON key for
 * each field.
 */
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.Video
{
    public class CreateVideoSessionRequest
    {
        [JsonProperty("patient_id")]
        public int PatientId { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("customPatientPhoneNumber")]
        public string CustomPatientPhoneNumber { get; set; }
    }
}
