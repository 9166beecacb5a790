/*
 * One answered question within a batch, read from JSON: a calculated flag, a timestamp kept as raw
 * text rather than parsed, the question, its list of answers and a type string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TordeNia.DataAccess.InTray
{
    public class BatchAnswer
    {
        [JsonProperty("calculated")]
        public bool Calculated { get; set; }

        [JsonProperty("datetime")]
        public string DateTime { get; set; }

        [JsonProperty("question")]
        public string Question { get; set; }

        [JsonProperty("answers")]
        public List<string> Answers { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
