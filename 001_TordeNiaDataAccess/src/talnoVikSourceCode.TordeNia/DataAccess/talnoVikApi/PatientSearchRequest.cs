/*
 * Request body with the search text under the JSON key searchText.
 */
using Newtonsoft.Json;

namespace TordeNia.DataAccess.talnoVikApi
{
    public class PatientSearchRequest
    {
        [JsonProperty("searchText")]
        public string SearchText { get; set; }
    }
}
