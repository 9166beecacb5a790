/*
 * Holds the coded-term search results read from JSON.
 */
namespace TordeNia.DataAccess.ReferenceData
{
    using Newtonsoft.Json;

    public class GetCodedTermsResponse
    {
        /// <summary>
        /// This has no JSON key; ReferenceDataService fills it with the search text after
        /// deserializing.
        /// </summary>
        public string SearchQuery { get; set; }

        [JsonProperty("results")]
        public CodedTerm[] Results { get; set; }
    }
}
