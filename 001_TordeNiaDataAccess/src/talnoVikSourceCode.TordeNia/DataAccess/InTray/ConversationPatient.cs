/*
 * Patient details read from the JSON keys nhsNumber, clinicalSystemId, dateOfBirth and gender;
 * DateOfBirth is a non-nullable DateTime, so an absent key leaves it at DateTime.MinValue.
 */
using TordeNia.DataAccess.Http;
using Newtonsoft.Json;
using System;

namespace TordeNia.DataAccess.InTray
{
    public class ConversationPatient
    {
        [JsonProperty("nhsNumber")]
        public string NhSNumber { get; set; }

        [JsonProperty("clinicalSystemId")]
        public string ClinicalSystemId { get; set; }

        [JsonProperty("dateOfBirth")]
        public DateTime DateOfBirth { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }
    }
}
