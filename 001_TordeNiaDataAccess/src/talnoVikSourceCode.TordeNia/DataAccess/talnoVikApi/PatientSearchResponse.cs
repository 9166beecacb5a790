/*
 * Search response holding a sequence of result items and a patient name; each item maps name,
 * clientId and nhsNumber from JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using TordeNia.Widget.talnoVikApi;

namespace TordeNia.DataAccess.talnoVikApi
{
    public class PatientSearchResponse : Response
    {
        /// <summary>
        /// Results and PatientName have no JsonProperty, so their default property names are used.
        /// </summary>
        public IEnumerable<PatientSearchResponseItem> Results { get; set; }

        public string PatientName { get; set; }
    }

    public class PatientSearchResponseItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("nhsNumber")]
        public string NhsNumber { get; set; }

        /// <summary>
        /// Computed label, e.g. Name 'X' and NhsNumber '123' give 'X - NHS: 123'; a null part
        /// renders as empty text.
        /// </summary>
        public string DisplayName => $"{Name} - NHS: {NhsNumber}";
    }
}
