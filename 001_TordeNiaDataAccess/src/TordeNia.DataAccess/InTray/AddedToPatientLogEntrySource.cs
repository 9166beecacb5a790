/*
 * Records who added a message to the patient record and when; that time is read from the JSON key
 * "changedAt", not from a key matching its property name.
 */
using System;
using Newtonsoft.Json;

namespace TordeNia.Widget.DataAccess.InTray
{
    public class AddedToPatientLogEntrySource
    {
        [JsonProperty("clinicianId")]
        public string ClinicianId { get; set; }

        [JsonProperty("firstName")]
        public string ClinicianFirstName { get; set; }

        [JsonProperty("lastName")]
        public string ClinicianLastName { get; set; }

        [JsonProperty("changedAt")]
        public DateTime AddedToRecordTime { get; set; }
    }
}
