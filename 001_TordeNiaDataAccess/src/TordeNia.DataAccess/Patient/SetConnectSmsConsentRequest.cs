/*
 * Carries a patient id and an exclude-sending flag, written to JSON as patientId and
 * excludeSending.
 */
namespace TordeNia.DataAccess.Patient
{
    using Newtonsoft.Json;

    public class SetConnectSmsConsentRequest
    {
        [JsonProperty("patientId")]
        public int PatientId { get; set; }

        [JsonProperty("excludeSending")]
        public bool ExcludeSending { get; set; }
    }
}
