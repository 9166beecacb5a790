/*
 * One medication and its dosage text, read from the JSON keys medication and dosage.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray
{
    public class PqDosageQuestion
    {
        [JsonProperty("medication")]
        public string Medication { get; set; }

        [JsonProperty("dosage")]
        public string Dosage { get; set; }
    }
}
