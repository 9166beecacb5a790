/*
 * Question, type and answer texts mapped to the short JSON keys q, t and a.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.InTray
{
    public class QuestionAnswerPair
    {
        [JsonProperty("q")]
        public string Question { get; set; }

        [JsonProperty("t")]
        public string Type { get; set; }

        [JsonProperty("a")]
        public string Answer { get; set; }
    }
}
