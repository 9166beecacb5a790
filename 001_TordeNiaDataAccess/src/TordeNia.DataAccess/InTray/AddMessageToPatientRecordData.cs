/*
 * Carries the filing status of a patient record, sent and read under the JSON key
 * "clinicalRecordStatus".
 */
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class AddMessageToPatientRecordData
    {
        [JsonProperty("clinicalRecordStatus")]
        public string FilingStatus { get; set; }
    }
}
