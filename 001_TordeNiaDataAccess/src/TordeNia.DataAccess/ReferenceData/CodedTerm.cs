/*
 * Holds one code and its term, read from JSON keys code and term.
 */
namespace TordeNia.DataAccess.ReferenceData
{
    using Newtonsoft.Json;

    public class CodedTerm
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("term")]
        public string Term { get; set; }
    }
}
